using System;
using System.Drawing;
using System.Windows.Forms;
using MaterialSkin.Controls;

/// <summary>
/// Shows an error that reached Program's exception handlers: the message (with its stack trace)
/// in a read-only box. With allowCopy the dialog also offers to copy the text, so it can be sent
/// to support.
/// </summary>
internal sealed class ErrorDialog : MaterialForm
{
    private readonly TextBox messageBox;

    public ErrorDialog(bool allowCopy)
    {
        Text = "ZenroVo - Error";
        ClientSize = new Size(640, 360);
        MinimizeBox = false;
        MaximizeBox = false;
        ShowInTaskbar = false;

        messageBox = new TextBox
        {
            Dock = DockStyle.Fill,
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Both,
            WordWrap = false
        };

        var okButton = new Button { Text = "OK", Width = 90, DialogResult = DialogResult.OK };
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40 };
        buttons.Controls.Add(okButton);
        if (allowCopy)
        {
            var copyButton = new Button { Text = "Copy", Width = 90 };
            copyButton.Click += (s, e) =>
            {
                if (!string.IsNullOrEmpty(messageBox.Text))
                {
                    Clipboard.SetText(messageBox.Text);
                }
            };
            buttons.Controls.Add(copyButton);
        }

        Controls.Add(messageBox);
        Controls.Add(buttons);
        AcceptButton = okButton;
    }

    public void SetMessage(string message)
    {
        messageBox.Text = (message ?? string.Empty).Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
        messageBox.SelectionLength = 0;
    }
}
