using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;
using Xunit;

namespace SeedLinkGUI.Tests
{
    /// <summary>Start, licence, View menu, dock layout and About (jobs 1, 2, 14, 15).</summary>
    public class StartTests
    {
        /// <summary>
        /// NoStations and Defaults are the JSON handed to Gui.Settings before each start: no
        /// stations, recording disabled and an empty backup path.
        /// </summary>
        private const string NoStations = "[]";
        private const string Defaults = "{\"Enabled\":false,\"BackupPath\":\"\",\"Stations\":[]}";

        [Fact]
        public void StartShowsDockedWindowsMenusAndStatusStrip()
        {
            Gui.Run(() =>
            {
                Gui.Settings(NoStations, Defaults);
                using (var form = Gui.StartForm())
                {
                    Gui.Pump(1);
                    var dock = Gui.Get<RadDock>(form, "_radDock");
                    Assert.Same(form, dock.Parent);
                    Assert.Equal(DockStyle.Fill, dock.Dock);
                    foreach (var name in new[] { "_seedlinkLogWindow", "_recordingLogWindow", "_statsWindow" })
                        Assert.Equal(DockState.Docked, Gui.Get<DockWindow>(form, name).DockState);
                    Assert.IsType<SignalStatsDataForm>(Gui.Get<DockWindow>(form, "_statsWindow"));
                    Assert.False(Gui.Get<RadPropertyGrid>(form, "signalStats").Visible);

                    var menu = Gui.Get<RadMenu>(form, "menuStrip1");
                    // Assert.Equal compares the sequence in order, so the top menu order is
                    // checked as well as the names.
                    Assert.Equal(new[] { "Settings", "Action", "View", "Help" }, menu.Items.Select(i => i.Text));
                    Assert.True(Gui.Get<RadMenuItem>(form, "mnuStatistics").IsChecked);

                    Assert.Equal("Stopped", Gui.Get<RadLabelElement>(form, "_lblStreaming").Text);
                    // With no stations configured the count is 0 of 0.
                    Assert.Equal("Connected: 0/0", Gui.Get<RadLabelElement>(form, "_lblConn").Text);
                    Assert.Equal("Recording: OFF", Gui.Get<RadLabelElement>(form, "_lblRec").Text);
                    Assert.Contains("Nexus started.", Gui.Get<RadTextBox>(form, "textBoxConsole").Text);
                    // The log file name carries today's local date as yyyyMMdd after nexus_app_.
                    Assert.True(File.Exists(Path.Combine(Gui.NexusDir, "Logs", "nexus_app_" + DateTime.Now.ToString("yyyyMMdd") + ".log")));
                }
            });
        }

        [Fact]
        public void LicenceIsRefusedAtStartAndOnUnregister()
        {
            Gui.Run(() =>
            {
                Gui.Settings(NoStations, Defaults);
                var form = Gui.StartForm();
                var unregister = Gui.Get<RadMenuItem>(form, "mnuUnregister");
                // Answered No, Help > Unregister leaves the program running.
                Assert.Contains("unregister this copy", Gui.Answered("No", unregister.PerformClick));
                Assert.True(form.Visible);
                // Answered Yes, it shows the registration, which refuses, and the program exits.
                var yes = Gui.Answer("Yes", form);
                Gui.DialogAnswer close = null;
                // The Close answer is armed only once the Yes prompt has been seen, and only once,
                // so it is meant for the registration dialog that follows the confirmation.
                yes.Timer.Tick += (s, e) => { if (yes.Seen != null && close == null) close = Gui.Answer("Close", form); };
                unregister.PerformClick();
                Gui.Pump(() => !form.Visible, 5);
                Assert.Contains("Registration refused", close.Seen);
                Assert.False(form.Visible);
                form.Dispose();

                // The check Program's start runs when the window is shown refuses the same way.
                form = Gui.StartForm();
                var answer = Gui.Answer("Close", form);
                // The Shown handler is called directly on the form returned by StartForm.
                Gui.Call(form, "Form1_Shown", form, EventArgs.Empty);
                Gui.Pump(() => !form.Visible, 5);
                Assert.Contains("Registration refused", answer.Seen);
                // A refused check leaves no licence in the shared TLLIntegration.tlli.
                Assert.Null(TLLIntegration.tlli.MyLicense);
                Assert.False(form.Visible);
                form.Dispose();
            });
        }

