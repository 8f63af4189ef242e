// Stand-in for ObjectListView (BrightIdeasSoftware): cell renderers, filters and decorations.
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace BrightIdeasSoftware
{
    /// <summary>Draws one cell: background, the row's image and the column's text.</summary>
    public class BaseRenderer
    {
        public OLVColumn Column { get; private set; }
        public object RowObject { get; private set; }
        public ObjectListView ListView { get; private set; }
        public ListViewItem ListItem { get; private set; }
        public bool IsItemSelected { get; private set; }
        public bool IsPrinting { get; set; }

        internal void RenderCell(ObjectListView listView, OLVColumn column, ListViewItem item, Graphics g, Rectangle bounds)
        {
            ListView = listView;
            Column = column;
            ListItem = item;
            RowObject = item.Tag;
            IsItemSelected = item.Selected;
            Render(g, bounds);
        }

        public virtual void Render(Graphics g, Rectangle r)
        {
            DrawBackground(g, r);
            r = ApplyCellPadding(r);
            if (Column == null)
                return;
            Image image = ListView != null && (ListView.ShowImagesOnSubItems || Column.Index == 0)
                ? Column.GetImage(RowObject, ListView.SmallImageList) : null;
            if (image != null)
            {
                DrawAlignedImage(g, new Rectangle(r.X, r.Y, Math.Min(r.Width, image.Width), r.Height), image);
                r = new Rectangle(r.X + image.Width + 2, r.Y, Math.Max(0, r.Width - image.Width - 2), r.Height);
            }
            DrawText(g, r, Column.GetStringValue(RowObject));
        }

        protected virtual void DrawText(Graphics g, Rectangle r, string text)
        {
            TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
            if (Column != null && Column.TextAlign == HorizontalAlignment.Center) flags |= TextFormatFlags.HorizontalCenter;
            if (Column != null && Column.TextAlign == HorizontalAlignment.Right) flags |= TextFormatFlags.Right;
            Color color = IsItemSelected ? SystemColors.HighlightText : (ListView != null ? ListView.ForeColor : SystemColors.ControlText);
            Font font = ListView != null ? ListView.Font : SystemFonts.DefaultFont;
            TextRenderer.DrawText(g, text ?? string.Empty, font, r, color, flags);
        }

        protected void DrawBackground(Graphics g, Rectangle r)
        {
            Color color;
            if (IsItemSelected)
                color = SystemColors.Highlight;
            else if (ListView != null && ListView.UseAlternatingBackColors && ListItem != null && ListItem.Index % 2 == 1)
                color = ListView.AlternateRowBackColor;
            else
                color = ListView != null ? ListView.BackColor : SystemColors.Window;
            using (var brush = new SolidBrush(color))
                g.FillRectangle(brush, r);
        }

        protected Rectangle ApplyCellPadding(Rectangle r)
        {
            if (Column == null || !Column.CellPadding.HasValue)
                return r;
            Rectangle p = Column.CellPadding.Value;
            return new Rectangle(r.X + p.Left, r.Y + p.Top, Math.Max(0, r.Width - p.Left - p.Width), Math.Max(0, r.Height - p.Top - p.Height));
        }

        protected void DrawAlignedImage(Graphics g, Rectangle r, Image image)
        {
            if (image == null)
                return;
            int x = r.X + Math.Max(0, (r.Width - image.Width) / 2);
            int y = r.Y + Math.Max(0, (r.Height - image.Height) / 2);
            g.DrawImage(image, x, y, image.Width, image.Height);
        }

        protected Rectangle CalculateCheckBoxBounds(Graphics g, Rectangle r)
        {
            Size size = CheckBoxRenderer.GetGlyphSize(g, CheckBoxState.UncheckedNormal);
            int x = r.X + Math.Max(0, (r.Width - size.Width) / 2);
            int y = r.Y + Math.Max(0, (r.Height - size.Height) / 2);
            return new Rectangle(new Point(x, y), size);
        }

        protected CheckBoxState GetCheckBoxState(CheckState checkState)
        {
            switch (checkState)
            {
                case CheckState.Checked: return CheckBoxState.CheckedNormal;
                case CheckState.Indeterminate: return CheckBoxState.MixedNormal;
                default: return CheckBoxState.UncheckedNormal;
            }
        }
    }

    /// <summary>Draws the column's value as a check box.</summary>
    public class CheckStateRenderer : BaseRenderer
    {
        public override void Render(Graphics g, Rectangle r)
        {
            DrawBackground(g, r);
            if (Column == null)
                return;
            r = ApplyCellPadding(r);
            r = CalculateCheckBoxBounds(g, r);
            CheckBoxRenderer.DrawCheckBox(g, r.Location, GetCheckBoxState(Column.GetCheckState(RowObject)));
        }
    }

    /// <summary>Draws cells like BaseRenderer and frames the cells whose text the filter matches.</summary>
    public class HighlightTextRenderer : BaseRenderer
    {
        private readonly TextMatchFilter filter;

        public HighlightTextRenderer(TextMatchFilter filter)
        {
            this.filter = filter;
        }

        public Pen FramePen { get; set; }
        public Brush FillBrush { get; set; }
        public float CornerRoundness { get; set; }

        protected override void DrawText(Graphics g, Rectangle r, string text)
        {
            if (filter != null && filter.IsMatch(text))
            {
                Rectangle frame = Rectangle.Inflate(r, -1, -2);
                if (FillBrush != null) g.FillRectangle(FillBrush, frame);
                if (FramePen != null) g.DrawRectangle(FramePen, frame);
            }
            base.DrawText(g, r, text);
        }
    }

    /// <summary>Draws the tree column; the stand-in list is flat, so it draws like BaseRenderer.</summary>
    public class TreeRenderer : BaseRenderer
    {
        public bool IsShowLines { get; set; }
    }

    public interface IModelFilter
    {
        bool Filter(object modelObject);
    }

    /// <summary>Keeps the rows where any visible column's text contains the given text (case-insensitive).</summary>
    public class TextMatchFilter : IModelFilter
    {
        private readonly ObjectListView listView;
        private readonly string text;

        public TextMatchFilter(ObjectListView listView, string text)
        {
            this.listView = listView;
            this.text = text ?? string.Empty;
        }

        public bool IsMatch(string value)
        {
            return text.Length > 0 && value != null && value.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        public bool Filter(object modelObject)
        {
            if (text.Length == 0)
                return true;
            foreach (ColumnHeader header in listView.Columns)
            {
                var column = header as OLVColumn;
                if (column != null && IsMatch(column.GetStringValue(modelObject)))
                    return true;
            }
            return false;
        }
    }

    public interface IDecoration
    {
        void Draw(ObjectListView listView, Graphics g, Rectangle cellBounds);
    }

    /// <summary>Frames the cell that is being edited.</summary>
    public class EditingCellBorderDecoration : IDecoration
    {
        public bool UseLightbox { get; set; }
        public Pen BorderPen { get; set; }

        public void Draw(ObjectListView listView, Graphics g, Rectangle cellBounds)
        {
            if (UseLightbox)
            {
                using (var shade = new SolidBrush(Color.FromArgb(40, Color.Black)))
                using (var region = new Region(listView.ClientRectangle))
                {
                    region.Exclude(cellBounds);
                    g.FillRegion(shade, region);
                }
            }
            g.DrawRectangle(BorderPen ?? Pens.Gray, cellBounds);
        }
    }

    public delegate void CellEditEventHandler(object sender, CellEditEventArgs e);

    public class CellEditEventArgs : EventArgs
    {
        public CellEditEventArgs(OLVColumn column, object rowObject, int subItemIndex, object value, object newValue)
        {
            Column = column;
            RowObject = rowObject;
            SubItemIndex = subItemIndex;
            Value = value;
            NewValue = newValue;
        }

        public OLVColumn Column { get; private set; }
        public object RowObject { get; private set; }
        public int SubItemIndex { get; private set; }
        public object Value { get; private set; }
        public object NewValue { get; set; }
        public bool Cancel { get; set; }
    }

    public class SubItemCheckingEventArgs : EventArgs
    {
        public SubItemCheckingEventArgs(OLVColumn column, ListViewItem item, int subItemIndex, CheckState currentValue, CheckState newValue)
        {
            Column = column;
            ListViewItem = item;
            SubItemIndex = subItemIndex;
            CurrentValue = currentValue;
            NewValue = newValue;
        }

        public OLVColumn Column { get; private set; }
        public ListViewItem ListViewItem { get; private set; }
        public object RowObject { get { return ListViewItem == null ? null : ListViewItem.Tag; } }
        public int SubItemIndex { get; private set; }
        public CheckState CurrentValue { get; private set; }
        public CheckState NewValue { get; set; }
        public bool Canceled { get; set; }
    }
}
