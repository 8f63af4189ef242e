// Stand-in for ObjectListView (BrightIdeasSoftware): a details ListView whose rows are model objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    /// <summary>
    /// Shows model objects as rows: each OLVColumn gives a cell's text, image or check box, the row's
    /// check box is the CheckedAspectName property, check-box columns toggle on click and other
    /// editable cells are edited in place (CellEditActivation). The cells are owner-drawn through
    /// the column's Renderer or DefaultRenderer.
    /// </summary>
    public class ObjectListView : ListView, ISupportInitialize
    {
        public enum CellEditActivateMode { None, SingleClick, DoubleClick, F2Only }
        public enum ColumnSelectBehaviour { None, InlineMenu, Submenu, ModelDialog }

        private readonly List<OLVColumn> allColumns = new List<OLVColumn>();
        private readonly List<IDecoration> decorations = new List<IDecoration>();
        private IList objects = new List<object>();
        private bool building;
        private bool initializing;
        private TextBox editor;
        private ListViewItem editItem;
        private int editSubItem = -1;

        public ObjectListView()
        {
            View = View.Details;
            FullRowSelect = true;
            OwnerDraw = true;
            AlternateRowBackColor = Color.Empty;
        }

        public event CellEditEventHandler CellEditFinishing;
        public event EventHandler<SubItemCheckingEventArgs> SubItemChecking;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<OLVColumn> AllColumns { get { return allColumns; } }
        public Color AlternateRowBackColor { get; set; }
        public bool UseAlternatingBackColors { get; set; }
        public CellEditActivateMode CellEditActivation { get; set; }
        public string CheckedAspectName { get; set; }
        public BaseRenderer DefaultRenderer { get; set; }
        public bool HeaderWordWrap { get; set; }
        public string MenuLabelUncheckAllSelected { get; set; }
        public int RowHeight { get; set; }
        public bool SelectColumnsMenuStaysOpen { get; set; }
        public bool SelectColumnsOnRightClick { get; set; }
        public ColumnSelectBehaviour SelectColumnsOnRightClickBehaviour { get; set; }
        public bool ShowCommandMenuOnRightClick { get; set; }
        public bool ShowImagesOnSubItems { get; set; }
        public bool TintSortColumn { get; set; }
        public bool UseSubItemCheckBoxes { get; set; }
        public bool UseFiltering { get; set; }
        /// <summary>Kept as a setting: the stand-in always holds its rows as items.</summary>
        public new bool VirtualMode { get; set; }

        private IModelFilter modelFilter;
        public IModelFilter ModelFilter
        {
            get { return modelFilter; }
            set { modelFilter = value; BuildList(); }
        }

        /// <summary>The model objects shown, before filtering.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IEnumerable Objects
        {
            get { return objects; }
            set { objects = value == null ? new List<object>() : value.Cast<object>().ToList(); BuildList(); }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList SelectedObjects
        {
            get { return SelectedItems.Cast<ListViewItem>().Select(i => i.Tag).ToList(); }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object SelectedObject
        {
            get { return SelectedItems.Count == 1 ? SelectedItems[0].Tag : null; }
            set
            {
                SelectedItems.Clear();
                ListViewItem item = Items.Cast<ListViewItem>().FirstOrDefault(i => value != null && Equals(i.Tag, value));
                if (item != null) item.Selected = true;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ListViewItem SelectedItem
        {
            get { return SelectedItems.Count == 1 ? SelectedItems[0] : null; }
            set
            {
                SelectedItems.Clear();
                if (value != null) value.Selected = true;
            }
        }

        public void AddDecoration(IDecoration decoration)
        {
            decorations.Add(decoration);
        }

        public void SelectAll()
        {
            foreach (ListViewItem item in Items) item.Selected = true;
        }

        /// <summary>Shows the visible columns of AllColumns again, then rebuilds the rows.</summary>
        public void RebuildColumns()
        {
            BeginUpdate();
            Columns.Clear();
            foreach (OLVColumn column in allColumns.Where(c => c.IsVisible))
                Columns.Add(column);
            EndUpdate();
            BuildList();
        }

        public override void Refresh()
        {
            BuildList();
            base.Refresh();
        }

        /// <summary>The designer sets the list up between these two: rows are built once at EndInit.</summary>
        public void BeginInit()
        {
            initializing = true;
        }

        public void EndInit()
        {
            initializing = false;
            BuildList();
        }

        /// <summary>Makes one row per (filtered) model object.</summary>
        public void BuildList()
        {
            if (building || initializing)
                return;
            building = true;
            try
            {
                BeginUpdate();
                Items.Clear();
                foreach (object row in objects)
                {
                    if (row == null || (UseFiltering && modelFilter != null && !modelFilter.Filter(row)))
                        continue;
                    Items.Add(MakeItem(row));
                }
                EndUpdate();
            }
            finally
            {
                building = false;
            }
        }

        private ListViewItem MakeItem(object row)
        {
            var item = new ListViewItem { Tag = row };
            for (int i = 0; i < Columns.Count; i++)
            {
                var column = Columns[i] as OLVColumn;
                string text = column == null ? string.Empty : column.GetStringValue(row);
                if (i == 0) item.Text = text; else item.SubItems.Add(text);
            }
            if (CheckBoxes && !string.IsNullOrEmpty(CheckedAspectName))
            {
                PropertyInfo property = row.GetType().GetProperty(CheckedAspectName);
                item.Checked = property != null && Equals(property.GetValue(row, null), true);
            }
            return item;
        }

        protected override void OnItemChecked(ItemCheckedEventArgs e)
        {
            if (!building && e.Item != null && e.Item.Tag != null && !string.IsNullOrEmpty(CheckedAspectName))
            {
                PropertyInfo property = e.Item.Tag.GetType().GetProperty(CheckedAspectName);
                if (property != null && property.CanWrite && property.PropertyType == typeof(bool))
                    property.SetValue(e.Item.Tag, e.Item.Checked, null);
            }
            if (!building)
                base.OnItemChecked(e);
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawColumnHeader(e);
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            e.DrawDefault = View != View.Details;
            base.OnDrawItem(e);
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            var column = e.ColumnIndex < Columns.Count ? Columns[e.ColumnIndex] as OLVColumn : null;
            if (column == null || e.Item == null || e.Item.Tag == null)
            {
                e.DrawDefault = true;
                return;
            }
            BaseRenderer renderer = column.Renderer
                ?? (UseSubItemCheckBoxes && column.CheckBoxes ? new CheckStateRenderer() : DefaultRenderer ?? new BaseRenderer());
            renderer.RenderCell(this, column, e.Item, e.Graphics, e.Bounds);
            if (editor != null && e.Item == editItem && e.ColumnIndex == editSubItem)
                foreach (IDecoration decoration in decorations)
                    decoration.Draw(this, e.Graphics, e.Bounds);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            ListViewHitTestInfo hit = HitTest(e.Location);
            if (hit.Item == null || hit.SubItem == null)
                return;
            int index = hit.Item.SubItems.IndexOf(hit.SubItem);
            var column = index >= 0 && index < Columns.Count ? Columns[index] as OLVColumn : null;
            if (column == null)
                return;
            if (UseSubItemCheckBoxes && column.CheckBoxes && column.IsEditable)
                ToggleSubItemCheck(hit.Item, index, column);
            else if (CellEditActivation == CellEditActivateMode.SingleClick)
                StartCellEdit(hit.Item, index, column);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (CellEditActivation != CellEditActivateMode.DoubleClick)
                return;
            ListViewHitTestInfo hit = HitTest(e.Location);
            if (hit.Item == null || hit.SubItem == null)
                return;
            int index = hit.Item.SubItems.IndexOf(hit.SubItem);
            var column = index >= 0 && index < Columns.Count ? Columns[index] as OLVColumn : null;
            if (column != null && !column.CheckBoxes)
                StartCellEdit(hit.Item, index, column);
        }

        private void ToggleSubItemCheck(ListViewItem item, int index, OLVColumn column)
        {
            CheckState current = column.GetCheckState(item.Tag);
            var args = new SubItemCheckingEventArgs(column, item, index, current,
                current == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked);
            // The model is changed first, so a handler that repaints the row sees the new value.
            if (column.GetValue(item.Tag) is CheckState)
                column.PutValue(item.Tag, args.NewValue);
            else
                column.PutValue(item.Tag, args.NewValue == CheckState.Checked);
            SubItemChecking?.Invoke(this, args);
            if (args.Canceled)
                column.PutValue(item.Tag, current == CheckState.Indeterminate ? (object)current : current == CheckState.Checked);
            Invalidate(item.GetBounds(ItemBoundsPortion.Entire));
        }

        private void StartCellEdit(ListViewItem item, int index, OLVColumn column)
        {
            if (!column.IsEditable)
                return;
            FinishCellEdit(false);
            Rectangle bounds = item.SubItems[index].Bounds;
            if (index == 0 && Columns.Count > 1)
                bounds.Width = Columns[0].Width;
            editItem = item;
            editSubItem = index;
            object value = column.GetValue(item.Tag);
            editor = new TextBox { Bounds = bounds, Text = value == null ? string.Empty : value.ToString() };
            editor.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter) { FinishCellEdit(true); e.Handled = true; }
                else if (e.KeyCode == Keys.Escape) { FinishCellEdit(false); e.Handled = true; }
            };
            editor.LostFocus += (s, e) => FinishCellEdit(true);
            Controls.Add(editor);
            editor.Focus();
            editor.SelectAll();
            Invalidate(item.GetBounds(ItemBoundsPortion.Entire));
        }

        private void FinishCellEdit(bool commit)
        {
            if (editor == null)
                return;
            TextBox box = editor;
            ListViewItem item = editItem;
            int index = editSubItem;
            editor = null;
            editItem = null;
            editSubItem = -1;
            Controls.Remove(box);
            var column = index >= 0 && index < Columns.Count ? Columns[index] as OLVColumn : null;
            if (commit && column != null && item != null)
            {
                var args = new CellEditEventArgs(column, item.Tag, index, column.GetValue(item.Tag), box.Text);
                CellEditFinishing?.Invoke(this, args);
                if (!args.Cancel)
                {
                    column.PutValue(item.Tag, args.NewValue);
                    item.SubItems[index].Text = column.GetStringValue(item.Tag);
                }
            }
            box.Dispose();
            if (item != null && item.ListView == this)
                Invalidate(item.GetBounds(ItemBoundsPortion.Entire));
        }
    }

    /// <summary>An ObjectListView whose rows come from a data source (an IList, or an IListSource
    /// such as a BindingSource); the rows follow the source's ListChanged.</summary>
    public class DataListView : ObjectListView
    {
        private object dataSource;

        [Category("Data"), AttributeProvider(typeof(IListSource))]
        public object DataSource
        {
            get { return dataSource; }
            set
            {
                var oldBinding = AsList(dataSource) as IBindingList;
                if (oldBinding != null) oldBinding.ListChanged -= OnSourceListChanged;
                dataSource = value;
                var newBinding = AsList(dataSource) as IBindingList;
                if (newBinding != null) newBinding.ListChanged += OnSourceListChanged;
                Objects = AsList(dataSource);
            }
        }

        public string DataMember { get; set; }

        private void OnSourceListChanged(object sender, ListChangedEventArgs e)
        {
            if (InvokeRequired)
                BeginInvoke(new Action(() => Objects = AsList(dataSource)));
            else
                Objects = AsList(dataSource);
        }

        private static IList AsList(object source)
        {
            var listSource = source as IListSource;
            if (listSource != null)
                return listSource.GetList();
            return source as IList;
        }
    }

    /// <summary>A DataListView that would arrange its rows as a tree by KeyAspectName and
    /// ParentKeyAspectName; the stand-in shows the rows whose parent key is the root key (all rows
    /// when ParentKeyAspectName is empty) as a flat list.</summary>
    public class DataTreeListView : DataListView
    {
        private readonly TreeRenderer treeRenderer = new TreeRenderer();

        public string KeyAspectName { get; set; }
        public string ParentKeyAspectName { get; set; }
        public object RootKeyValue { get; set; }

        public string RootKeyValueString
        {
            get { return Convert.ToString(RootKeyValue); }
            set { RootKeyValue = value; }
        }

        [Browsable(false)]
        public TreeRenderer TreeColumnRenderer { get { return treeRenderer; } }

        public override IEnumerable Objects
        {
            get { return base.Objects; }
            set
            {
                if (value == null || string.IsNullOrEmpty(ParentKeyAspectName))
                {
                    base.Objects = value;
                    return;
                }
                var roots = new List<object>();
                foreach (object row in value)
                {
                    PropertyInfo parent = row == null ? null : row.GetType().GetProperty(ParentKeyAspectName);
                    object key = parent == null ? null : parent.GetValue(row, null);
                    if (Equals(key, RootKeyValue))
                        roots.Add(row);
                }
                base.Objects = roots;
            }
        }
    }
}
