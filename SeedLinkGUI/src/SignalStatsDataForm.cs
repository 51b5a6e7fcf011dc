/*
 * Hosts a property grid in a dockable tool window that shows live channel statistics. One shared
 * instance is kept in Active. Per-channel updates and focus requests are passed on to a
 * LiveStatsBinder built around the grid.
 */
using System.ComponentModel;

using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;

namespace SeedLinkGUI
{
    public class SignalStatsDataForm : Telerik.WinControls.UI.Docking.ToolWindow
    {
        internal static SignalStatsDataForm Active;

        private DxPropertyGridHelper dxHelper;

        public Form1 _mainForm { get; set; }

        private LiveStatsBinder _liveBinder;
        /// <summary>
        /// Returns the shared window, and creates a new one only when none exists yet or the
        /// previous one has been disposed.
        /// </summary>
        internal static SignalStatsDataForm InitializeActive()
        {
            if (Active == null || Active.IsDisposed)
            {
                Active = new SignalStatsDataForm();
            }
            return Active;
        }

        public SignalStatsDataForm()
        {
            this.InitializeComponent();
            this.Text = "Signal Statistics";
            this.ToolCaptionButtons = ToolStripCaptionButtons.AutoHide;
            this.DefaultFloatingSize = new Size(350, 580);
            // Closing only hides the window and does not dispose it, so InitializeActive keeps
            // handing back the same instance.
            this.CloseAction = DockWindowCloseAction.Hide;

            this.signalStats.ToolbarVisible = true;  
            this.signalStats.ItemIndent = 10;        
            this.signalStats.HelpVisible = false;

           // The binder gets the grid and a helper built over that same grid, and every later
           // update and focus request goes through it.
           _liveBinder = new LiveStatsBinder(signalStats, new DxPropertyGridHelper(signalStats ) );
        }

      
        internal void SetEnable(bool _enable)
        {
            isEnabled = _enable;
            this.signalStats.Enabled = _enable;
            // Disabling also clears the selected object, so stale statistics are not left on
            // screen while the grid is greyed out.
            if (_enable == false)
            {
                this.signalStats.SelectedObject = null;
                this.signalStats.Refresh();
            }
        }

        bool isEnabled = true;
        
        /// <summary>
        /// The station and channel pair identifies which channel the stats belong to. The binder
        /// decides how the grid reflects them.
        /// </summary>
        public void UpdateLiveStats(string station, string channel, LiveChannelStats s)
        {
           _liveBinder.UpdateChannel(station, channel, s);   
        }

        public void FocusChannel(string station, string channel)
        {
            _liveBinder.FocusChannel(station, channel);        
        }

        internal void SetDataToComponents()
        {
                  
        }

        internal void SetData()
        {
           
        }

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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.signalStats = new Telerik.WinControls.UI.RadPropertyGrid();
            ((System.ComponentModel.ISupportInitialize)(this.signalStats)).BeginInit();
            this.SuspendLayout();
            // 
            // signalStats
            // 
            this.signalStats.Location = new System.Drawing.Point(112, 71);
            this.signalStats.Name = "signalStats";
            this.signalStats.Size = new System.Drawing.Size(214, 203);
            this.signalStats.TabIndex = 0;
            // 
            // SignalStatsDataForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(450, 361);
            this.Controls.Add(this.signalStats);
            this.Name = "SignalStatsDataForm";
            this.Text = "SignalStatsDataForm";
            ((System.ComponentModel.ISupportInitialize)(this.signalStats)).EndInit();
            this.ResumeLayout(false);

        }

  
        private System.ComponentModel.IContainer components;
        public RadPropertyGrid signalStats;
        #endregion

    }
}
