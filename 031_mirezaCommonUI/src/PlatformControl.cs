/*
 * Lets the user pick a migration target and a source platform either by clicking pictures or from
 * two combo boxes, and keeps both in step. Each picture's Tag holds a PlatformControlImages
 * descriptor, set in the constructor, which carries its resource name, its side and its platform
 * value. Clicking a picture or assigning ExportPlatform/ImportPlatform stores the value and routes
 * it through pb_click, which enlarges the picture and calls HighLight. HighLight swaps in the
 * picture's "_x" resource, restores the previously highlighted picture on the same side, updates
 * the header label, invokes the change callback and writes the value back into the combo box.
 * Picking a combo entry re-enters the property setter, and the "_x" suffix on ImageName stops that
 * loop after one round.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using mireza.Migration.Core;
using Image = System.Drawing.Image;

namespace mireza.Common.UI
{
    public sealed partial class PlatformControl : UserControl
    {
        /// <summary>
        /// Holds the source value last assigned through ImportPlatform; pb_click and HighLight read
        /// it but never write it.
        /// </summary>
        MigrationPlatformImport sourcePlatform;
        /// <summary>
        /// Starts as Exchange2013OnPrem, the same value the constructor preselects in cob_target.
        /// </summary>
        MigrationPlatformExport targetPlatform = MigrationPlatformExport.Exchange2013OnPrem;
        /// <summary>
        /// While true, both combo SelectedIndexChanged handlers do nothing, so binding the
        /// DataSources in the constructor cannot drive the property setters.
        /// </summary>
        private bool _animateImage = true;
        /// <summary>
        /// Every source picture, searched by HighLight to find the one still marked "_x" on the
        /// source side.
        /// </summary>
        private readonly List<PictureBox> _sourceImages = new List<PictureBox>();
        /// <summary>
        /// Every target picture, searched by HighLight in the same way on the target side.
        /// </summary>
        private readonly List<PictureBox> _targetImages = new List<PictureBox>();
        /// <summary>
        /// Set once in the constructor; when true, each resize step sleeps 3 ms so the growth is
        /// visible.
        /// </summary>
        private bool _animate;
        /// <summary>
        /// Notified with the new target value; null until the host assigns ExportPlatformChange, so
        /// nothing is sent during construction.
        /// </summary>
        private MethodInvokerMigrationPlatformExport _platformChange;
        /// <summary>
        /// Notified with the new source value; null until the host assigns ImportPlatformChange.
        /// </summary>
        private MethodInvokerMigrationPlatformImport _platformImportChange;
        /// <summary>
        /// Assigning stores the value first and then highlights the picture for it, because
        /// HighLight reports sourcePlatform rather than the picture's own value.
        /// </summary>
        public MigrationPlatformImport ImportPlatform
        {
            get { return sourcePlatform; }
            set
            {
                sourcePlatform = value;

                // Exchange2010 is tested before the helper, so that value always reaches
                // pb_source4 whatever the helper returns for it.
                if (value == MigrationPlatformImport.Exchange2010)
                    pb_click(pb_source4);
                else if (PlatformVersionHelper.IsImportPlatformExchange2007Plus(value))
                    pb_click(pb_source0);
                else
                {
                    // A value matched by no case is still stored, but the highlighted picture
                    // stays as it was.
                    switch (value)
                    {
                        case MigrationPlatformImport.Exchange2007:
                            pb_click(pb_source2);
                            break;
                        case MigrationPlatformImport.Exchange2013Or2016:
                            pb_click(pb_source5);
                            break;
                        case MigrationPlatformImport.Exchange2013SP1:
                            pb_click(pb_source3);
                            break;
                        case MigrationPlatformImport.Exchange2003:
                            pb_click(pb_source1);
                            break;
                        case MigrationPlatformImport.Exchange2016:
                            pb_click(pb_source6);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Stores targetPlatform first, then highlights the matching picture; several enum values
        /// can share one picture.
        /// </summary>
        public MigrationPlatformExport ExportPlatform
        {
            get { return targetPlatform; }
            set
            {
                targetPlatform = value;

                // Exchange2013 and Exchange2019 are tested before the helper, so they always reach
                // their own pictures.
                if (value == MigrationPlatformExport.Exchange2013)
                    pb_click(pb_target3);
                else if (value == MigrationPlatformExport.Exchange2019)
                    pb_click(pb_target13);
                else if (PlatformVersionHelper.IsExportPlatformHostedExchangeAnd2007Plus(value))
                    pb_click(pb_target11);
                else
                {
                    // Values matched by no branch are stored without changing the highlight.
                    switch (value)
                    {
                        case MigrationPlatformExport.Exchange2007:
                            pb_click(pb_target17);
                            break;
                        case MigrationPlatformExport.Exchange2010:
                            pb_click(pb_target14);
                            break;
                        case MigrationPlatformExport.Exchange2013Or2016:
                            pb_click(pb_target10);
                            break;
                        case MigrationPlatformExport.Exchange2013SP1:
                            pb_click(pb_target6);
                            break;
                        case MigrationPlatformExport.Exchange2013_2016_2019_Auto:
                            pb_click(pb_target0);
                            break;
                        case MigrationPlatformExport.Exchange2016HybridAuto:
                            pb_click(pb_target19);
                            break;
                        case MigrationPlatformExport.Exchange2019HybridAuto:
                            pb_click(pb_target20);
                            break;
                        // All five on-premises variants show as pb_target4, so picking another one
                        // while pb_target4 is highlighted changes only the field and the combo.
                        case MigrationPlatformExport.ExchangeOnPrem:
                        case MigrationPlatformExport.Exchange2013OnPrem:
                        case MigrationPlatformExport.Exchange2016OnPrem:
                        case MigrationPlatformExport.Exchange2019OnPrem:
                        case MigrationPlatformExport.ExchangeOnPremAuto:
                            pb_click(pb_target4);
                            break;
                        case MigrationPlatformExport.ExchangeHosted:
                            pb_click(pb_target18);
                            break;
                        case MigrationPlatformExport.Exchange2013HybridConfiguration:
                            pb_click(pb_target9);
                            break;
                        case MigrationPlatformExport.ExchangeAuto:
                            pb_click(pb_target1);
                            break;
                        case MigrationPlatformExport.Exchange2016HybridConfiguration:
                            pb_click(pb_target15);
                            break;
                        case MigrationPlatformExport.Exchange2019HybridConfiguration:
                            pb_click(pb_target16);
                            break;
                        case MigrationPlatformExport.Exchange2016_2019_ProvisioningDisabled:
                            pb_click(pb_target8);
                            break;
                        case MigrationPlatformExport.Exchange2016_2019_ProvisioningEnabled:
                            pb_click(pb_target7);
                            break;
                        // These four combined values share pb_target5, whose descriptor sends back
                        // Exchange2013_and_2016_and_2019.
                        case MigrationPlatformExport.Exchange2016_and_2019:
                        case MigrationPlatformExport.Exchange2013_and_2016:
                        case MigrationPlatformExport.Exchange2010_and_2013_and_2016_and_2019:
                        case MigrationPlatformExport.Exchange2013_and_2016_and_2019:
                            pb_click(pb_target5);
                            break;
                        case MigrationPlatformExport.Exchange2003:
                            pb_click(pb_target2);
                            break;
                        case MigrationPlatformExport.Exchange2016:
                            pb_click(pb_target12);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Invoked from HighLight when a target picture becomes highlighted, and from
        /// cob_target_SelectedIndexChanged after each combo pick.
        /// </summary>
        public MethodInvokerMigrationPlatformExport ExportPlatformChange
        {
            get { return _platformChange; }
            set { _platformChange = value; }
        }
        /// <summary>
        /// Invoked from HighLight when a source picture becomes highlighted, and from
        /// cob_source_SelectedIndexChanged.
        /// </summary>
        public MethodInvokerMigrationPlatformImport ImportPlatformChange
        {
            get { return _platformImportChange; }
            set { _platformImportChange = value; }
        }
        /// <summary>
        /// Builds the pictures, replaces their designer Tag strings with descriptors, fills both
        /// combo boxes and then preselects defaults; every Tag must be a descriptor before the
        /// first pb_click, which casts it.
        /// </summary>
        public PlatformControl()
        {
            Font = SystemFonts.MessageBoxFont;
            AutoScaleMode = AutoScaleMode.None;
            // Major version 6 or higher turns on the per-step sleep used by ResizeMouseClick.
            if (Environment.OSVersion.Version.Major >= 6)
                _animate = true;

            // Creates the controls first, since every Tag assignment below refers to them.
            InitializeComponent();

            // Target Image initialization
            pb_target4.Tag = new PlatformControlImages
            {
                ImageName = "pb_target4",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetExchange20131,
                TargetPlatform = MigrationPlatformExport.Exchange2013OnPrem
            };
            // Target descriptors use the picture's own name as ImageName, which is also the base
            // resource key HighLight loads.
            _targetImages.Add(pb_target4);
            pb_target1.Tag = new PlatformControlImages
            {
                ImageName = "pb_target1",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetExchange2013Auto,
                TargetPlatform = MigrationPlatformExport.ExchangeAuto
            };
            _targetImages.Add(pb_target1);
            pb_target9.Tag = new PlatformControlImages
            {
                ImageName = "pb_target9",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetExchange2013HybridPrep,
                TargetPlatform = MigrationPlatformExport.Exchange2013HybridConfiguration
            };
            _targetImages.Add(pb_target9);
            pb_target15.Tag = new PlatformControlImages
            {
                ImageName = "pb_target15",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetExchange2016HybridPrep,
                TargetPlatform =MigrationPlatformExport.Exchange2016HybridConfiguration
            };
            _targetImages.Add(pb_target15);
            pb_target16.Tag = new PlatformControlImages
            {
                ImageName = "pb_target16",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetExchange2019HybridPrep,
                TargetPlatform =MigrationPlatformExport.Exchange2019HybridConfiguration
            };
            _targetImages.Add(pb_target16);
            pb_target8.Tag = new PlatformControlImages
            {
                ImageName = "pb_target8",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetExchange201620194,
                TargetPlatform = MigrationPlatformExport.Exchange2016_2019_ProvisioningDisabled
            };
            _targetImages.Add(pb_target8);
            pb_target7.Tag = new PlatformControlImages
            {
                ImageName = "pb_target7",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetExchange201620195,
                TargetPlatform =MigrationPlatformExport.Exchange2016_2019_ProvisioningEnabled
            };
            _targetImages.Add(pb_target7);
            // Clicking pb_target5 sends Exchange2013_and_2016_and_2019, one of the four values the
            // ExportPlatform switch maps back to it.
            pb_target5.Tag = new PlatformControlImages
            {
                ImageName = "pb_target5",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetExchange20102013OnPrem20132016,
                TargetPlatform = MigrationPlatformExport.Exchange2013_and_2016_and_2019
            };
            _targetImages.Add(pb_target5);
            pb_target10.Tag = new PlatformControlImages
            {
                ImageName = "pb_target10",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetExchange20132016,
                TargetPlatform = MigrationPlatformExport.Exchange2013Or2016
            };
            _targetImages.Add(pb_target10);
            // ExchangeHostedAndAuto is in no case of the ExportPlatform switch, so clicking this
            // picture highlights it only if IsExportPlatformHostedExchangeAnd2007Plus accepts the
            // value.
            pb_target11.Tag = new PlatformControlImages
            {
                ImageName = "pb_target11",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetOffice365Standart,
                TargetPlatform = MigrationPlatformExport.ExchangeHostedAndAuto
            };
            _targetImages.Add(pb_target11);
            pb_target14.Tag = new PlatformControlImages
            {
                ImageName = "pb_target14",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetExchange2010,
                TargetPlatform = MigrationPlatformExport.Exchange2010
            };
            _targetImages.Add(pb_target14);
            pb_target17.Tag = new PlatformControlImages
            {
                ImageName = "pb_target17",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetExchange2007,
                TargetPlatform = MigrationPlatformExport.Exchange2007
            };
            _targetImages.Add(pb_target17);
            pb_target18.Tag = new PlatformControlImages
            {
                ImageName = "pb_target18",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetExchangeHosted,
                TargetPlatform = MigrationPlatformExport.ExchangeHosted
            };
            _targetImages.Add(pb_target18);
            pb_target3.Tag = new PlatformControlImages
            {
                ImageName = "pb_target3",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetExchange2013,
                TargetPlatform = MigrationPlatformExport.Exchange2013
            };
            _targetImages.Add(pb_target3);
            pb_target13.Tag = new PlatformControlImages
            {
                ImageName = "pb_target13",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetExchange2019,
                TargetPlatform = MigrationPlatformExport.Exchange2019
            };
            _targetImages.Add(pb_target13);
            pb_target0.Tag = new PlatformControlImages
            {
                ImageName = "pb_target0",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetExchange201320162019,
                TargetPlatform = MigrationPlatformExport.Exchange2013_2016_2019_Auto
            };
            _targetImages.Add(pb_target0);
            pb_target19.Tag = new PlatformControlImages
            {
                ImageName = "pb_target19",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetExchange2016HybridAuto,
                TargetPlatform = MigrationPlatformExport.Exchange2016HybridAuto
            };
            _targetImages.Add(pb_target19);
            pb_target20.Tag = new PlatformControlImages
            {
                ImageName = "pb_target20",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetExchange2019HybridAuto,
                TargetPlatform = MigrationPlatformExport.Exchange2019HybridAuto
            };
            _targetImages.Add(pb_target20);
            pb_target6.Tag = new PlatformControlImages
            {
                ImageName = "pb_target6",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetOffice365Enterprise,
                TargetPlatform = MigrationPlatformExport.Exchange2013SP1
            };
            _targetImages.Add(pb_target6);
            pb_target2.Tag = new PlatformControlImages
            {
                ImageName = "pb_target2",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetExchange2003,
                TargetPlatform = MigrationPlatformExport.Exchange2003
            };
            _targetImages.Add(pb_target2);
            pb_target12.Tag = new PlatformControlImages
            {
                ImageName = "pb_target12",
                PlatformTarget = true,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.TargetExchange2016,
                TargetPlatform = MigrationPlatformExport.Exchange2016
            };
            _targetImages.Add(pb_target12);
            // Source image initialization
            pb_source5.Tag = new PlatformControlImages
            {
                ImageName = "pb_target10",
                PlatformTarget = false,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.SourceExchange20132016,
                SourcePlatform = MigrationPlatformImport.Exchange2013Or2016
            };
            // Source descriptors reuse target resource names as ImageName, so both sides load the
            // same base and "_x" images.
            _sourceImages.Add(pb_source5);

            pb_source3.Tag = new PlatformControlImages
            {
                ImageName = "pb_target6",
                PlatformTarget = false,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.SourceOffice365Enterprise,
                SourcePlatform = MigrationPlatformImport.Exchange2013SP1
            };
            _sourceImages.Add(pb_source3);

            // Exchange2013_and_2016_and_2019 is in no case of the ImportPlatform switch, so this
            // picture is highlighted only if IsImportPlatformExchange2007Plus accepts it.
            pb_source0.Tag = new PlatformControlImages
            {
                ImageName = "pb_target11",
                PlatformTarget = false,
                ToolTipText = UIResxRessources.PlatformSelectionControl.Title.SourceExchange201320162019,
                SourcePlatform = MigrationPlatformImport.Exchange2013_and_2016_and_2019
            };
            _sourceImages.Add(pb_source0);

            pb_source4.Tag = new PlatformControlImages
                {
                    ImageName = "pb_target14",
                    PlatformTarget = false,
                    ToolTipText = UIResxRessources.PlatformSelectionControl.Title.SourceExchange2010,
                    SourcePlatform = MigrationPlatformImport.Exchange2010 };
            _sourceImages.Add(pb_source4);

            pb_source2.Tag = new PlatformControlImages
                {
                    ImageName = "pb_target17",
                    PlatformTarget = false,
                    ToolTipText = UIResxRessources.PlatformSelectionControl.Title.SourceExchange2007,
                    SourcePlatform = MigrationPlatformImport.Exchange2007 };

            _sourceImages.Add(pb_source2);
            pb_source1.Tag = new PlatformControlImages
                {
                    ImageName = "pb_target2",
                    PlatformTarget = false,
                    ToolTipText = UIResxRessources.PlatformSelectionControl.Title.SourceExchange2003,
                    SourcePlatform = MigrationPlatformImport.Exchange2003 };
            _sourceImages.Add(pb_source1);
            pb_source6.Tag = new PlatformControlImages
                {
                    ImageName = "pb_target12",
                    PlatformTarget = false,
                    ToolTipText = UIResxRessources.PlatformSelectionControl.Title.SourceExchange2016,
                    SourcePlatform = MigrationPlatformImport.Exchange2016 };
            _sourceImages.Add(pb_source6);
            // Initializing the combo box selection items for the picture control
            InitializeExportPlatformItems();
            // Both lists are bound while _animateImage is still true, so the change events raised
            // by binding are ignored.
            InitializeImportPlatformItems();

            // From here on combo changes drive the setters, so the next assignment to cob_target
            // runs ExportPlatform and highlights pb_target4.
            _animateImage = false;

            // Preselect "Exchange2013OnPrem" as the destination platform mode.
            cob_target.SelectedValue = (int)MigrationPlatformExport.Exchange2013OnPrem;
            // Selects the first description in enum order after filtering.
            cob_source.SelectedIndex = 0;
            // pb_click sets neither field; it enlarges, highlights and pushes the current field
            // value back into the matching combo box.
            pb_click(pb_target4);
            pb_click(pb_source5);
        }
        /// <summary>
        /// Lists every MigrationPlatformExport member with a Description and without
        /// Browsable(false), keyed by description text; two members with the same description would
        /// make Dictionary.Add throw.
        /// </summary>
        private void InitializeExportPlatformItems()
        {
            var items = new Dictionary<string, int>();

            foreach (var item in Enum.GetValues(typeof(MigrationPlatformExport)))
            {

                // Looks up the enum field by name to read its attributes.
                var field = typeof (MigrationPlatformExport).GetField(item.ToString());

                // Get description attribute
                var attr = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                var browsable = (BrowsableAttribute)Attribute.GetCustomAttribute(field, typeof(BrowsableAttribute));
                // Members with no Description are left out of the list altogether.
                if (attr != null)
                {
                    // Workaround to remove non selectable items from the combo box by setting the Browsable attribute to false.                    
                    if (browsable == null || browsable.Browsable)
                        items.Add(attr.Description, (int)item);
                }
            }

            // Key is shown as text and Value (the int) becomes SelectedValue, which the handlers
            // cast back to the enum.
            cob_target.DisplayMember = "Key";
            cob_target.ValueMember = "Value";
            cob_target.DataSource = new BindingSource(items, null);
        }

        /// <summary>
        /// Like InitializeExportPlatformItems but with no Browsable filter; every described member
        /// is listed, and a duplicate description would throw.
        /// </summary>
        private void InitializeImportPlatformItems()
        {
            var items = new Dictionary<string, int>();

            foreach (var item in Enum.GetValues(typeof(MigrationPlatformImport)))
            {
                // Get description attribute
                var attr = (DescriptionAttribute)Attribute.GetCustomAttribute(typeof(MigrationPlatformImport).GetField(item.ToString()), typeof(DescriptionAttribute));

                // Enum members without a Description are skipped.
                if (attr != null)
                    items.Add(attr.Description, (int)item);
            }

            // Binding gives cob_source the same Key/Value layout, so SelectedValue holds the enum
            // as an int.
            cob_source.DisplayMember = "Key";
            cob_source.ValueMember = "Value";
            cob_source.DataSource = new BindingSource(items, null);
        }

        /// <summary>
        /// Enlarges before HighLight so the chosen picture is already grown when the others are
        /// shrunk; a picture already wider than 85 is not resized again.
        /// </summary>
        private void pb_click(PictureBox pic)
        {
            ResizeMouseClick(pic, true);
            HighLight(pic);
        }

        /// <summary>
        /// Hover enlarges any picture, selected or not.
        /// </summary>
        private void pb_MouseEnter(object sender, EventArgs e)
        {
            ResizeMouseClick((PictureBox)sender, true);
        }

        /// <summary>
        /// Leaving shrinks the picture unless it is the highlighted one, whose ImageName ends in
        /// "_x".
        /// </summary>
        private void pb_MouseLeave(object sender, EventArgs e)
        {
            ResizeMouseClick((PictureBox)sender, false);
        }

        /// <summary>
        /// Grows or shrinks one pixel per step, repainting each step so the change is animated on
        /// the UI thread.
        /// </summary>
        private void ResizeMouseClick(PictureBox pb, bool magnify)
        {
            var inc = 1;

            if (magnify)
            {
                // From 75 the loop takes 11 steps to 86, moving the box up and left on steps 2, 4,
                // 6, 8 and 10, so 5 pixels.
                if (pb.Width <= 85)
                {
                    do
                    {
                        pb.Width = pb.Width + 1;
                        pb.Height = pb.Height + 1;
                        // Moving on every second step only keeps the box roughly centred while it
                        // grows.
                        if (inc % 2 == 0)
                            pb.Location = new Point(pb.Location.X - 1, pb.Location.Y - 1);
                        inc++;
                        // Refresh paints each step at once, since the loop never returns to the
                        // message loop.
                        pb.Refresh();
                        // Fix for animating the picture imagemagnifier effect
                        // However for non Vista OS thw animation is noticejably more slowly, so better to skip it there
                        if (_animate)
                            System.Threading.Thread.Sleep(3);
                    } while (pb.Width <= 85);
                }
            }
            else
            {
                // The highlighted picture keeps its enlarged size; from 86 the loop takes 12 steps
                // down to 74 and moves the box 6 pixels back.
                if (!((PlatformControlImages)pb.Tag).ImageName.EndsWith("_x") && pb.Width >= 75)
                {
                    do
                    {
                        pb.Width = pb.Width - 1;
                        pb.Height = pb.Height - 1;
                        if (inc % 2 == 0)
                            pb.Location = new Point(pb.Location.X + 1, pb.Location.Y + 1);
                        inc++;
                        pb.Refresh();
                        // Fix for animating the picture imagemagnifier effect
                        // However for non Vista OS thw animation is noticejably more slowly, so better to skip it there
                        if (_animate)
                            System.Threading.Thread.Sleep(3);
                    } while (pb.Width >= 75);
                }
            }
        }

        // USED BY DESIGNER (DO NOT DELETE)
        private void pb_target4_Click(object sender, EventArgs e)
        {
            // Every picture shares this handler; the descriptor's PlatformTarget flag decides
            // whether the click sets ExportPlatform or ImportPlatform.
            if (((PlatformControlImages) ((PictureBox) sender).Tag).PlatformTarget)
                ExportPlatform = ((PlatformControlImages) (((PictureBox) sender).Tag)).TargetPlatform;
            else
                ImportPlatform = ((PlatformControlImages)((PictureBox)sender).Tag).SourcePlatform;

        }

        /// <summary>
        /// Marks pic as selected on its own side and updates the header, callback and combo; if pic
        /// is already marked "_x", it only resyncs the combo box.
        /// </summary>
        private void HighLight(PictureBox pic)
        {
            // The "_x" suffix marks the selected picture; this test is what ends the combo, setter
            // and HighLight re-entry on its second pass.
            if (!((PlatformControlImages)pic.Tag).ImageName.EndsWith("_x"))
            {
                if (((PlatformControlImages)pic.Tag).PlatformTarget)
                {
                    foreach (var label in _targetImages)
                    {
                        // Only a picture still marked "_x" needs restoring; pic itself is skipped
                        // so its mark survives.
                        if (label != pic && ((PlatformControlImages)label.Tag).ImageName.EndsWith("_x"))
                        {
                            // Drops the two-character "_x" suffix to get the base resource key,
                            // e.g. "pb_target4_x" becomes "pb_target4".
                            var source = ((PlatformControlImages)label.Tag).ImageName.Substring(0, ((PlatformControlImages)label.Tag).ImageName.Length - 2);
                            // Reloads the base image under that key; ResourceManager.GetObject
                            // returns null for a name it does not hold.
                            label.Image = (Bitmap)Properties.Resources.ResourceManager.GetObject(source);
                            ((PlatformControlImages)label.Tag).ImageName = source;
                            // Shrinks it only after the suffix is removed, because
                            // ResizeMouseClick skips pictures still marked "_x".
                            ResizeMouseClick(label, false);
                        }
                    }
                }
                else
                {
                    // Same restore pass for the source side; target and source selections are
                    // independent.
                    foreach (var label in _sourceImages)
                    {
                        if (label != pic && ((PlatformControlImages)label.Tag).ImageName.EndsWith("_x"))
                        {
                            // Strips "_x" to recover the base resource key of the source picture.
                            var source = ((PlatformControlImages)label.Tag).ImageName.Substring(0, ((PlatformControlImages)label.Tag).ImageName.Length - 2);
                            // Source pictures load the shared resources named in their
                            // descriptors.
                            label.Image = (Bitmap)Properties.Resources.ResourceManager.GetObject(source);
                            ((PlatformControlImages)label.Tag).ImageName = source;
                            // Shrinks the restored source picture now that its mark is gone.
                            ResizeMouseClick(label, false);
                        }
                    }
                }
                // Loads the selected variant, whose resource name is the base name plus "_x".
                pic.Image = (Bitmap)Properties.Resources.ResourceManager.GetObject(((PlatformControlImages)pic.Tag).ImageName + "_x");
                // Repaints before the label and combo updates below, which can re-enter this
                // method.
                pic.Refresh();

                ((PlatformControlImages)pic.Tag).ImageName = ((PlatformControlImages)pic.Tag).ImageName + "_x";

                // Reports targetPlatform and sourcePlatform, not the descriptor values, so callers
                // must have stored the field before pb_click.
                if (((PlatformControlImages)pic.Tag).PlatformTarget)
                {
                    // The header shows the descriptor's ToolTipText for the highlighted picture.
                    lb_TargetHeader.Text = ((PlatformControlImages)pic.Tag).ToolTipText;
                    lb_TargetHeader.Invalidate();

                    // Null while no host has subscribed, e.g. during construction.
                    if (ExportPlatformChange != null)
                        ExportPlatformChange(targetPlatform);

                    // If this changes the combo index, cob_target_SelectedIndexChanged re-runs
                    // ExportPlatform, whose pb_click lands on the already-marked picture and stops
                    // there.
                    cob_target.SelectedValue = (int)targetPlatform;
                }
                else
                {
                    // The source header shows the descriptor's ToolTipText.
                    lb_SourceHeader.Text = ((PlatformControlImages)pic.Tag).ToolTipText;
                    lb_SourceHeader.Invalidate();
                    // Notifies the host with the stored source value.
                    if (ImportPlatformChange != null)
                        ImportPlatformChange(sourcePlatform);
                    // Can re-enter ImportPlatform through cob_source_SelectedIndexChanged; the
                    // "_x" mark ends that round.
                    cob_source.SelectedValue = (int)sourcePlatform;
                }
            }
            else
            {

                // The picture was already selected, as when another value shares it; only the
                // combo is brought in line with the field.
                if (((PlatformControlImages)pic.Tag).PlatformTarget)
                    cob_target.SelectedValue = (int)targetPlatform;
                else
                    cob_source.SelectedValue = (int)sourcePlatform;
            }
        }

        /// <summary>
        /// Converts the bound int back to the enum, runs the setter to move the highlight, then
        /// notifies the host with the same value.
        /// </summary>
        private void cob_target_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skipped while the constructor is still binding the lists.
            if (!_animateImage)
            {
                ExportPlatform = (MigrationPlatformExport)cob_target.SelectedValue;
                // Invoked here even when HighLight has already invoked it for the same change.
                if (ExportPlatformChange != null)
                    ExportPlatformChange((MigrationPlatformExport)cob_target.SelectedValue);
            }
        }

        /// <summary>
        /// Same flow as cob_target_SelectedIndexChanged for the source side.
        /// </summary>
        private void cob_source_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignored until the constructor clears _animateImage.
            if (!_animateImage)
            {
                ImportPlatform = (MigrationPlatformImport)cob_source.SelectedValue;
                // Notifies the host after the setter has moved the highlight.
                if (ImportPlatformChange != null)
                    ImportPlatformChange((MigrationPlatformImport)cob_source.SelectedValue);
            }
        }

        /// <summary>
        /// Disposes the designer container when there is one, then the base control with its child
        /// controls.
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
        /// Per-picture state kept in Tag; ImageName is the resource key and gains or loses "_x" as
        /// the picture is selected or cleared, PlatformTarget picks the side, and only the platform
        /// property for that side is set.
        /// </summary>
        private sealed class PlatformControlImages
        {
            public string ImageName { get; set; }
            public bool PlatformTarget { get; set; }
            public string ToolTipText { get; set; }
            public MigrationPlatformExport TargetPlatform { get; set; }
            public MigrationPlatformImport SourcePlatform { get; set; }
        }
    }
}
