using System.Windows.Forms;

namespace SeedLinkGUI
{
    partial class FormConfiguration
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support – do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {   
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormConfiguration));
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.treeViewStations = new System.Windows.Forms.TreeView();
            this.btn_SaveBackup = new System.Windows.Forms.Button();
            this.chkEnableRecording = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.numSplitSeconds = new System.Windows.Forms.NumericUpDown();
            this.btn_Browse_Backup = new System.Windows.Forms.Button();
            this.txtBackupPath = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.btn_SaveDisplay = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanelDisplay = new System.Windows.Forms.FlowLayoutPanel();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.btnDeleteStream = new System.Windows.Forms.Button();
            this.btn_EditStream = new System.Windows.Forms.Button();
            this.btn_AddStream = new System.Windows.Forms.Button();
            this.listViewStreams = new System.Windows.Forms.ListView();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSplitSeconds)).BeginInit();
            this.tabPage2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabPage5
            // 
            this.tabPage5.Controls.Add(this.label6);
            this.tabPage5.Controls.Add(this.label5);
            this.tabPage5.Controls.Add(this.label4);
            this.tabPage5.Controls.Add(this.treeViewStations);
            this.tabPage5.Controls.Add(this.btn_SaveBackup);
            this.tabPage5.Controls.Add(this.chkEnableRecording);
            this.tabPage5.Controls.Add(this.label3);
            this.tabPage5.Controls.Add(this.label2);
            this.tabPage5.Controls.Add(this.numSplitSeconds);
            this.tabPage5.Controls.Add(this.btn_Browse_Backup);
            this.tabPage5.Controls.Add(this.txtBackupPath);
            this.tabPage5.Controls.Add(this.label1);
            this.tabPage5.Location = new System.Drawing.Point(4, 22);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage5.Size = new System.Drawing.Size(792, 744);
            this.tabPage5.TabIndex = 2;
            this.tabPage5.Text = "Backup";
            this.tabPage5.UseVisualStyleBackColor = true;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(23, 679);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(46, 13);
            this.label6.TabIndex = 11;
            this.label6.Text = "Legend:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(22, 713);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(447, 13);
            this.label5.TabIndex = 10;
            this.label5.Text = "☑ Channel:   checked = enable recording for this channel, unchecked = Recording d" +
    "isabled.";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(22, 697);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(574, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "☑ Station:   checked = combine all channels into one file, unchecked = each chann" +
    "el will be recorded in a separate file.";
            // 
            // treeViewStations
            // 
            this.treeViewStations.CheckBoxes = true;
            this.treeViewStations.Location = new System.Drawing.Point(21, 194);
            this.treeViewStations.Name = "treeViewStations";
            this.treeViewStations.Size = new System.Drawing.Size(755, 472);
            this.treeViewStations.TabIndex = 8;
            // 
            // btn_SaveBackup
            // 
            this.btn_SaveBackup.Location = new System.Drawing.Point(650, 713);
            this.btn_SaveBackup.Name = "btn_SaveBackup";
            this.btn_SaveBackup.Size = new System.Drawing.Size(134, 23);
            this.btn_SaveBackup.TabIndex = 7;
            this.btn_SaveBackup.Text = "Save";
            this.btn_SaveBackup.UseVisualStyleBackColor = true;
            this.btn_SaveBackup.Click += new System.EventHandler(this.btn_SaveBackup_Click);
            // 
            // chkEnableRecording
            // 
            this.chkEnableRecording.AutoSize = true;
            this.chkEnableRecording.Checked = true;
            this.chkEnableRecording.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkEnableRecording.Location = new System.Drawing.Point(21, 159);
            this.chkEnableRecording.Name = "chkEnableRecording";
            this.chkEnableRecording.Size = new System.Drawing.Size(111, 17);
            this.chkEnableRecording.TabIndex = 6;
            this.chkEnableRecording.Text = "Enable Recording";
            this.chkEnableRecording.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.chkEnableRecording.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(303, 101);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(43, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "minutes";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(18, 101);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(146, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Split miniseed files on disk by:";
            // 
            // numSplitSeconds
            // 
            this.numSplitSeconds.Location = new System.Drawing.Point(177, 99);
            this.numSplitSeconds.Maximum = new decimal(new int[] {
            3600,
            0,
            0,
            0});
            this.numSplitSeconds.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numSplitSeconds.Name = "numSplitSeconds";
            this.numSplitSeconds.Size = new System.Drawing.Size(120, 20);
            this.numSplitSeconds.TabIndex = 3;
            this.numSplitSeconds.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // btn_Browse_Backup
            // 
            this.btn_Browse_Backup.Location = new System.Drawing.Point(685, 36);
            this.btn_Browse_Backup.Name = "btn_Browse_Backup";
            this.btn_Browse_Backup.Size = new System.Drawing.Size(75, 23);
            this.btn_Browse_Backup.TabIndex = 2;
            this.btn_Browse_Backup.Text = "Browse...";
            this.btn_Browse_Backup.UseVisualStyleBackColor = true;
            this.btn_Browse_Backup.Click += new System.EventHandler(this.btn_Browse_Backup_Click);
            // 
            // txtBackupPath
            // 
            this.txtBackupPath.Location = new System.Drawing.Point(103, 38);
            this.txtBackupPath.Name = "txtBackupPath";
            this.txtBackupPath.ReadOnly = true;
            this.txtBackupPath.Size = new System.Drawing.Size(576, 20);
            this.txtBackupPath.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(18, 41);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(79, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Backup Folder:";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.btn_SaveDisplay);
            this.tabPage2.Controls.Add(this.groupBox1);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(792, 744);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Display";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // btn_SaveDisplay
            // 
            this.btn_SaveDisplay.Location = new System.Drawing.Point(634, 387);
            this.btn_SaveDisplay.Name = "btn_SaveDisplay";
            this.btn_SaveDisplay.Size = new System.Drawing.Size(140, 23);
            this.btn_SaveDisplay.TabIndex = 2;
            this.btn_SaveDisplay.Text = "Save";
            this.btn_SaveDisplay.UseVisualStyleBackColor = true;
            this.btn_SaveDisplay.Click += new System.EventHandler(this.btn_SaveDisplay_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.flowLayoutPanelDisplay);
            this.groupBox1.Location = new System.Drawing.Point(8, 18);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(317, 398);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Channel Colors";
            // 
            // flowLayoutPanelDisplay
            // 
            this.flowLayoutPanelDisplay.AutoScroll = true;
            this.flowLayoutPanelDisplay.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanelDisplay.Location = new System.Drawing.Point(67, 30);
            this.flowLayoutPanelDisplay.Name = "flowLayoutPanelDisplay";
            this.flowLayoutPanelDisplay.Size = new System.Drawing.Size(218, 362);
            this.flowLayoutPanelDisplay.TabIndex = 0;
            this.flowLayoutPanelDisplay.WrapContents = false;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.splitContainer1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(792, 744);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Streams";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(3, 3);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.btnDeleteStream);
            this.splitContainer1.Panel1.Controls.Add(this.btn_EditStream);
            this.splitContainer1.Panel1.Controls.Add(this.btn_AddStream);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.listViewStreams);
            this.splitContainer1.Size = new System.Drawing.Size(786, 738);
            this.splitContainer1.SplitterDistance = 145;
            this.splitContainer1.TabIndex = 1;
            // 
            // btnDeleteStream
            // 
            this.btnDeleteStream.Location = new System.Drawing.Point(14, 98);
            this.btnDeleteStream.Name = "btnDeleteStream";
            this.btnDeleteStream.Size = new System.Drawing.Size(115, 23);
            this.btnDeleteStream.TabIndex = 2;
            this.btnDeleteStream.Text = "Delete Stream";
            this.btnDeleteStream.UseVisualStyleBackColor = true;
            this.btnDeleteStream.Click += new System.EventHandler(this.btnDeleteStream_Click);
            // 
            // btn_EditStream
            // 
            this.btn_EditStream.Location = new System.Drawing.Point(14, 56);
            this.btn_EditStream.Name = "btn_EditStream";
            this.btn_EditStream.Size = new System.Drawing.Size(115, 23);
            this.btn_EditStream.TabIndex = 1;
            this.btn_EditStream.Text = "Edit Stream";
            this.btn_EditStream.UseVisualStyleBackColor = true;
            this.btn_EditStream.Click += new System.EventHandler(this.btn_EditStream_Click);
            // 
            // btn_AddStream
            // 
            this.btn_AddStream.Location = new System.Drawing.Point(14, 17);
            this.btn_AddStream.Name = "btn_AddStream";
            this.btn_AddStream.Size = new System.Drawing.Size(115, 23);
            this.btn_AddStream.TabIndex = 0;
            this.btn_AddStream.Text = "Add Stream";
            this.btn_AddStream.UseVisualStyleBackColor = true;
            this.btn_AddStream.Click += new System.EventHandler(this.btn_AddStream_Click);
            // 
            // listViewStreams
            // 
            this.listViewStreams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewStreams.HideSelection = false;
            this.listViewStreams.Location = new System.Drawing.Point(0, 0);
            this.listViewStreams.Name = "listViewStreams";
            this.listViewStreams.Size = new System.Drawing.Size(637, 738);
            this.listViewStreams.TabIndex = 0;
            this.listViewStreams.UseCompatibleStateImageBehavior = false;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage5);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(800, 770);
            this.tabControl1.TabIndex = 0;
            // 
            // FormConfiguration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 770);
            this.Controls.Add(this.tabControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormConfiguration";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "NEXUS Configuration";
            this.Load += new System.EventHandler(this.FormConfiguration_Load);
            this.tabPage5.ResumeLayout(false);
            this.tabPage5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSplitSeconds)).EndInit();
            this.tabPage2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private TabPage tabPage5;
        private TabPage tabPage2;
        private TabPage tabPage1;
        private SplitContainer splitContainer1;
        private Button btn_EditStream;
        private Button btn_AddStream;
        private ListView listViewStreams;
        private TabControl tabControl1;
        private FlowLayoutPanel flowLayoutPanelDisplay;
        private Button btn_SaveDisplay;
        private GroupBox groupBox1;
        private NumericUpDown numSplitSeconds;
        private Button btn_Browse_Backup;
        private TextBox txtBackupPath;
        private Label label1;
        private Button btn_SaveBackup;
        private CheckBox chkEnableRecording;
        private Label label3;
        private Label label2;
        private TreeView treeViewStations;
        private Label label6;
        private Label label5;
        private Label label4;
        private Button btnDeleteStream;
    }
}
