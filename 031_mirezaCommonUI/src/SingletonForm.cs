using System;
using System.Windows.Forms;
using MaterialSkin.Controls;

namespace mireza.Common.UI
{
    /// <summary>
    /// A multi-thread safe form/dialog
    /// </summary>
    public class SingletonForm : MaterialForm
    {
        public SingletonForm()
        {
        }
        /// <summary>
        /// Displays a message box, invoking on the UI thread if required
        /// </summary>
        /// <param name="message"></param>
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        public DialogResult ThreadSafeShowMessageBox(string message, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // https://stackoverflow.com/questions/6954272/invoke-c-sharp-methods-from-other-threads
            if (InvokeRequired)
                return (DialogResult)Invoke(new Func<DialogResult>(() => ShowMessageBox(message, buttons, icon)));
            else
                return ShowMessageBox(message,buttons,icon);
        }

        public DialogResult ShowMessageBox(string message, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Passing this as owner keeps the box modal to this form; the caption always comes
            // from the version name.
            return MessageBoxEx.Show(this,message, VersionHelper.GetZenroVoVersionName(), buttons, icon);
        }

        protected override void WndProc(ref Message m)
        {
            // The window is raised but the message still reaches the base handler below.
            if (m.Msg == ApplicationExtensions.WM_SHOWTHIS /*WM_SHOWTHIS*/)
            {
                ShowThis();
            }

            base.WndProc(ref m);
            
        }

        /// <summary>
        /// Restores a minimized window, then toggles TopMost on and back so the form comes to the
        /// front without staying above other windows.
        /// </summary>
        void ShowThis()
        {

            if (WindowState == FormWindowState.Minimized)
                WindowState = FormWindowState.Normal;

            // get our current "TopMost" value (ours will always be false though)

            bool top = TopMost;

            // make our form jump to the top of everything

            TopMost = true;

            // set it back to whatever it was

            TopMost = top;
        }
        /// <summary>
        /// components is only created in InitializeComponent; the null check covers the case where
        /// it never ran.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;
        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "SingletonForm";
        }
    }


}
