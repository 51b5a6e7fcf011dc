/*
 * Starts the desktop application as a single instance. A named mutex refuses a second launch, then
 * charting and WinForms rendering are set up and crash handlers are hooked. A splash is shown for
 * a fixed three seconds before the main form runs the message loop. The mutex stays owned until
 * Application.Run returns, because the whole startup sits inside its using block.
 */
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.Themes;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace SeedLinkGUI
{
    internal static class Program
    {
        private const string MutexName = "Global\\DorberenNexus_Mutex";

        [STAThread]
        static void Main()
        {

            bool createdNew;

            // The "Global\" prefix makes the mutex visible across all sessions on the machine, so
            // a copy started from another logon is refused too.
            using (var mutex = new Mutex(true, MutexName, out createdNew))
            {
                if (!createdNew)
                {
                    MessageBox.Show("An instance of Dorberen Device Simulator is already running.", "Already Running", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                LiveCharts.Configure(config =>
                {
                    config
                    .AddSkiaSharp()
                    .AddDarkTheme()
                    .AddDefaultMappers();
                });


               

                Application.EnableVisualStyles();
                // This must be called before any window is created, which is why it comes before
                // the splash form is built.
                Application.SetCompatibleTextRenderingDefault(false);


                // UI-thread exceptions
                Application.ThreadException += (s, e) =>
                {
                    // The logging call is wrapped so that a failure inside the logger cannot throw
                    // out of the handler.
                    try { AppLog.Error("UI ThreadException: {0}", e.Exception); } catch { }
                    MessageBox.Show("A fatal UI error occurred:\r\n" + e.Exception.Message,
                        "Nexus", MessageBoxButtons.OK, MessageBoxIcon.Error);
                };

                // Non-UI exceptions
                AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                {
                    try { AppLog.Error("Non-UI UnhandledException: {0}", e.ExceptionObject); } catch { }
                };


                using (var splash = new SplashForm())
                {
                    splash.FormBorderStyle = FormBorderStyle.None;
                    splash.StartPosition = FormStartPosition.CenterScreen;
                    splash.Show();

                    var sw = Stopwatch.StartNew();
                    // DoEvents keeps the splash painting during the wait, and the 10 ms sleep
                    // stops the loop from spinning a core.
                    while (sw.Elapsed < TimeSpan.FromSeconds(3))
                    {
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }

                    splash.Close();
                }

                Form1 mainForm = new Form1();
                Telerik.WinControls.ThemeResolutionService.ApplicationThemeName = mainForm.appSchemeName();
                // Reading Handle forces the window handle to be created before the message loop
                // starts.
                _ = mainForm.Handle;
                Application.Run(mainForm);


            }
        }
    }
}