        [Fact]
        public void ViewMenuTogglesWindowsAndLayoutIsRestored()
        {
            Gui.Run(() =>
            {
                Gui.Settings(NoStations, Defaults);
                using (var form = Gui.StartForm())
                {
                    var stats = Gui.Get<DockWindow>(form, "_statsWindow");
                    var appLog = Gui.Get<DockWindow>(form, "_seedlinkLogWindow");
                    var mnuStatistics = Gui.Get<RadMenuItem>(form, "mnuStatistics");
                    var mnuAppLog = Gui.Get<RadMenuItem>(form, "mnuSeedLinkLog");

                    mnuStatistics.PerformClick();
                    Assert.Equal(DockState.Hidden, stats.DockState);
                    mnuStatistics.PerformClick();
                    Assert.Equal(DockState.Docked, stats.DockState);

                    // Hiding the window outside the menu unchecks its menu item too.
                    appLog.Hide();
                    Assert.False(mnuAppLog.IsChecked);

                    // A log window closed with its caption X comes back from the View menu.
                    var commLog = Gui.Get<DockWindow>(form, "_recordingLogWindow");
                    var mnuCommLog = Gui.Get<RadMenuItem>(form, "mnuRecordingLog");
                    // A left press on the caption's close box, as the X is clicked.
                    void CloseWithX() => Gui.Call(commLog, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, commLog.Width - 10, 10, 0));
                    // The press is at Width - 10 and 10 from the top, so the caption's close box
                    // has to lie in that corner for this to count as the X.
                    CloseWithX();
                    Assert.Equal(DockState.Hidden, commLog.DockState);
                    Assert.False(mnuCommLog.IsChecked);
                    mnuCommLog.PerformClick();
                    Assert.Equal(DockState.Docked, commLog.DockState);
                    Assert.True(commLog.Visible && commLog.FindForm() == form);
                    // Closed again, it is saved as hidden and stays hidden after a restart.
                    CloseWithX();
                    // Closing the form writes dock-layout.xml, which the second start below reads
                    // back.
                    form.Close();
                }
                Assert.True(File.Exists(Path.Combine(Gui.NexusDir, "dock-layout.xml")));

                // A second start from the same NexusDir has to restore both hidden log windows
                // while Statistics stays checked.
                using (var form = Gui.StartForm())
                {
                    Assert.Equal(DockState.Hidden, Gui.Get<DockWindow>(form, "_seedlinkLogWindow").DockState);
                    Assert.False(Gui.Get<RadMenuItem>(form, "mnuSeedLinkLog").IsChecked);
                    Assert.True(Gui.Get<RadMenuItem>(form, "mnuStatistics").IsChecked);
                    var commLog = Gui.Get<DockWindow>(form, "_recordingLogWindow");
                    var mnuCommLog = Gui.Get<RadMenuItem>(form, "mnuRecordingLog");
                    Assert.Equal(DockState.Hidden, commLog.DockState);
                    Assert.False(mnuCommLog.IsChecked);
                    mnuCommLog.PerformClick();
                    Assert.Equal(DockState.Docked, commLog.DockState);
                    form.Close();
                }
            });
        }

        [Fact]
        public void AboutShowsSplashClosedByClick()
        {
            Gui.Run(() =>
            {
                Gui.Settings(NoStations, Defaults);
                using (var form = Gui.StartForm())
                {
                    Gui.Get<RadMenuItem>(form, "mnuAbout").PerformClick();
                    // Single() fails if About opened no splash or more than one.
                    var about = Application.OpenForms.OfType<SplashForm>().Single();
                    Assert.Equal("About", about.Text);
                    // Opened as About, the splash hides its loading label.
                    Assert.False(about.lblLoading.Visible);
                    // Controls[0] is passed as the sender of the click.
                    Gui.Call(about, "SplashPictureBox_Click", about.Controls[0], EventArgs.Empty);
                    // Pump has to report that every splash form closed before its limit of 2.
                    Assert.True(Gui.Pump(() => !Application.OpenForms.OfType<SplashForm>().Any(), 2));
                }
            });
        }

        /// <summary>
        /// A minimal ITypeDescriptorContext in which only PropertyDescriptor carries anything,
        /// since the converter takes the attribute from that descriptor.
        /// </summary>
        private sealed class Context : ITypeDescriptorContext
        {
            public PropertyDescriptor PropertyDescriptor { get; set; }
            public IContainer Container => null;
            public object Instance => null;
            public void OnComponentChanged() { }
            public bool OnComponentChanging() => true;
            public object GetService(Type serviceType) => null;
        }

        /// <summary>
        /// One string property marked with the enum whose names the converter should list.
        /// </summary>
        private sealed class Scheme
        {
            [StringEnumValues(typeof(AppSchemeEnum))]
            [TypeConverter(typeof(EnumStringConverter))]
            public string AppScheme { get; set; }
        }

        [Fact]
        public void EnumStringConverterListsTheNamedEnum()
        {
            var pd = TypeDescriptor.GetProperties(typeof(Scheme))["AppScheme"];
            var converter = new EnumStringConverter();
            // Exclusive means a grid offers only the listed values, and it holds even with a null
            // context.
            Assert.True(converter.GetStandardValuesExclusive(null));
            Assert.Equal(Enum.GetNames(typeof(AppSchemeEnum)), converter.GetStandardValues(new Context { PropertyDescriptor = pd }).Cast<string>());
            // A property without the attribute has nothing to list.
            var plain = TypeDescriptor.GetProperties(typeof(Context))["Instance"];
            Assert.Empty(converter.GetStandardValues(new Context { PropertyDescriptor = plain }));
        }
    }
}
