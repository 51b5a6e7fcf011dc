// Stand-in for Telerik UI for WinForms (Telerik.WinControls): the theme service and RadMessageBox.
// Themes are not rebuilt here: the service keeps the theme name and checks that the package exists.
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    /// <summary>Keeps the application theme name and finds theme packages among embedded resources.</summary>
    public static class ThemeResolutionService
    {
        public static string ApplicationThemeName { get; set; }

        /// <summary>True when an assembly (the entry assembly first) embeds the named resource.</summary>
        public static bool LoadPackageResource(string resourceName)
        {
            var assemblies = new[] { Assembly.GetEntryAssembly() }.Concat(AppDomain.CurrentDomain.GetAssemblies());
            foreach (var a in assemblies)
            {
                if (a == null || a.IsDynamic) continue;
                try
                {
                    if (a.GetManifestResourceNames().Contains(resourceName)) return true;
                }
                catch (NotSupportedException) { }
            }
            return false;
        }
    }

    public enum RadMessageIcon
    {
        None,
        Info,
        Question,
        Exclamation,
        Error
    }

    /// <summary>Message boxes over the WinForms MessageBox.</summary>
    public static class RadMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, RadMessageIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, ToIcon(icon));
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, RadMessageIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, ToIcon(icon));
        }

        private static MessageBoxIcon ToIcon(RadMessageIcon icon)
        {
            switch (icon)
            {
                case RadMessageIcon.Info: return MessageBoxIcon.Information;
                case RadMessageIcon.Question: return MessageBoxIcon.Question;
                case RadMessageIcon.Exclamation: return MessageBoxIcon.Exclamation;
                case RadMessageIcon.Error: return MessageBoxIcon.Error;
                default: return MessageBoxIcon.None;
            }
        }
    }
}
