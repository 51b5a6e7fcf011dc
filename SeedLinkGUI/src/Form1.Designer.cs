namespace SeedLinkGUI
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.menuStrip1 = new Telerik.WinControls.UI.RadMenu();
            this.mnuSettings = new Telerik.WinControls.UI.RadMenuItem();
            this.mnuStations = new Telerik.WinControls.UI.RadMenuItem();
            this.mnuGeneral = new Telerik.WinControls.UI.RadMenuItem();
            this.mnuAction = new Telerik.WinControls.UI.RadMenuItem();
            this.mnuStartClient = new Telerik.WinControls.UI.RadMenuItem();
            this.mnuStopClient = new Telerik.WinControls.UI.RadMenuItem();
            this.mnuView = new Telerik.WinControls.UI.RadMenuItem();
            this.mnuStatistics = new Telerik.WinControls.UI.RadMenuItem();
            this.mnuSeedLinkLog = new Telerik.WinControls.UI.RadMenuItem();
            this.mnuRecordingLog = new Telerik.WinControls.UI.RadMenuItem();
            this.mnuHelp = new Telerik.WinControls.UI.RadMenuItem();
            this.mnuUnregister = new Telerik.WinControls.UI.RadMenuItem();
            this.mnuAbout = new Telerik.WinControls.UI.RadMenuItem();
            this.flowLayoutPanelCharts = new System.Windows.Forms.FlowLayoutPanel();
            this.labelLoading = new Telerik.WinControls.UI.RadLabel();
            this.statusStrip1 = new Telerik.WinControls.UI.RadStatusStrip();
            this.textBoxConsole = new Telerik.WinControls.UI.RadTextBox();
            this.richTextBoxConsole = new Telerik.WinControls.UI.RadTextBox();
            this.signalStats = new Telerik.WinControls.UI.RadPropertyGrid();
            ((System.ComponentModel.ISupportInitialize)(this.menuStrip1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelLoading)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusStrip1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxConsole)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.richTextBoxConsole)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.signalStats)).BeginInit();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.mnuSettings,
            this.mnuAction,
            this.mnuView,
            this.mnuHelp});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1232, 20);
            this.menuStrip1.TabIndex = 3;
            // 
            // mnuSettings
            // 
            this.mnuSettings.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.mnuStations,
            this.mnuGeneral});
            this.mnuSettings.Name = "mnuSettings";
            this.mnuSettings.Text = "Settings";
            // 
            // mnuStations
            // 
            this.mnuStations.Name = "mnuStations";
            this.mnuStations.Text = "Station Settings";
            this.mnuStations.Click += new System.EventHandler(this.mnuStations_Click);
            // 
            // mnuGeneral
            // 
            this.mnuGeneral.Name = "mnuGeneral";
            this.mnuGeneral.Text = "General Settings";
            this.mnuGeneral.Click += new System.EventHandler(this.mnuGeneral_Click);
            // 
            // mnuAction
            // 
            this.mnuAction.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.mnuStartClient,
            this.mnuStopClient});
            this.mnuAction.Name = "mnuAction";
            this.mnuAction.Text = "Action";
            // 
            // mnuStartClient
            // 
            this.mnuStartClient.Name = "mnuStartClient";
            this.mnuStartClient.Text = "Start Client";
            this.mnuStartClient.Click += new System.EventHandler(this.mnuStartClient_Click);
            // 
            // mnuStopClient
            // 
            this.mnuStopClient.Name = "mnuStopClient";
            this.mnuStopClient.Text = "Stop Client";
            this.mnuStopClient.Click += new System.EventHandler(this.mnuStopClient_Click);
            // 
            // mnuView
            // 
            this.mnuView.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.mnuStatistics,
            this.mnuSeedLinkLog,
            this.mnuRecordingLog});
            this.mnuView.Name = "mnuView";
            this.mnuView.Text = "View";
            // 
            // mnuStatistics
            // 
            this.mnuStatistics.CheckOnClick = true;
            this.mnuStatistics.Name = "mnuStatistics";
            this.mnuStatistics.Text = "Statistics Window";
            // 
            // mnuSeedLinkLog
            // 
            this.mnuSeedLinkLog.CheckOnClick = true;
            this.mnuSeedLinkLog.Name = "mnuSeedLinkLog";
            this.mnuSeedLinkLog.Text = "Application Log";
            // 
            // mnuRecordingLog
            // 
            this.mnuRecordingLog.CheckOnClick = true;
            this.mnuRecordingLog.Name = "mnuRecordingLog";
            this.mnuRecordingLog.Text = "Communication Log";
            // 
            // mnuHelp
            // 
            this.mnuHelp.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.mnuUnregister,
            this.mnuAbout});
            this.mnuHelp.Name = "mnuHelp";
            this.mnuHelp.Text = "Help";
            // 
            // mnuUnregister
            // 
            this.mnuUnregister.Name = "mnuUnregister";
            this.mnuUnregister.Text = "Unregister";
            this.mnuUnregister.Click += new System.EventHandler(this.mnuUnregister_Click);
            // 
            // mnuAbout
            // 
            this.mnuAbout.Name = "mnuAbout";
            this.mnuAbout.Text = "About";
            this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
            // 
            // flowLayoutPanelCharts
            // 
            this.flowLayoutPanelCharts.AutoScroll = true;
            this.flowLayoutPanelCharts.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanelCharts.Font = new System.Drawing.Font("Consolas", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.flowLayoutPanelCharts.Location = new System.Drawing.Point(46, 100);
            this.flowLayoutPanelCharts.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanelCharts.Name = "flowLayoutPanelCharts";
            this.flowLayoutPanelCharts.Size = new System.Drawing.Size(106, 97);
            this.flowLayoutPanelCharts.TabIndex = 4;
            this.flowLayoutPanelCharts.Visible = false;
            this.flowLayoutPanelCharts.WrapContents = false;
            // 
            // labelLoading
            // 
            this.labelLoading.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.labelLoading.Location = new System.Drawing.Point(46, 61);
            this.labelLoading.Margin = new System.Windows.Forms.Padding(0);
            this.labelLoading.Name = "labelLoading";
            this.labelLoading.Size = new System.Drawing.Size(160, 18);
            this.labelLoading.TabIndex = 0;
            this.labelLoading.Text = "Loading Stations. Please Wait...";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Location = new System.Drawing.Point(0, 449);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1232, 26);
            this.statusStrip1.TabIndex = 7;
            // 
            // textBoxConsole
            // 
            this.textBoxConsole.Font = new System.Drawing.Font("Cascadia Code SemiBold", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxConsole.Location = new System.Drawing.Point(171, 101);
            this.textBoxConsole.Multiline = true;
            this.textBoxConsole.Name = "textBoxConsole";
            this.textBoxConsole.ReadOnly = true;
            this.textBoxConsole.RootElement.StretchVertically = true;
            this.textBoxConsole.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxConsole.Size = new System.Drawing.Size(121, 97);
            this.textBoxConsole.TabIndex = 0;
            this.textBoxConsole.Visible = false;
            // 
            // richTextBoxConsole
            // 
            this.richTextBoxConsole.Font = new System.Drawing.Font("Cascadia Code SemiBold", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.richTextBoxConsole.Location = new System.Drawing.Point(317, 100);
            this.richTextBoxConsole.Multiline = true;
            this.richTextBoxConsole.Name = "richTextBoxConsole";
            this.richTextBoxConsole.ReadOnly = true;
            this.richTextBoxConsole.RootElement.StretchVertically = true;
            this.richTextBoxConsole.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.richTextBoxConsole.Size = new System.Drawing.Size(126, 96);
            this.richTextBoxConsole.TabIndex = 0;
            this.richTextBoxConsole.Visible = false;
            this.richTextBoxConsole.WordWrap = false;
            // 
            // signalStats
            // 
            this.signalStats.Location = new System.Drawing.Point(471, 101);
            this.signalStats.Name = "signalStats";
            this.signalStats.Size = new System.Drawing.Size(120, 97);
            this.signalStats.TabIndex = 8;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1232, 475);
            this.Controls.Add(this.signalStats);
            this.Controls.Add(this.labelLoading);
            this.Controls.Add(this.richTextBoxConsole);
            this.Controls.Add(this.textBoxConsole);
            this.Controls.Add(this.flowLayoutPanelCharts);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "NEXUS - SeedLink Client";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.menuStrip1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labelLoading)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusStrip1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxConsole)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.richTextBoxConsole)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.signalStats)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Telerik.WinControls.UI.RadMenu menuStrip1;
        private Telerik.WinControls.UI.RadMenuItem mnuSettings;
        private Telerik.WinControls.UI.RadMenuItem mnuStations;
        private Telerik.WinControls.UI.RadMenuItem mnuHelp;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelCharts;
        private Telerik.WinControls.UI.RadStatusStrip statusStrip1;
        private Telerik.WinControls.UI.RadTextBox textBoxConsole;
        private Telerik.WinControls.UI.RadTextBox richTextBoxConsole;
        private Telerik.WinControls.UI.RadLabel labelLoading;
        private Telerik.WinControls.UI.RadMenuItem mnuView;
        private Telerik.WinControls.UI.RadMenuItem mnuSeedLinkLog;
        private Telerik.WinControls.UI.RadMenuItem mnuRecordingLog;
        private Telerik.WinControls.UI.RadMenuItem mnuStatistics;
        public Telerik.WinControls.UI.RadPropertyGrid signalStats;
        private Telerik.WinControls.UI.RadMenuItem mnuAction;
        private Telerik.WinControls.UI.RadMenuItem mnuStartClient;
        private Telerik.WinControls.UI.RadMenuItem mnuStopClient;
        private Telerik.WinControls.UI.RadMenuItem mnuUnregister;
        private Telerik.WinControls.UI.RadMenuItem mnuAbout;
        private Telerik.WinControls.UI.RadMenuItem mnuGeneral;
    }
}
