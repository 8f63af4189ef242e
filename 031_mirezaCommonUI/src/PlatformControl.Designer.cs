namespace mireza.Common.UI
{
    public sealed partial class PlatformControl
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.pnl_Main = new System.Windows.Forms.Panel();
            this.pb_line1 = new System.Windows.Forms.PictureBox();
            this.pb_line2 = new System.Windows.Forms.PictureBox();
            this.pb_line3 = new System.Windows.Forms.PictureBox();
            this.pb_source6 = new System.Windows.Forms.PictureBox();
            this.pb_source1 = new System.Windows.Forms.PictureBox();
            this.pb_target12 = new System.Windows.Forms.PictureBox();
            this.pb_target2 = new System.Windows.Forms.PictureBox();
            this.lb_SourceGroup3 = new System.Windows.Forms.Label();
            this.pb_source2 = new System.Windows.Forms.PictureBox();
            this.pb_source3 = new System.Windows.Forms.PictureBox();
            this.pb_target19 = new System.Windows.Forms.PictureBox();
            this.pb_target20 = new System.Windows.Forms.PictureBox();
            this.pb_target6 = new System.Windows.Forms.PictureBox();
            this.pb_line4 = new System.Windows.Forms.PictureBox();
            this.lb_TargetGroup5 = new System.Windows.Forms.Label();
            this.pb_target0 = new System.Windows.Forms.PictureBox();
            this.pb_target5 = new System.Windows.Forms.PictureBox();
            this.lb_Direction = new System.Windows.Forms.Label();
            this.pb_lineVertical = new System.Windows.Forms.PictureBox();
            this.pb_line5 = new System.Windows.Forms.PictureBox();
            this.pb_line6 = new System.Windows.Forms.PictureBox();
            this.pb_line7 = new System.Windows.Forms.PictureBox();
            this.pb_line8 = new System.Windows.Forms.PictureBox();
            this.lb_SourceGroup2 = new System.Windows.Forms.Label();
            this.lb_SourceGroup1 = new System.Windows.Forms.Label();
            this.lb_TargetGroup3 = new System.Windows.Forms.Label();
            this.lb_TargetGroup4 = new System.Windows.Forms.Label();
            this.lb_TargetGroup2 = new System.Windows.Forms.Label();
            this.lb_TargetGroup1 = new System.Windows.Forms.Label();
            this.pb_target3 = new System.Windows.Forms.PictureBox();
            this.pb_target13 = new System.Windows.Forms.PictureBox();
            this.pb_target17 = new System.Windows.Forms.PictureBox();
            this.pb_target7 = new System.Windows.Forms.PictureBox();
            this.pb_target8 = new System.Windows.Forms.PictureBox();
            this.pb_target16 = new System.Windows.Forms.PictureBox();
            this.pb_source4 = new System.Windows.Forms.PictureBox();
            this.pb_target14 = new System.Windows.Forms.PictureBox();
            this.pb_target15 = new System.Windows.Forms.PictureBox();
            this.pb_target9 = new System.Windows.Forms.PictureBox();
            this.pb_target18 = new System.Windows.Forms.PictureBox();
            this.pb_target11 = new System.Windows.Forms.PictureBox();
            this.lb_SourceHeader = new System.Windows.Forms.Label();
            this.lb_TargetHeader = new System.Windows.Forms.Label();
            this.pb_source5 = new System.Windows.Forms.PictureBox();
            this.cob_source = new System.Windows.Forms.ComboBox();
            this.cob_target = new System.Windows.Forms.ComboBox();
            this.pb_source0 = new System.Windows.Forms.PictureBox();
            this.pb_target10 = new System.Windows.Forms.PictureBox();
            this.pb_target1 = new System.Windows.Forms.PictureBox();
            this.pb_target4 = new System.Windows.Forms.PictureBox();
            this.pnl_Main.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_line1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_line2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_line3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_source6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_source1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target12)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_source2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_source3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target19)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target20)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_line4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target0)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_lineVertical)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_line5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_line6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_line7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_line8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target13)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target17)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target16)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_source4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target14)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target15)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target9)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target18)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target11)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_source5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_source0)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target10)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target4)).BeginInit();
            this.SuspendLayout();
            // 
            // pnl_Main
            // 
            this.pnl_Main.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnl_Main.BackColor = System.Drawing.Color.White;
            this.pnl_Main.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pnl_Main.Controls.Add(this.pb_line1);
            this.pnl_Main.Controls.Add(this.pb_line2);
            this.pnl_Main.Controls.Add(this.pb_line3);
            this.pnl_Main.Controls.Add(this.pb_source6);
            this.pnl_Main.Controls.Add(this.pb_source1);
            this.pnl_Main.Controls.Add(this.pb_target12);
            this.pnl_Main.Controls.Add(this.pb_target2);
            this.pnl_Main.Controls.Add(this.lb_SourceGroup3);
            this.pnl_Main.Controls.Add(this.pb_source2);
            this.pnl_Main.Controls.Add(this.pb_source3);
            this.pnl_Main.Controls.Add(this.pb_target19);
            this.pnl_Main.Controls.Add(this.pb_target20);
            this.pnl_Main.Controls.Add(this.pb_target6);
            this.pnl_Main.Controls.Add(this.pb_line4);
            this.pnl_Main.Controls.Add(this.lb_TargetGroup5);
            this.pnl_Main.Controls.Add(this.pb_target0);
            this.pnl_Main.Controls.Add(this.pb_target5);
            this.pnl_Main.Controls.Add(this.lb_Direction);
            this.pnl_Main.Controls.Add(this.pb_lineVertical);
            this.pnl_Main.Controls.Add(this.pb_line5);
            this.pnl_Main.Controls.Add(this.pb_line6);
            this.pnl_Main.Controls.Add(this.pb_line7);
            this.pnl_Main.Controls.Add(this.pb_line8);
            this.pnl_Main.Controls.Add(this.lb_SourceGroup2);
            this.pnl_Main.Controls.Add(this.lb_SourceGroup1);
            this.pnl_Main.Controls.Add(this.lb_TargetGroup3);
            this.pnl_Main.Controls.Add(this.lb_TargetGroup4);
            this.pnl_Main.Controls.Add(this.lb_TargetGroup2);
            this.pnl_Main.Controls.Add(this.lb_TargetGroup1);
            this.pnl_Main.Controls.Add(this.pb_target3);
            this.pnl_Main.Controls.Add(this.pb_target13);
            this.pnl_Main.Controls.Add(this.pb_target17);
            this.pnl_Main.Controls.Add(this.pb_target7);
            this.pnl_Main.Controls.Add(this.pb_target8);
            this.pnl_Main.Controls.Add(this.pb_target16);
            this.pnl_Main.Controls.Add(this.pb_source4);
            this.pnl_Main.Controls.Add(this.pb_target14);
            this.pnl_Main.Controls.Add(this.pb_target15);
            this.pnl_Main.Controls.Add(this.pb_target9);
            this.pnl_Main.Controls.Add(this.pb_target18);
            this.pnl_Main.Controls.Add(this.pb_target11);
            this.pnl_Main.Controls.Add(this.lb_SourceHeader);
            this.pnl_Main.Controls.Add(this.lb_TargetHeader);
            this.pnl_Main.Controls.Add(this.pb_source5);
            this.pnl_Main.Controls.Add(this.cob_source);
            this.pnl_Main.Controls.Add(this.cob_target);
            this.pnl_Main.Controls.Add(this.pb_source0);
            this.pnl_Main.Controls.Add(this.pb_target10);
            this.pnl_Main.Controls.Add(this.pb_target1);
            this.pnl_Main.Controls.Add(this.pb_target4);
            this.pnl_Main.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnl_Main.Location = new System.Drawing.Point(0, 0);
            this.pnl_Main.Name = "pnl_Main";
            this.pnl_Main.Size = new System.Drawing.Size(1087, 580);
            this.pnl_Main.TabIndex = 0;
            // 
            // pb_line1
            // 
            this.pb_line1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_line1.Image = Properties.Resources.line_horizontal;
            this.pb_line1.Location = new System.Drawing.Point(667, 286);
            this.pb_line1.Name = "pb_line1";
            this.pb_line1.Size = new System.Drawing.Size(220, 1);
            this.pb_line1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pb_line1.TabIndex = 81;
            this.pb_line1.TabStop = false;
            // 
            // pb_line2
            // 
            this.pb_line2.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_line2.Image = Properties.Resources.line_horizontal;
            this.pb_line2.Location = new System.Drawing.Point(667, 171);
            this.pb_line2.Name = "pb_line2";
            this.pb_line2.Size = new System.Drawing.Size(220, 1);
            this.pb_line2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pb_line2.TabIndex = 80;
            this.pb_line2.TabStop = false;
            // 
            // pb_line3
            // 
            this.pb_line3.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_line3.Image = Properties.Resources.line_horizontal;
            this.pb_line3.Location = new System.Drawing.Point(667, 55);
            this.pb_line3.Name = "pb_line3";
            this.pb_line3.Size = new System.Drawing.Size(220, 1);
            this.pb_line3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pb_line3.TabIndex = 79;
            this.pb_line3.TabStop = false;
            // 
            // pb_source6
            // 
            this.pb_source6.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_source6.Image = Properties.Resources.pb_target12;
            this.pb_source6.Location = new System.Drawing.Point(754, 297);
            this.pb_source6.Name = "pb_source6";
            this.pb_source6.Size = new System.Drawing.Size(75, 75);
            this.pb_source6.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_source6.TabIndex = 78;
            this.pb_source6.TabStop = false;
            this.pb_source6.Tag = "pb_target12";
            this.pb_source6.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_source6.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_source6.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_source1
            // 
            this.pb_source1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_source1.Image = Properties.Resources.pb_target2;
            this.pb_source1.Location = new System.Drawing.Point(667, 297);
            this.pb_source1.Name = "pb_source1";
            this.pb_source1.Size = new System.Drawing.Size(75, 75);
            this.pb_source1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_source1.TabIndex = 77;
            this.pb_source1.TabStop = false;
            this.pb_source1.Tag = "pb_target2";
            this.pb_source1.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_source1.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_source1.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_target12
            // 
            this.pb_target12.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target12.Image = Properties.Resources.pb_target12;
            this.pb_target12.Location = new System.Drawing.Point(450, 297);
            this.pb_target12.Name = "pb_target12";
            this.pb_target12.Size = new System.Drawing.Size(75, 75);
            this.pb_target12.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target12.TabIndex = 76;
            this.pb_target12.TabStop = false;
            this.pb_target12.Tag = "pb_target12";
            this.pb_target12.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target12.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target12.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_target2
            // 
            this.pb_target2.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target2.Image = Properties.Resources.pb_target2;
            this.pb_target2.Location = new System.Drawing.Point(363, 297);
            this.pb_target2.Name = "pb_target2";
            this.pb_target2.Size = new System.Drawing.Size(75, 75);
            this.pb_target2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target2.TabIndex = 75;
            this.pb_target2.TabStop = false;
            this.pb_target2.Tag = "pb_target2";
            this.pb_target2.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target2.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target2.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // lb_SourceGroup3
            // 
            this.lb_SourceGroup3.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lb_SourceGroup3.AutoSize = true;
            this.lb_SourceGroup3.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_SourceGroup3.Location = new System.Drawing.Point(664, 260);
            this.lb_SourceGroup3.Name = "lb_SourceGroup3";
            this.lb_SourceGroup3.Size = new System.Drawing.Size(76, 23);
            this.lb_SourceGroup3.TabIndex = 73;
            this.lb_SourceGroup3.Text = "Legacy";
            // 
            // pb_source2
            // 
            this.pb_source2.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_source2.Image = Properties.Resources.pb_target17;
            this.pb_source2.Location = new System.Drawing.Point(928, 297);
            this.pb_source2.Name = "pb_source2";
            this.pb_source2.Size = new System.Drawing.Size(75, 75);
            this.pb_source2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_source2.TabIndex = 72;
            this.pb_source2.TabStop = false;
            this.pb_source2.Tag = "pb_source2";
            this.pb_source2.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_source2.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_source2.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_source3
            // 
            this.pb_source3.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_source3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pb_source3.Image = Properties.Resources.pb_target6;
            this.pb_source3.Location = new System.Drawing.Point(841, 297);
            this.pb_source3.Name = "pb_source3";
            this.pb_source3.Size = new System.Drawing.Size(75, 75);
            this.pb_source3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_source3.TabIndex = 71;
            this.pb_source3.TabStop = false;
            this.pb_source3.Tag = "pb_target4";
            this.pb_source3.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_source3.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_source3.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_target19
            // 
            this.pb_target19.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target19.Image = Properties.Resources.pb_target19;
            this.pb_target19.Location = new System.Drawing.Point(363, 66);
            this.pb_target19.Name = "pb_target19";
            this.pb_target19.Size = new System.Drawing.Size(75, 75);
            this.pb_target19.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target19.TabIndex = 66;
            this.pb_target19.TabStop = false;
            this.pb_target19.Tag = "pb_target19";
            this.pb_target19.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target19.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target19.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_target20
            // 
            this.pb_target20.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target20.Image = Properties.Resources.pb_target20;
            this.pb_target20.Location = new System.Drawing.Point(450, 66);
            this.pb_target20.Name = "pb_target20";
            this.pb_target20.Size = new System.Drawing.Size(75, 75);
            this.pb_target20.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target20.TabIndex = 67;
            this.pb_target20.TabStop = false;
            this.pb_target20.Tag = "pb_target20";
            this.pb_target20.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target20.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target20.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_target6
            // 
            this.pb_target6.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target6.Image = Properties.Resources.pb_target6;
            this.pb_target6.Location = new System.Drawing.Point(276, 297);
            this.pb_target6.Name = "pb_target6";
            this.pb_target6.Size = new System.Drawing.Size(75, 75);
            this.pb_target6.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target6.TabIndex = 32;
            this.pb_target6.TabStop = false;
            this.pb_target6.Tag = "pb_target6";
            this.pb_target6.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target6.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target6.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_line4
            // 
            this.pb_line4.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_line4.Image = Properties.Resources.line_horizontal;
            this.pb_line4.Location = new System.Drawing.Point(276, 55);
            this.pb_line4.Name = "pb_line4";
            this.pb_line4.Size = new System.Drawing.Size(220, 1);
            this.pb_line4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pb_line4.TabIndex = 67;
            this.pb_line4.TabStop = false;
            // 
            // lb_TargetGroup5
            // 
            this.lb_TargetGroup5.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lb_TargetGroup5.AutoSize = true;
            this.lb_TargetGroup5.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_TargetGroup5.Location = new System.Drawing.Point(273, 33);
            this.lb_TargetGroup5.Name = "lb_TargetGroup5";
            this.lb_TargetGroup5.Size = new System.Drawing.Size(168, 23);
            this.lb_TargetGroup5.TabIndex = 66;
            this.lb_TargetGroup5.Text = "Hybrid Preparation";
            // 
            // pb_target0
            // 
            this.pb_target0.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target0.Image = Properties.Resources.pb_target0;
            this.pb_target0.Location = new System.Drawing.Point(276, 66);
            this.pb_target0.Name = "pb_target0";
            this.pb_target0.Size = new System.Drawing.Size(75, 75);
            this.pb_target0.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target0.TabIndex = 65;
            this.pb_target0.TabStop = false;
            this.pb_target0.Tag = "pb_target0";
            this.pb_target0.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target0.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target0.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_target5
            // 
            this.pb_target5.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target5.Image = Properties.Resources.pb_target5;
            this.pb_target5.Location = new System.Drawing.Point(276, 420);
            this.pb_target5.Name = "pb_target5";
            this.pb_target5.Size = new System.Drawing.Size(75, 75);
            this.pb_target5.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target5.TabIndex = 64;
            this.pb_target5.TabStop = false;
            this.pb_target5.Tag = "pb_target11";
            this.pb_target5.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target5.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target5.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // lb_Direction
            // 
            this.lb_Direction.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lb_Direction.AutoSize = true;
            this.lb_Direction.Font = new System.Drawing.Font("Segoe UI", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_Direction.ForeColor = System.Drawing.Color.DarkGray;
            this.lb_Direction.Location = new System.Drawing.Point(621, 494);
            this.lb_Direction.Name = "lb_Direction";
            this.lb_Direction.Size = new System.Drawing.Size(39, 33);
            this.lb_Direction.TabIndex = 63;
            this.lb_Direction.Text = "<=";
            this.lb_Direction.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pb_lineVertical
            // 
            this.pb_lineVertical.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_lineVertical.Image = Properties.Resources.line_vertical;
            this.pb_lineVertical.Location = new System.Drawing.Point(625, 20);
            this.pb_lineVertical.Name = "pb_lineVertical";
            this.pb_lineVertical.Size = new System.Drawing.Size(1, 390);
            this.pb_lineVertical.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_lineVertical.TabIndex = 61;
            this.pb_lineVertical.TabStop = false;
            // 
            // pb_line5
            // 
            this.pb_line5.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_line5.Image = Properties.Resources.line_horizontal;
            this.pb_line5.Location = new System.Drawing.Point(15, 286);
            this.pb_line5.Name = "pb_line5";
            this.pb_line5.Size = new System.Drawing.Size(220, 1);
            this.pb_line5.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pb_line5.TabIndex = 57;
            this.pb_line5.TabStop = false;
            // 
            // pb_line6
            // 
            this.pb_line6.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_line6.Image = Properties.Resources.line_horizontal;
            this.pb_line6.Location = new System.Drawing.Point(15, 409);
            this.pb_line6.Name = "pb_line6";
            this.pb_line6.Size = new System.Drawing.Size(220, 1);
            this.pb_line6.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pb_line6.TabIndex = 56;
            this.pb_line6.TabStop = false;
            // 
            // pb_line7
            // 
            this.pb_line7.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_line7.Image = Properties.Resources.line_horizontal;
            this.pb_line7.Location = new System.Drawing.Point(15, 171);
            this.pb_line7.Name = "pb_line7";
            this.pb_line7.Size = new System.Drawing.Size(220, 1);
            this.pb_line7.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pb_line7.TabIndex = 55;
            this.pb_line7.TabStop = false;
            // 
            // pb_line8
            // 
            this.pb_line8.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_line8.Image = Properties.Resources.line_horizontal;
            this.pb_line8.Location = new System.Drawing.Point(15, 55);
            this.pb_line8.Name = "pb_line8";
            this.pb_line8.Size = new System.Drawing.Size(220, 1);
            this.pb_line8.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pb_line8.TabIndex = 54;
            this.pb_line8.TabStop = false;
            // 
            // lb_SourceGroup2
            // 
            this.lb_SourceGroup2.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lb_SourceGroup2.AutoSize = true;
            this.lb_SourceGroup2.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_SourceGroup2.Location = new System.Drawing.Point(664, 148);
            this.lb_SourceGroup2.Name = "lb_SourceGroup2";
            this.lb_SourceGroup2.Size = new System.Drawing.Size(141, 23);
            this.lb_SourceGroup2.TabIndex = 49;
            this.lb_SourceGroup2.Text = "Cloud Platform";
            // 
            // lb_SourceGroup1
            // 
            this.lb_SourceGroup1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lb_SourceGroup1.AutoSize = true;
            this.lb_SourceGroup1.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_SourceGroup1.Location = new System.Drawing.Point(664, 33);
            this.lb_SourceGroup1.Name = "lb_SourceGroup1";
            this.lb_SourceGroup1.Size = new System.Drawing.Size(133, 23);
            this.lb_SourceGroup1.TabIndex = 47;
            this.lb_SourceGroup1.Text = "On-Premises";
            // 
            // lb_TargetGroup3
            // 
            this.lb_TargetGroup3.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lb_TargetGroup3.AutoSize = true;
            this.lb_TargetGroup3.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_TargetGroup3.Location = new System.Drawing.Point(12, 260);
            this.lb_TargetGroup3.Name = "lb_TargetGroup3";
            this.lb_TargetGroup3.Size = new System.Drawing.Size(76, 23);
            this.lb_TargetGroup3.TabIndex = 45;
            this.lb_TargetGroup3.Text = "Legacy";
            // 
            // lb_TargetGroup4
            // 
            this.lb_TargetGroup4.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lb_TargetGroup4.AutoSize = true;
            this.lb_TargetGroup4.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_TargetGroup4.Location = new System.Drawing.Point(12, 384);
            this.lb_TargetGroup4.Name = "lb_TargetGroup4";
            this.lb_TargetGroup4.Size = new System.Drawing.Size(115, 23);
            this.lb_TargetGroup4.TabIndex = 43;
            this.lb_TargetGroup4.Text = "Provisioning";
            // 
            // lb_TargetGroup2
            // 
            this.lb_TargetGroup2.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lb_TargetGroup2.AutoSize = true;
            this.lb_TargetGroup2.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_TargetGroup2.Location = new System.Drawing.Point(12, 148);
            this.lb_TargetGroup2.Name = "lb_TargetGroup2";
            this.lb_TargetGroup2.Size = new System.Drawing.Size(141, 23);
            this.lb_TargetGroup2.TabIndex = 41;
            this.lb_TargetGroup2.Text = "Cloud Platform";
            // 
            // lb_TargetGroup1
            // 
            this.lb_TargetGroup1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lb_TargetGroup1.AutoSize = true;
            this.lb_TargetGroup1.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_TargetGroup1.Location = new System.Drawing.Point(12, 33);
            this.lb_TargetGroup1.Name = "lb_TargetGroup1";
            this.lb_TargetGroup1.Size = new System.Drawing.Size(133, 23);
            this.lb_TargetGroup1.TabIndex = 32;
            this.lb_TargetGroup1.Text = "On-Premises";
            // 
            // pb_target3
            // 
            this.pb_target3.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target3.Image = Properties.Resources.pb_target3;
            this.pb_target3.Location = new System.Drawing.Point(15, 297);
            this.pb_target3.Name = "pb_target3";
            this.pb_target3.Size = new System.Drawing.Size(75, 75);
            this.pb_target3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target3.TabIndex = 31;
            this.pb_target3.TabStop = false;
            this.pb_target3.Tag = "pb_target3";
            this.pb_target3.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target3.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target3.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_target13
            // 
            this.pb_target13.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target13.Image = Properties.Resources.pb_target13;
            this.pb_target13.Location = new System.Drawing.Point(189, 297);
            this.pb_target13.Name = "pb_target13";
            this.pb_target13.Size = new System.Drawing.Size(75, 75);
            this.pb_target13.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target13.TabIndex = 31;
            this.pb_target13.TabStop = false;
            this.pb_target13.Tag = "pb_target13";
            this.pb_target13.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target13.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target13.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_target17
            // 
            this.pb_target17.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target17.Image = Properties.Resources.pb_target17;
            this.pb_target17.Location = new System.Drawing.Point(102, 297);
            this.pb_target17.Name = "pb_target17";
            this.pb_target17.Size = new System.Drawing.Size(75, 75);
            this.pb_target17.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target17.TabIndex = 29;
            this.pb_target17.TabStop = false;
            this.pb_target17.Tag = "pb_target17";
            this.pb_target17.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target17.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target17.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_target7
            // 
            this.pb_target7.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target7.Image = Properties.Resources.pb_target7;
            this.pb_target7.Location = new System.Drawing.Point(189, 420);
            this.pb_target7.Name = "pb_target7";
            this.pb_target7.Size = new System.Drawing.Size(75, 75);
            this.pb_target7.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target7.TabIndex = 32;
            this.pb_target7.TabStop = false;
            this.pb_target7.Tag = "pb_target7";
            this.pb_target7.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target7.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target7.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_target8
            // 
            this.pb_target8.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target8.Image = Properties.Resources.pb_target8;
            this.pb_target8.Location = new System.Drawing.Point(102, 420);
            this.pb_target8.Name = "pb_target8";
            this.pb_target8.Size = new System.Drawing.Size(75, 75);
            this.pb_target8.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target8.TabIndex = 30;
            this.pb_target8.TabStop = false;
            this.pb_target8.Tag = "pb_target8";
            this.pb_target8.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target8.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target8.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_target16
            // 
            this.pb_target16.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target16.Image = Properties.Resources.pb_target16;
            this.pb_target16.Location = new System.Drawing.Point(15, 420);
            this.pb_target16.Name = "pb_target16";
            this.pb_target16.Size = new System.Drawing.Size(75, 75);
            this.pb_target16.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target16.TabIndex = 28;
            this.pb_target16.TabStop = false;
            this.pb_target16.Tag = "pb_target16";
            this.pb_target16.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target16.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target16.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_source4
            // 
            this.pb_source4.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_source4.Image = Properties.Resources.pb_target14;
            this.pb_source4.Location = new System.Drawing.Point(754, 66);
            this.pb_source4.Name = "pb_source4";
            this.pb_source4.Size = new System.Drawing.Size(75, 75);
            this.pb_source4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_source4.TabIndex = 27;
            this.pb_source4.TabStop = false;
            this.pb_source4.Tag = "pb_target4";
            this.pb_source4.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_source4.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_source4.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_target14
            // 
            this.pb_target14.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target14.Image = Properties.Resources.pb_target14;
            this.pb_target14.Location = new System.Drawing.Point(102, 66);
            this.pb_target14.Name = "pb_target14";
            this.pb_target14.Size = new System.Drawing.Size(75, 75);
            this.pb_target14.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target14.TabIndex = 26;
            this.pb_target14.TabStop = false;
            this.pb_target14.Tag = "pb_target11";
            this.pb_target14.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target14.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target14.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_target15
            // 
            this.pb_target15.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target15.Image = Properties.Resources.pb_target15;
            this.pb_target15.Location = new System.Drawing.Point(189, 182);
            this.pb_target15.Name = "pb_target15";
            this.pb_target15.Size = new System.Drawing.Size(75, 75);
            this.pb_target15.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target15.TabIndex = 25;
            this.pb_target15.TabStop = false;
            this.pb_target15.Tag = "pb_target9";
            this.pb_target15.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target15.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target15.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_target9
            // 
            this.pb_target9.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target9.Image = Properties.Resources.pb_target9;
            this.pb_target9.Location = new System.Drawing.Point(363, 182);
            this.pb_target9.Name = "pb_target9";
            this.pb_target9.Size = new System.Drawing.Size(75, 75);
            this.pb_target9.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target9.TabIndex = 23;
            this.pb_target9.TabStop = false;
            this.pb_target9.Tag = "pb_target9";
            this.pb_target9.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target9.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target9.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_target18
            // 
            this.pb_target18.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target18.Image = Properties.Resources.pb_target18;
            this.pb_target18.Location = new System.Drawing.Point(102, 182);
            this.pb_target18.Name = "pb_target18";
            this.pb_target18.Size = new System.Drawing.Size(75, 75);
            this.pb_target18.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target18.TabIndex = 22;
            this.pb_target18.TabStop = false;
            this.pb_target18.Tag = "pb_target18";
            this.pb_target18.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target18.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target18.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_target11
            // 
            this.pb_target11.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target11.Image = Properties.Resources.pb_target11;
            this.pb_target11.Location = new System.Drawing.Point(450, 182);
            this.pb_target11.Name = "pb_target11";
            this.pb_target11.Size = new System.Drawing.Size(75, 75);
            this.pb_target11.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target11.TabIndex = 21;
            this.pb_target11.TabStop = false;
            this.pb_target11.Tag = "pb_target11";
            this.pb_target11.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target11.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target11.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // lb_SourceHeader
            // 
            this.lb_SourceHeader.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lb_SourceHeader.Font = new System.Drawing.Font("Segoe UI", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_SourceHeader.ForeColor = System.Drawing.Color.DimGray;
            this.lb_SourceHeader.Location = new System.Drawing.Point(645, 491);
            this.lb_SourceHeader.Name = "lb_SourceHeader";
            this.lb_SourceHeader.Size = new System.Drawing.Size(376, 33);
            this.lb_SourceHeader.TabIndex = 18;
            this.lb_SourceHeader.Text = "Select source platform";
            this.lb_SourceHeader.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lb_TargetHeader
            // 
            this.lb_TargetHeader.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lb_TargetHeader.Font = new System.Drawing.Font("Segoe UI", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_TargetHeader.ForeColor = System.Drawing.Color.DimGray;
            this.lb_TargetHeader.Location = new System.Drawing.Point(197, 489);
            this.lb_TargetHeader.Name = "lb_TargetHeader";
            this.lb_TargetHeader.Size = new System.Drawing.Size(429, 37);
            this.lb_TargetHeader.TabIndex = 17;
            this.lb_TargetHeader.Text = UIResxRessources.PlatformSelectionControl.Title.TargetExchange20131;
            this.lb_TargetHeader.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // pb_source5
            // 
            this.pb_source5.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_source5.Image = Properties.Resources.pb_target10;
            this.pb_source5.Location = new System.Drawing.Point(667, 66);
            this.pb_source5.Name = "pb_source5";
            this.pb_source5.Size = new System.Drawing.Size(75, 75);
            this.pb_source5.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_source5.TabIndex = 6;
            this.pb_source5.TabStop = false;
            this.pb_source5.Tag = "pb_source5";
            this.pb_source5.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_source5.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_source5.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // cob_source
            // 
            this.cob_source.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.cob_source.BackColor = System.Drawing.Color.White;
            this.cob_source.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cob_source.FormattingEnabled = true;
            this.cob_source.Items.AddRange(new object[] {
            "Select source platform"});
            this.cob_source.Location = new System.Drawing.Point(667, 537);
            this.cob_source.Name = "cob_source";
            this.cob_source.Size = new System.Drawing.Size(280, 24);
            this.cob_source.TabIndex = 13;
            this.cob_source.SelectedIndexChanged += new System.EventHandler(this.cob_source_SelectedIndexChanged);
            // 
            // cob_target
            // 
            this.cob_target.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.cob_target.BackColor = System.Drawing.Color.White;
            this.cob_target.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cob_target.FormattingEnabled = true;
            this.cob_target.Location = new System.Drawing.Point(15, 537);
            this.cob_target.Name = "cob_target";
            this.cob_target.Size = new System.Drawing.Size(280, 24);
            this.cob_target.TabIndex = 12;
            this.cob_target.SelectedIndexChanged += new System.EventHandler(this.cob_target_SelectedIndexChanged);
            // 
            // pb_source0
            // 
            this.pb_source0.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_source0.Image = Properties.Resources.pb_target11;
            this.pb_source0.Location = new System.Drawing.Point(667, 182);
            this.pb_source0.Name = "pb_source0";
            this.pb_source0.Size = new System.Drawing.Size(75, 75);
            this.pb_source0.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_source0.TabIndex = 5;
            this.pb_source0.TabStop = false;
            this.pb_source0.Tag = "pb_target4";
            this.pb_source0.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_source0.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_source0.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_target10
            // 
            this.pb_target10.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target10.Image = Properties.Resources.pb_target10;
            this.pb_target10.Location = new System.Drawing.Point(15, 66);
            this.pb_target10.Name = "pb_target10";
            this.pb_target10.Size = new System.Drawing.Size(75, 75);
            this.pb_target10.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target10.TabIndex = 3;
            this.pb_target10.TabStop = false;
            this.pb_target10.Tag = "pb_target10";
            this.pb_target10.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target10.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target10.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_target1
            // 
            this.pb_target1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target1.Image = Properties.Resources.pb_target1;
            this.pb_target1.Location = new System.Drawing.Point(276, 182);
            this.pb_target1.Name = "pb_target1";
            this.pb_target1.Size = new System.Drawing.Size(75, 75);
            this.pb_target1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target1.TabIndex = 2;
            this.pb_target1.TabStop = false;
            this.pb_target1.Tag = "pb_target1";
            this.pb_target1.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target1.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target1.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // pb_target4
            // 
            this.pb_target4.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pb_target4.Image = Properties.Resources.pb_target4;
            this.pb_target4.Location = new System.Drawing.Point(15, 182);
            this.pb_target4.Name = "pb_target4";
            this.pb_target4.Size = new System.Drawing.Size(75, 75);
            this.pb_target4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_target4.TabIndex = 0;
            this.pb_target4.TabStop = false;
            this.pb_target4.Tag = "pb_target4";
            this.pb_target4.Click += new System.EventHandler(this.pb_target4_Click);
            this.pb_target4.MouseEnter += new System.EventHandler(this.pb_MouseEnter);
            this.pb_target4.MouseLeave += new System.EventHandler(this.pb_MouseLeave);
            // 
            // PlatformControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.pnl_Main);
            this.Name = "PlatformControl";
            this.Size = new System.Drawing.Size(1087, 580);
            this.pnl_Main.ResumeLayout(false);
            this.pnl_Main.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_line1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_line2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_line3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_source6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_source1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target12)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_source2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_source3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target19)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target20)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_line4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target0)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_lineVertical)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_line5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_line6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_line7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_line8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target13)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target17)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target16)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_source4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target14)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target15)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target9)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target18)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target11)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_source5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_source0)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target10)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_target4)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Panel pnl_Main;
        private System.Windows.Forms.PictureBox pb_target10;
        private System.Windows.Forms.PictureBox pb_source5;
        private System.Windows.Forms.PictureBox pb_source0;
        private System.Windows.Forms.ComboBox cob_target;
        private System.Windows.Forms.ComboBox cob_source;
        private System.Windows.Forms.Label lb_SourceHeader;
        private System.Windows.Forms.Label lb_TargetHeader;
        private System.Windows.Forms.PictureBox pb_source4;
        private System.Windows.Forms.PictureBox pb_target14;
        private System.Windows.Forms.PictureBox pb_target16;
        private System.Windows.Forms.PictureBox pb_target17;
        private System.Windows.Forms.PictureBox pb_target3;
        private System.Windows.Forms.PictureBox pb_target13;
        private System.Windows.Forms.Label lb_TargetGroup1;
        private System.Windows.Forms.Label lb_SourceGroup2;
        private System.Windows.Forms.Label lb_SourceGroup1;
        private System.Windows.Forms.Label lb_TargetGroup3;
        private System.Windows.Forms.Label lb_TargetGroup4;
        private System.Windows.Forms.Label lb_TargetGroup2;
        private System.Windows.Forms.PictureBox pb_target15;
        private System.Windows.Forms.PictureBox pb_target9;
        private System.Windows.Forms.PictureBox pb_target18;
        private System.Windows.Forms.PictureBox pb_target11;
        private System.Windows.Forms.PictureBox pb_target1;
        private System.Windows.Forms.PictureBox pb_target4;
        private System.Windows.Forms.PictureBox pb_line8;
        private System.Windows.Forms.PictureBox pb_line5;
        private System.Windows.Forms.PictureBox pb_line6;
        private System.Windows.Forms.PictureBox pb_line7;
        private System.Windows.Forms.PictureBox pb_lineVertical;
        private System.Windows.Forms.Label lb_Direction;
        private System.Windows.Forms.PictureBox pb_target8;
        private System.Windows.Forms.PictureBox pb_target7;
        private System.Windows.Forms.PictureBox pb_target5;
        private System.Windows.Forms.PictureBox pb_target0;
        private System.Windows.Forms.PictureBox pb_line4;
        private System.Windows.Forms.Label lb_TargetGroup5;
        private System.Windows.Forms.PictureBox pb_target19;
        private System.Windows.Forms.PictureBox pb_target20;
        private System.Windows.Forms.PictureBox pb_target6;
        private System.Windows.Forms.Label lb_SourceGroup3;
        private System.Windows.Forms.PictureBox pb_source2;
        private System.Windows.Forms.PictureBox pb_source3;
        private System.Windows.Forms.PictureBox pb_target12;
        private System.Windows.Forms.PictureBox pb_target2;
        private System.Windows.Forms.PictureBox pb_source1;
        private System.Windows.Forms.PictureBox pb_source6;
        private System.Windows.Forms.PictureBox pb_line1;
        private System.Windows.Forms.PictureBox pb_line2;
        private System.Windows.Forms.PictureBox pb_line3;
    }
}
