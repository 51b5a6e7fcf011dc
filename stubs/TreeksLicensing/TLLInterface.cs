// Stand-in for the licence library TreeksLicensingLibrary2 (EasyIntegration.TLLInterface). There is
// no licence server here, so this stand-in always refuses: no licence is ever loaded, the licence is
// never valid and the registration dialog never answers OK.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TreeksLicensingLibrary2.EasyIntegration
{
    public class TLLInterface
    {
        public TLLInterface(byte[] keys, string password, bool option)
        {
        }

        /// <summary>Texts of the registration dialog, matched by position.</summary>
        public List<string> RegistrationFormTranslations { get; } = new List<string>();

        /// <summary>The loaded licence; always null, since nothing can be registered.</summary>
        public object MyLicense => null;

        public bool IsLicenseValid() => false;

        /// <summary>
        /// Shows the registration dialog, which can only report that registration is refused, and
        /// returns Cancel.
        /// </summary>
        public DialogResult ShowRegistrationForm(IWin32Window owner, string caption, string message, object image, bool option)
        {
            using (var form = new Form())
            {
                form.Text = caption;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.ClientSize = new Size(420, 110);
                var label = new Label
                {
                    Text = Translation(6, "Please enter your serial number.") + "\n\nRegistration refused: no licence server can be reached.",
                    Location = new Point(12, 12),
                    Size = new Size(396, 56)
                };
                var close = new Button
                {
                    Text = Translation(5, "Close"),
                    DialogResult = DialogResult.Cancel,
                    Location = new Point(320, 76)
                };
                form.Controls.Add(label);
                form.Controls.Add(close);
                form.CancelButton = close;
                form.ShowDialog(owner);
                return DialogResult.Cancel;
            }
        }

        private string Translation(int index, string fallback)
        {
            return index < RegistrationFormTranslations.Count ? RegistrationFormTranslations[index] : fallback;
        }
    }
}
