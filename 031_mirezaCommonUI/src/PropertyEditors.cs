using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using mireza.Migration.Core;

namespace mireza.Common.UI
{
    /// <summary>
    /// Ties a setting to the platform it belongs to; the editors (WebBrowserEditor) read it to
    /// tell the user which service the value comes from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class PlatformAttribute : Attribute
    {
        public PlatformAttribute(MigrationPlatformExport exportPlatform)
        {
            ExportPlatform = exportPlatform;
            PlatformName = exportPlatform.ToString();
        }

        public PlatformAttribute(MigrationPlatformImport importPlatform)
        {
            ImportPlatform = importPlatform;
            PlatformName = importPlatform.ToString();
        }

        public MigrationPlatformExport? ExportPlatform { get; }

        public MigrationPlatformImport? ImportPlatform { get; }

        public string PlatformName { get; }
    }

    /// <summary>Base of the editors below: modal, shown through the grid's editor service.</summary>
    public abstract class ModalDialogEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        protected static DialogResult Show(IServiceProvider provider, CommonDialog dialog)
        {
            return dialog.ShowDialog();
        }

        protected static DialogResult Show(IServiceProvider provider, Form form)
        {
            var service = provider?.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            return service != null ? service.ShowDialog(form) : form.ShowDialog();
        }
    }

    /// <summary>Picks a file: the setting holds its full path.</summary>
    public class FileNameEditor : ModalDialogEditor
    {
        protected virtual string Filter => "All files (*.*)|*.*";

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (var dialog = new OpenFileDialog { Filter = Filter, CheckFileExists = false })
            {
                if (value is string current && current.Length > 0)
                {
                    dialog.FileName = current;
                }
                return Show(provider, dialog) == DialogResult.OK ? dialog.FileName : value;
            }
        }
    }

    /// <summary>Picks an image file (a logo for the reports).</summary>
    public class ImageFileNameEditor : FileNameEditor
    {
        protected override string Filter => "Images (*.png;*.jpg;*.jpeg;*.gif;*.bmp)|*.png;*.jpg;*.jpeg;*.gif;*.bmp|All files (*.*)|*.*";
    }

    /// <summary>Picks a folder: the setting holds its full path.</summary>
    public class FileLocationEditor : ModalDialogEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                if (value is string current && current.Length > 0)
                {
                    dialog.SelectedPath = current;
                }
                return Show(provider, dialog) == DialogResult.OK ? dialog.SelectedPath : value;
            }
        }
    }

    /// <summary>
    /// Takes the authorisation code that the platform's sign-in page shows in the browser after
    /// the administrator consents (the property's Platform attribute names the platform).
    /// </summary>
    public class WebBrowserEditor : ModalDialogEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var platform = context?.PropertyDescriptor?.Attributes[typeof(PlatformAttribute)] as PlatformAttribute;
            using (var form = new Form { Text = "Authorisation Code", FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, ClientSize = new Size(420, 110), StartPosition = FormStartPosition.CenterParent })
            {
                var label = new Label { Text = $"Paste the authorisation code given by {platform?.PlatformName ?? "the platform"} after sign-in:", Location = new Point(10, 10), AutoSize = true };
                var code = new TextBox { Text = value as string ?? string.Empty, Location = new Point(10, 35), Width = 400 };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(250, 70) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(335, 70) };
                form.Controls.AddRange(new Control[] { label, code, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                return Show(provider, form) == DialogResult.OK ? code.Text.Trim() : value;
            }
        }
    }

    /// <summary>The IMAP folder list of a file-system archive, one name a line.</summary>
    public class ImapNameValuePairForm : StringForm
    {
    }

    /// <summary>The folder list of a PST archive, one name a line.</summary>
    public class FolderNameValuePairForm : StringForm
    {
    }

    /// <summary>
    /// The CSV file of name/value replacements: the setting holds the file's path, chosen here.
    /// </summary>
    public class FileBasedNameValuePairForm : Form, IPropertyForm<IProperty<string>>
    {
        private readonly TextBox path = new TextBox { Location = new Point(10, 12), Width = 330 };
        private IProperty<string> property;

        public FileBasedNameValuePairForm()
        {
            Text = "Replacements File";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(440, 80);
            StartPosition = FormStartPosition.CenterParent;
            var browse = new Button { Text = "Browse...", Location = new Point(350, 10) };
            browse.Click += (s, e) =>
            {
                using (var dialog = new OpenFileDialog { Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*" })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        path.Text = dialog.FileName;
                    }
                }
            };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(270, 45) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(350, 45) };
            Controls.AddRange(new Control[] { path, browse, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public IProperty<string> PropertyObject
        {
            get
            {
                property.Item = path.Text.Trim();
                return property;
            }
            set
            {
                property = value;
                path.Text = value?.Item ?? string.Empty;
                if (!string.IsNullOrEmpty(value?.Description))
                {
                    Text = value.Description;
                }
            }
        }
    }
}
