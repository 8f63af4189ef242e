/*
 * Dialog for editing a list of name/value string pairs in a two-column grid. The caller assigns
 * PropertyObject to load the pairs. Rows are added or removed from the context menu. Save sets
 * DialogResult to OK only after every pair has both a name and a value. Reading PropertyObject
 * copies the grid rows back into the caller's property object.
 */
using mireza.Common.UI;
using mireza.Migration.Core;
using MaterialSkin.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace mireza.Common.UI
{
    public class CustomNameValuePairForm : MaterialForm, IPropertyForm<IProperty<List<NameValueStringPair>>>
    {
        /// <summary>
        /// These texts override the designer values set in InitializeComponent. The title is
        /// replaced again by the property description once PropertyObject is set.
        /// </summary>
        public CustomNameValuePairForm()
        {

            this.Font = SystemFonts.MessageBoxFont;
            InitializeComponent();

            colName.HeaderText = "Key";
            colValue.HeaderText = "Value (Enter Quotes Explicitly)";
            this.Text = "Name Value Pair Form";
            lblDescription.Text = "Only Bind object if needed. Hit Ctrl+V to drag to another row";
        }

        /// <summary>
        /// Must be assigned before PropertyObject is read, because the getter writes into it.
        /// </summary>
        private IProperty<List<NameValueStringPair>> _myProp;

        public IProperty<List<NameValueStringPair>> PropertyObject
        {
            // Reassigns Item from the binding source on every read, including after Cancel.
            get
            {
                _myProp.Item = ListExtentions.ToList<NameValueStringPair>(_myMapEntryBindingSource.List);
                return _myProp;
            }

            set
            {
                // Clears the binding source, then adds the caller's pairs one by one so the grid
                // shows exactly those pairs.
                _myProp = value;
                _myMapEntryBindingSource.Clear();

                foreach (var item in _myProp.Item)
                {
                    _myMapEntryBindingSource.Add(item);
                }

                this.Text = _myProp.Description;
            }
        }

        /// <summary>
        /// Checks only for null or empty text, so a single space passes. For [("a","1"), ("","")]
        /// the result is false, with "Item #2 name is empty!" and "Item #2 value is empty!" after
        /// the header line.
        /// </summary>
        public bool ValidateItems(List<NameValueStringPair> pairs, out string errors)
        {
            var er = new System.Text.StringBuilder("Ensure at minimum all keys and values are filled in");
            er.AppendLine();
            var itemNumber = 1;
            var hasErrors = false;
            foreach (var pair in pairs)
            {
                if (string.IsNullOrEmpty(pair.Name))
                {
                    er.AppendLine($"Item #{itemNumber} name is empty!");
                    hasErrors = true;
                }

                if (string.IsNullOrEmpty(pair.Value))
                {
                    er.AppendLine($"Item #{itemNumber} value is empty!");
                    hasErrors = true;
                }

                itemNumber++;
            }

            if (hasErrors)
            {
                errors = er.ToString();
                return false;
            }

            errors = string.Empty;
            return true;
        }

        /// <summary>
        /// Validates the current binding-source rows. If any fail, the error box is shown and
        /// DialogResult is left unset, so the dialog stays open.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            string errorMessage;
            if (ValidateItems(ListExtentions.ToList<NameValueStringPair>(_myMapEntryBindingSource.List), out errorMessage))
            {
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                MessageBoxEx.Show(this, errorMessage, VersionHelper.GetZenroVoVersionName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void addToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Creates a blank NameValueStringPair, since the binding source's data source is that
            // type.
            _myMapEntryBindingSource.AddNew();
        }

        /// <summary>
        /// The grid's own delete is off, so rows are removed only here, one bound item per selected
        /// row.
        /// </summary>
        private void removeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (dataGridView.SelectedRows.Count == 0)
            {
                MessageBoxEx.Show(this, "Please select at least one row to remove.", VersionHelper.GetZenroVoVersionName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            foreach (DataGridViewRow row in dataGridView.SelectedRows)
            {
                _myMapEntryBindingSource.Remove(row.DataBoundItem);
            }
        }

        private IContainer components;
        private Button btnSave;
        private Button btnCancel;
        private Panel panelGrid;
        private Label lblDescription;
        private DataGridView dataGridView;
        private DataGridViewTextBoxColumn colName;
        private DataGridViewTextBoxColumn colValue;
        private BindingSource _myMapEntryBindingSource;
        private ContextMenuStrip contextMenu;
        private ToolStripMenuItem addToolStripMenuItem;
        private ToolStripMenuItem removeToolStripMenuItem;

        /// <summary>
        /// Disposing the container also disposes the context menu and binding source that were
        /// created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// AutoGenerateColumns is off, so binding relies on the DataPropertyName values Name and
        /// Value matching the pair type's properties.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.btnSave = new Button();
            this.btnCancel = new Button();
            this.panelGrid = new Panel();
            this.dataGridView = new DataGridView();
            this.colName = new DataGridViewTextBoxColumn();
            this.colValue = new DataGridViewTextBoxColumn();
            this.contextMenu = new ContextMenuStrip(this.components);
            this.addToolStripMenuItem = new ToolStripMenuItem();
            this.removeToolStripMenuItem = new ToolStripMenuItem();
            this._myMapEntryBindingSource = new BindingSource(this.components);
            this.lblDescription = new Label();
            this.panelGrid.SuspendLayout();
            ((ISupportInitialize)(this.dataGridView)).BeginInit();
            this.contextMenu.SuspendLayout();
            ((ISupportInitialize)(this._myMapEntryBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // btnSave
            // 
            this.btnSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnSave.Location = new Point(266, 375);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(75, 23);
            this.btnSave.TabIndex = 0;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.Location = new Point(347, 375);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // panelGrid
            // 
            this.panelGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panelGrid.AutoSize = true;
            this.panelGrid.Controls.Add(this.dataGridView);
            this.panelGrid.Location = new Point(12, 107);
            this.panelGrid.Name = "panelGrid";
            this.panelGrid.Size = new Size(410, 262);
            this.panelGrid.TabIndex = 2;
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AutoGenerateColumns = false;
            this.dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView.BackgroundColor = Color.White;
            this.dataGridView.BorderStyle = BorderStyle.Fixed3D;
            this.dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Columns.AddRange(new DataGridViewColumn[] {
            this.colName,
            this.colValue});
            this.dataGridView.ContextMenuStrip = this.contextMenu;
            this.dataGridView.DataSource = this._myMapEntryBindingSource;
            this.dataGridView.Dock = DockStyle.Fill;
            this.dataGridView.Location = new Point(0, 0);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.RowHeadersWidth = 20;
            this.dataGridView.Size = new Size(410, 262);
            this.dataGridView.TabIndex = 0;
            // 
            // colName
            // 
            this.colName.DataPropertyName = "Name";
            this.colName.HeaderText = "Name";
            this.colName.Name = "colName";
            // 
            // colValue
            // 
            this.colValue.DataPropertyName = "Value";
            this.colValue.HeaderText = "Value";
            this.colValue.Name = "colValue";
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new ToolStripItem[] {
            this.addToolStripMenuItem,
            this.removeToolStripMenuItem});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.Size = new Size(155, 48);
            // 
            // addToolStripMenuItem
            // 
            this.addToolStripMenuItem.Image = Properties.Resources.Add;
            this.addToolStripMenuItem.Name = "addToolStripMenuItem";
            this.addToolStripMenuItem.Size = new Size(154, 22);
            this.addToolStripMenuItem.Text = "Add Pair";
            this.addToolStripMenuItem.Click += new EventHandler(this.addToolStripMenuItem_Click);
            // 
            // removeToolStripMenuItem
            // 
            this.removeToolStripMenuItem.Image = Properties.Resources.Delete;
            this.removeToolStripMenuItem.Name = "removeToolStripMenuItem";
            this.removeToolStripMenuItem.Size = new Size(154, 22);
            this.removeToolStripMenuItem.Text = "Remove Selected";
            this.removeToolStripMenuItem.Click += new EventHandler(this.removeToolStripMenuItem_Click);
            // 
            // _myMapEntryBindingSource
            // 
            this._myMapEntryBindingSource.DataSource = typeof(NameValueStringPair);
            // 
            // lblDescription
            // 
            this.lblDescription.AutoSize = true;
            this.lblDescription.Location = new Point(12, 78);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new Size(287, 13);
            this.lblDescription.TabIndex = 3;
            this.lblDescription.Text = "Right-click the grid to add or remove pairs";
            // 
            // CustomNameValuePairForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(434, 410);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.panelGrid);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CustomNameValuePairForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Property Editor";
            this.panelGrid.ResumeLayout(false);
            ((ISupportInitialize)(this.dataGridView)).EndInit();
            this.contextMenu.ResumeLayout(false);
            ((ISupportInitialize)(this._myMapEntryBindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
