/*
 * Builds a splash window from a stretched image, with a version label and a "Loading" label laid
 * over it. A click closes it only after EnableClosing has been called, and the shared Active
 * reference is cleared as it closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace SeedLinkGUI
{
    internal class SplashForm : ShapedForm
    {
        internal static SplashForm Active;
        private bool canClose = false;
        public Label lblLoading { get; private set; }
        public SplashForm()
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            this.ShowIcon = false;
            PictureBox pic = new PictureBox();
            pic.Image = global::SeedLinkGUI.Properties.Resources.Nexus_ss;
            pic.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            pic.Dock = DockStyle.Fill;
            this.Controls.Add(pic);
            this.StartPosition = FormStartPosition.CenterScreen;

            Label versionLabel = new Label();
            versionLabel.Text = "v " + Application.ProductVersion;
            versionLabel.AutoSize = true;
            versionLabel.TextAlign = ContentAlignment.MiddleCenter;
            versionLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

            versionLabel.BackColor = Color.Transparent;
            versionLabel.ForeColor = Color.White;
            versionLabel.Font = new Font("Arial", 12);

            // The label is a child of the picture box rather than the form, so its transparent
            // background shows the image behind it.
            pic.Controls.Add(versionLabel);

            // Centres the label on the picture's width and puts its top 7.25 label heights above
            // the form's bottom edge. For a 20 px label that is 145 px up.
            versionLabel.Location = new Point(pic.Width / 2 - versionLabel.Width / 2, this.Height - (int)(versionLabel.Height * 7.25));


            lblLoading = new Label();
            lblLoading.Text = "Loading";
            lblLoading.AutoSize = true;
            lblLoading.TextAlign = ContentAlignment.MiddleCenter;
            lblLoading.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

            lblLoading.BackColor = Color.Transparent;
            lblLoading.ForeColor = Color.White;
            lblLoading.Font = new Font("Arial", 10);

            pic.Controls.Add(lblLoading);

            // Sits 4 px below the version label and is centred the same way.
            lblLoading.Location = new Point(pic.Width / 2 - lblLoading.Width / 2, versionLabel.Location.Y + versionLabel.Height + 4);


            pic.Click += SplashPictureBox_Click;
        }

        private void SplashPictureBox_Click(object sender, EventArgs e)
        {
            // Clicks made before EnableClosing are ignored, so the image cannot be dismissed
            // early.
            if (canClose)
            {
                // Cleared before closing so that no caller reaches a closed splash through Active.
                Active = null;
                base.Close();
            }

        }

        public void EnableClosing()
        {
            canClose = true;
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
            this.SuspendLayout();
            // 
            // SplashForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Name = "SplashForm";
            this.Text = "SplashForm";
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components;

        #endregion

    }
}
