/*
 * Dialog for editing a list of extended MAPI property names, each with a name, GUID and type, in a
 * grid. The caller assigns PropertyObject, which fills the binding source. The user adds and
 * removes rows through the grid's context menu. Save runs ValidateItems over every row and sets
 * DialogResult to OK only when all of them pass. Reading PropertyObject afterwards writes the grid
 * rows back into that same property object.
 */
using mireza.Common.UI;
using mireza.Migration.Core;
using MaterialSkin.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using mireza.Common;

namespace mireza.Common.UI
{
    public class CustomMapiPropertyForm : MaterialForm, IPropertyForm<IProperty<List<ExtendedMapiPropertyName>>>
    {
        public CustomMapiPropertyForm()
        {
            this.Font = SystemFonts.MessageBoxFont;

            InitializeComponent();


        }

        /// <summary>
        /// Supplied by the caller and written back into by the getter, so it must be set before
        /// PropertyObject is read.
        /// </summary>
        private IProperty<List<ExtendedMapiPropertyName>> _myProp;

        public IProperty<List<ExtendedMapiPropertyName>> PropertyObject
        {
            // Item is reassigned from the binding source's rows on every read, so reading after
            // Cancel also returns the edited rows.
            get
            {
                _myProp.Item = ListExtentions.ToList<ExtendedMapiPropertyName>(_myMapEntryBindingSource.List);
                return _myProp;
            }

            set
            {
                // Clearing first makes the grid show exactly the caller's items, and the form
                // title is then replaced by the property's description.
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
        /// Checks every row rather than stopping at the first error, and numbers items from 1 to
        /// match the grid order. A row with an empty Guid gets two lines, one for empty and one for
        /// invalid. An empty list, or a list with no failing rows, returns true and an empty
        /// message.
        /// </summary>
        public bool ValidateItems(List<ExtendedMapiPropertyName> pairs, out string errors)
        {
            var er = new System.Text.StringBuilder("Ensure at minimum all Names, Guids, and Types are filled in");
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

                if (string.IsNullOrEmpty(pair.Guid))
                {
                    er.AppendLine($"Item #{itemNumber} Guid value is empty!");
                    hasErrors = true;
                }

                if (!Guid.TryParse(pair.Guid,out var _))
                {
                    er.AppendLine($"Item #{itemNumber} Guid value is an invalid Guid!");
                    hasErrors = true;
                }

                if (string.IsNullOrEmpty(pair.Type))
                {
                    er.AppendLine($"Item #{itemNumber} Type value is nulland!");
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
        /// On failure DialogResult stays unset, so the dialog stays open behind the error box and
        /// the user can correct the rows.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            string errorMessage;
            if (ValidateItems(ListExtentions.ToList<ExtendedMapiPropertyName>(_myMapEntryBindingSource.List), out errorMessage))
            {
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                MessageBoxEx.Show(this, errorMessage,VersionHelper.GetZenroVoVersionName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void addToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The binding source's data source is the item type, so AddNew creates a blank
            // ExtendedMapiPropertyName row. The grid's own new-row line is turned off.
            _myMapEntryBindingSource.AddNew();
        }

        /// <summary>
        /// The grid's own delete is turned off, so rows are removed only by this handler, which
        /// removes each selected row's bound item.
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
        private BindingSource _myMapEntryBindingSource;
        private ContextMenuStrip contextMenu;
        private ToolStripMenuItem addToolStripMenuItem;
        private ToolStripMenuItem removeToolStripMenuItem;
        private DataGridViewTextBoxColumn colName;
        private DataGridViewTextBoxColumn colGuid;
        private DataGridViewComboBoxColumn colType;

        /// <summary>
        /// The container owns the context menu and binding source, so they are disposed along with
        /// the form.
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
        /// AutoGenerateColumns is off, so each DataPropertyName must match a property of the item
        /// type: Name, Guid and Type. The Type column offers only its fixed list of entries.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.btnSave = new Button();
            this.btnCancel = new Button();
            this.panelGrid = new Panel();
            this.dataGridView = new DataGridView();
            this.colName = new DataGridViewTextBoxColumn();
            this.colGuid = new DataGridViewTextBoxColumn();
            this.colType = new DataGridViewComboBoxColumn();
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
            this.btnSave.Location = new Point(406, 387);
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
            this.btnCancel.Location = new Point(487, 387);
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
            this.panelGrid.Location = new Point(12, 100);
            this.panelGrid.Name = "panelGrid";
            this.panelGrid.Size = new Size(550, 279);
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
            this.colGuid,
            this.colType});
            this.dataGridView.ContextMenuStrip = this.contextMenu;
            this.dataGridView.DataSource = this._myMapEntryBindingSource;
            this.dataGridView.Dock = DockStyle.Fill;
            this.dataGridView.Location = new Point(0, 0);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.RowHeadersWidth = 20;
            this.dataGridView.Size = new Size(550, 279);
            this.dataGridView.TabIndex = 0;
            // 
            // colName
            // 
            this.colName.DataPropertyName = "Name";
            this.colName.HeaderText = "Name";
            this.colName.Name = "colName";
            // 
            // colGuid
            // 
            this.colGuid.DataPropertyName = "Guid";
            this.colGuid.FillWeight = 130F;
            this.colGuid.HeaderText = "Guid";
            this.colGuid.Name = "Guid";
            // 
            // colType
            // 
            this.colType.DataPropertyName = "Type";
            this.colType.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
            this.colType.FlatStyle = FlatStyle.Flat;
            this.colType.HeaderText = "Type";
            this.colType.Items.AddRange(new object[] {
            "Type1",
            "Type2",
            "Type3",
            "Type4",
            "Type5",
            "Type6",
            "Type7",
            "Type8"});
            this.colType.Name = "Type";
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
            this.addToolStripMenuItem.Text = "Add Property";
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
            this._myMapEntryBindingSource.DataSource = typeof(ExtendedMapiPropertyName);
            // 
            // lblDescription
            // 
            this.lblDescription.AutoSize = true;
            this.lblDescription.Location = new Point(12, 75);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new Size(375, 13);
            this.lblDescription.TabIndex = 3;
            this.lblDescription.Text = "Right-click the grid to add or remove extended MAPI properties";
            // 
            // CustomMapiPropertyForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(574, 420);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.panelGrid);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CustomMapiPropertyForm";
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
