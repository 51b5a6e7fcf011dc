/*
 * Collects a station's name, IP address, meta port and channel count in a modal dialog and checks
 * them before handing back a StreamInfo through NewStream. The constructor copies an existing
 * stream's values into the controls and remembers its name. btnOk_Click trims the text and refuses
 * an empty name or IP, or a name already used by another entry of _currentStreams, ignoring case.
 * Only after both checks pass does it write the fields and close with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;

namespace SeedLinkGUI
{
    /// <summary>
    /// Dialog that adds a station or edits one: name, IP address, meta port and channel count. A
    /// stream passed in is edited in place on OK, so the caller reads its own object back; with
    /// null a new StreamInfo is built. Cancel leaves everything as it was.
    /// </summary>
    public class FormAddStream : RadForm
    {
        /// <summary>
        /// The streams the new name is checked against; set by the constructor and again by the
        /// callers.
        /// </summary>
        public List<StreamInfo> _currentStreams;
        private readonly StreamInfo _stream;
        private readonly string _originalName;
        private IContainer components;
        private RadLabel lblName;
        private RadLabel lblIp;
        private RadLabel lblMetaPort;
        private RadLabel lblChannels;
        private RadTextBox txtName;
        private RadTextBox txtIp;
        private RadTextBox txtMetaPort;
        private NumericUpDown numChannels;
        private RadButton btnOk;
        private RadButton btnCancel;

        public StreamInfo NewStream { get; private set; }

        public FormAddStream(List<StreamInfo> streams, StreamInfo stream)
        {
            InitializeComponent();
            _currentStreams = streams ?? new List<StreamInfo>();
            _stream = stream;
            // Kept so the duplicate check lets an edited stream keep its name, even in another
            // letter case. When adding, it is empty, and no accepted name can equal that because
            // an empty name is refused first.
            _originalName = stream?.StationName ?? "";

            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;

            if (stream != null)
            {
                txtName.Text = stream.StationName ?? "";
                txtIp.Text = stream.IpAddress ?? "";
                txtMetaPort.Text = stream.MetaPort ?? "";
                // The control accepts only 1 to 99, and setting Value outside that range throws,
                // so a stored count of 0 shows as 1 and 150 shows as 99. Pressing OK then writes
                // the clamped number back.
                numChannels.Value = Math.Max(numChannels.Minimum, Math.Min(numChannels.Maximum, stream.ChannelCount));
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            string name = txtName.Text.Trim();
            string ip = txtIp.Text.Trim();

            // Only name and IP are required here; whitespace-only input counts as empty because of
            // the Trim above.
            if (name.Length == 0 || ip.Length == 0)
            {
                RadMessageBox.Show(this, "Station name and IP address must be entered.", "Station", MessageBoxButtons.OK, RadMessageIcon.Error);
                return;
            }
            // The stream being edited may keep its own name; any other stream's name is refused.
            if (!string.Equals(name, _originalName, StringComparison.OrdinalIgnoreCase)
                && _currentStreams.Any(s => s != null && string.Equals(s.StationName, name, StringComparison.OrdinalIgnoreCase)))
            {
                RadMessageBox.Show(this, $"A station named \"{name}\" already exists.", "Station", MessageBoxButtons.OK, RadMessageIcon.Error);
                return;
            }

            // When editing, NewStream is the caller's own object, so its fields change only after
            // both checks pass; a refused entry leaves it untouched.
            NewStream = _stream ?? new StreamInfo();
            NewStream.StationName = name;
            NewStream.IpAddress = ip;
            NewStream.MetaPort = txtMetaPort.Text.Trim();
            NewStream.ChannelCount = (int)numChannels.Value;

            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblName = new Telerik.WinControls.UI.RadLabel();
            this.lblIp = new Telerik.WinControls.UI.RadLabel();
            this.lblMetaPort = new Telerik.WinControls.UI.RadLabel();
            this.lblChannels = new Telerik.WinControls.UI.RadLabel();
            this.txtName = new Telerik.WinControls.UI.RadTextBox();
            this.txtIp = new Telerik.WinControls.UI.RadTextBox();
            this.txtMetaPort = new Telerik.WinControls.UI.RadTextBox();
            this.numChannels = new System.Windows.Forms.NumericUpDown();
            this.btnOk = new Telerik.WinControls.UI.RadButton();
            this.btnCancel = new Telerik.WinControls.UI.RadButton();
            ((System.ComponentModel.ISupportInitialize)(this.txtName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtIp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtMetaPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numChannels)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnOk)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnCancel)).BeginInit();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.Location = new System.Drawing.Point(12, 15);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(100, 18);
            this.lblName.Text = "Station Name";
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(120, 12);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(200, 20);
            this.txtName.TabIndex = 0;
            // 
            // lblIp
            // 
            this.lblIp.Location = new System.Drawing.Point(12, 45);
            this.lblIp.Name = "lblIp";
            this.lblIp.Size = new System.Drawing.Size(100, 18);
            this.lblIp.Text = "IP Address";
            // 
            // txtIp
            // 
            this.txtIp.Location = new System.Drawing.Point(120, 42);
            this.txtIp.Name = "txtIp";
            this.txtIp.Size = new System.Drawing.Size(200, 20);
            this.txtIp.TabIndex = 1;
            // 
            // lblMetaPort
            // 
            this.lblMetaPort.Location = new System.Drawing.Point(12, 75);
            this.lblMetaPort.Name = "lblMetaPort";
            this.lblMetaPort.Size = new System.Drawing.Size(100, 18);
            this.lblMetaPort.Text = "Meta Port";
            // 
            // txtMetaPort
            // 
            this.txtMetaPort.Location = new System.Drawing.Point(120, 72);
            this.txtMetaPort.Name = "txtMetaPort";
            this.txtMetaPort.Size = new System.Drawing.Size(200, 20);
            this.txtMetaPort.TabIndex = 2;
            this.txtMetaPort.Text = "80";
            // 
            // lblChannels
            // 
            this.lblChannels.Location = new System.Drawing.Point(12, 105);
            this.lblChannels.Name = "lblChannels";
            this.lblChannels.Size = new System.Drawing.Size(100, 18);
            this.lblChannels.Text = "Channel Count";
            // 
            // numChannels
            // 
            this.numChannels.Location = new System.Drawing.Point(120, 102);
            this.numChannels.Maximum = new decimal(new int[] { 99, 0, 0, 0 });
            this.numChannels.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numChannels.Name = "numChannels";
            this.numChannels.Size = new System.Drawing.Size(80, 20);
            this.numChannels.TabIndex = 3;
            this.numChannels.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(94, 140);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(110, 24);
            this.btnOk.TabIndex = 4;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(210, 140);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(110, 24);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // FormAddStream
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(334, 176);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblIp);
            this.Controls.Add(this.txtIp);
            this.Controls.Add(this.lblMetaPort);
            this.Controls.Add(this.txtMetaPort);
            this.Controls.Add(this.lblChannels);
            this.Controls.Add(this.numChannels);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormAddStream";
            this.Text = "Add Stream";
            ((System.ComponentModel.ISupportInitialize)(this.txtName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtIp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtMetaPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numChannels)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnOk)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnCancel)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
