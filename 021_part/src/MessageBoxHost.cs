/*
 * Shows a message box owned by this control, from any thread. ShowMessageBox packs its arguments
 * into a MessageBoxState. Off the UI thread, Invoke runs that state's method on the control's
 * thread and hands back the DialogResult; on the UI thread, ShowMessageBoxDirect is called
 * straight away. Every box uses the same caption.
 */
using System;
using System.Windows.Forms;
using mireza.Common;

internal sealed class MessageBoxHost : UserControl
{
    public MessageBoxHost()
    {
    }

    internal DialogResult ShowMessageBox(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        var state = new MessageBoxState();
        state.host = this;
        state.text = text;
        state.buttons = buttons;
        state.icon = icon;
        // Invoke blocks the caller until the box is closed and returns the result as object, hence
        // the cast.
        return this.InvokeRequired ? (DialogResult) this.Invoke(new Func<DialogResult>(state.RunOnUiThread)) : this.ShowMessageBoxDirect(state.text, state.buttons, state.icon);
    }

    internal DialogResult ShowMessageBoxDirect(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        return MessageBoxEx.Show(this, text, StringDecoder.alt(-1609027528), buttons, icon);
    }

    private sealed class MessageBoxState
    {
        public MessageBoxHost host;

        public string text;

        public MessageBoxButtons buttons;

        public MessageBoxIcon icon;

        public MessageBoxState()
        {
        }

        internal DialogResult RunOnUiThread()
        {
            return this.host.ShowMessageBoxDirect(this.text, this.buttons, this.icon);
        }
    }
}
