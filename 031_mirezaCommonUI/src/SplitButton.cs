using System.Drawing;
using System.Windows.Forms;

namespace mireza.Common.UI
{
    /// <summary>
    /// A button with a drop-down part on its right edge: a click on the main part raises Click, a
    /// click on the arrow opens SplitMenuStrip below the button
    /// (Button raises Click from OnMouseUp, so the arrow raises no Click).
    /// </summary>
    public class SplitButton : Button
    {
        private const int SplitWidth = 18;

        public ContextMenuStrip SplitMenuStrip { get; set; }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            if (SplitMenuStrip != null && mevent.Button == MouseButtons.Left && mevent.X >= Width - SplitWidth)
            {
                SplitMenuStrip.Show(this, new Point(0, Height));
                return;
            }
            base.OnMouseUp(mevent);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);
            if (SplitMenuStrip == null)
            {
                return;
            }
            int x = Width - SplitWidth;
            pevent.Graphics.DrawLine(SystemPens.ButtonShadow, x, 4, x, Height - 5);
            int mid = x + SplitWidth / 2;
            int y = Height / 2 - 1;
            Brush brush = Enabled ? SystemBrushes.ControlText : SystemBrushes.GrayText;
            pevent.Graphics.FillPolygon(brush, new[] { new Point(mid - 4, y), new Point(mid + 4, y), new Point(mid, y + 4) });
        }
    }
}
