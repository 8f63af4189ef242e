// Stand-in for MaterialSkin: the controls callers derive from or place on forms, as plain WinForms controls.
using System.Drawing;
using System.Windows.Forms;

namespace MaterialSkin.Controls
{
    /// <summary>A form; Sizable false fixes the border so the window cannot be resized.</summary>
    public class MaterialForm : Form
    {
        private bool _sizable = true;

        public bool Sizable
        {
            get => _sizable;
            set
            {
                _sizable = value;
                FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
            }
        }

        public int Depth { get; set; }

        public MouseState MouseState { get; set; }
    }

    public class MaterialTabControl : TabControl
    {
        public int Depth { get; set; }

        public MouseState MouseState { get; set; }
    }

    /// <summary>Shows the tab pages of BaseTabControl as buttons; a click selects that page.</summary>
    public class MaterialTabSelector : Control
    {
        private TabControl _baseTabControl;

        public int Depth { get; set; }

        public MouseState MouseState { get; set; }

        public TabControl BaseTabControl
        {
            get => _baseTabControl;
            set
            {
                if (_baseTabControl != null)
                    _baseTabControl.SelectedIndexChanged -= OnBaseSelectedIndexChanged;
                _baseTabControl = value;
                if (_baseTabControl != null)
                    _baseTabControl.SelectedIndexChanged += OnBaseSelectedIndexChanged;
                Invalidate();
            }
        }

        private void OnBaseSelectedIndexChanged(object sender, System.EventArgs e) => Invalidate();

        private Rectangle GetTabRect(int index, int count) =>
            new Rectangle(index * Width / count, 0, Width / count, Height);

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_baseTabControl == null || _baseTabControl.TabCount == 0)
                return;
            var count = _baseTabControl.TabCount;
            for (var i = 0; i < count; i++)
            {
                var rect = GetTabRect(i, count);
                if (i == _baseTabControl.SelectedIndex)
                    e.Graphics.FillRectangle(SystemBrushes.Highlight, rect.X, rect.Bottom - 3, rect.Width, 3);
                TextRenderer.DrawText(e.Graphics, _baseTabControl.TabPages[i].Text, Font, rect, ForeColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (_baseTabControl == null || _baseTabControl.TabCount == 0)
                return;
            var count = _baseTabControl.TabCount;
            for (var i = 0; i < count; i++)
            {
                if (GetTabRect(i, count).Contains(e.Location))
                {
                    _baseTabControl.SelectedIndex = i;
                    break;
                }
            }
        }
    }
}
