/*
 * Supplies the English wording for the licensing library's registration form and holds the single
 * shared interface object that this text is loaded into. The static field tlli is built during
 * type initialization from the dorberen byte array, a password string and a false flag, so it
 * exists before LoadCustomTranslation first touches it. LoadCustomTranslation empties the
 * interface's RegistrationFormTranslations list and refills it, one Add per string, in a fixed
 * sequence.
 */
using TreeksLicensingLibrary2.EasyIntegration;

namespace SeedLinkGUI
{
    /// <summary>
    /// Static holder only; nothing here keeps per-instance state.
    /// </summary>
    internal class TLLIntegration
    {
        /// <summary>
        /// Has no parameters or return value; its only effect is the new content of
        /// tlli.RegistrationFormTranslations.
        /// </summary>
        internal static void LoadCustomTranslation()
        {
            // Clearing first makes repeated calls idempotent: a second call leaves one copy of
            // each string rather than two.
            tlli.RegistrationFormTranslations.Clear();

            // Entries carry no key, only their position, so inserting, removing or reordering a
            // line shifts every later entry.
            tlli.RegistrationFormTranslations.Add("License is activated. You can enter new license below.");
            tlli.RegistrationFormTranslations.Add("Your hardware ID: ");
            tlli.RegistrationFormTranslations.Add(" (double-click to copy)");
            tlli.RegistrationFormTranslations.Add("We're now searching valid license online. Please allow few seconds...");
            tlli.RegistrationFormTranslations.Add("Your license was automatically activated.");
            tlli.RegistrationFormTranslations.Add("Close");
            tlli.RegistrationFormTranslations.Add("Please enter your serial number.");
            tlli.RegistrationFormTranslations.Add("We're now verifying your serial number, please wait...");
            tlli.RegistrationFormTranslations.Add("Your license was successfully activated.");
            tlli.RegistrationFormTranslations.Add("It seems we're having issues with connection to activation server. Would you like to try offline activation?");
            tlli.RegistrationFormTranslations.Add("You must enter valid e-mail to activate your license.");
            tlli.RegistrationFormTranslations.Add("All files (*.*)");
            tlli.RegistrationFormTranslations.Add("We're now verifying entered license, please wait...");

            // Short captions follow the longer status messages; keep this block in place relative
            // to the one above.
            tlli.RegistrationFormTranslations.Add("E-mail");
            tlli.RegistrationFormTranslations.Add("Serial number");
            tlli.RegistrationFormTranslations.Add("Cancel");
            tlli.RegistrationFormTranslations.Add("Register");
            tlli.RegistrationFormTranslations.Add("Buy license");
            tlli.RegistrationFormTranslations.Add("Load license from file");
            tlli.RegistrationFormTranslations.Add("License data");
            tlli.RegistrationFormTranslations.Add("Show more licensing options");
            tlli.RegistrationFormTranslations.Add("Migrate to new PC");

            // Four option captions come first, then three confirmation sentences and one more
            // caption.
            tlli.RegistrationFormTranslations.Add("Offline activation");
            tlli.RegistrationFormTranslations.Add("Auto activation");
            tlli.RegistrationFormTranslations.Add("Delete local license");
            tlli.RegistrationFormTranslations.Add("Copy hardware ID");
            tlli.RegistrationFormTranslations.Add("We have deactivated license on this computer.");
            tlli.RegistrationFormTranslations.Add("Actual license was cleared from registry.");
            tlli.RegistrationFormTranslations.Add("HardwareID was copied to clipboard.");
            tlli.RegistrationFormTranslations.Add("Get offline license");

            tlli.RegistrationFormTranslations.Add("License is activated. License owner:");
            tlli.RegistrationFormTranslations.Add("How to activate license on offline computer");
            // The step numbers are part of the text itself, so reordering these four lines would
            // not renumber them.
            tlli.RegistrationFormTranslations.Add("1. Note your hardware ID:");
            tlli.RegistrationFormTranslations.Add("2. Note offline activation form URL");
            tlli.RegistrationFormTranslations.Add("3. Visit offline activation form on any other online computer, use hardware ID above and get license file for this PC.");
            tlli.RegistrationFormTranslations.Add("4. Copy the activation file (using USB drive, etc) to offline computer and use it.");
        }


        /// <summary>
        /// One-byte array handed to the TLLInterface constructor as its first argument.
        /// </summary>
        static byte[] dorberen = new byte[] { 0x00 };

        /// <summary>
        /// Static initializers run in declaration order, so dorberen must stay above this line;
        /// moved below, it would still be null when passed here.
        /// </summary>
        internal static TLLInterface tlli = new TLLInterface(
            dorberen, // when you are done assigning your own keys, paste them here
            "YOUR_SECRET_PASSWORD", // your secret password
            false);
    }
}
