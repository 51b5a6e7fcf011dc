using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using StationStandIn;
using Telerik.WinControls;

namespace SeedLinkGUI.Tests
{
    /// <summary>
    /// Runs program code on an STA thread with a WinForms pump, builds Form1 the way Program.Main
    /// does (behind its licence check), answers modal dialogs and reaches private members.
    /// </summary>
    internal static class Gui
    {
        public static string NexusDir => dxHelper.Dir_NexusApp();

        private static readonly System.Collections.Concurrent.BlockingCollection<Action> Queue =
            new System.Collections.Concurrent.BlockingCollection<Action>();

        /// <summary>
        /// One STA thread runs every test body, as the program's one UI thread: Mono's WinForms
        /// synchronization context posts to the thread that first used it.
        /// </summary>
        private static readonly Thread UiThread = StartUiThread();

        private static Thread StartUiThread()
        {
            var t = new Thread(() =>
            {
                foreach (var action in Queue.GetConsumingEnumerable())
                    action();
            });
            t.IsBackground = true;
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            return t;
        }

        /// <summary>Runs the body on the UI thread and rethrows what it throws.</summary>
        public static void Run(Action body)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Queue.Add(() =>
                {
                    try { body(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                throw new Exception(error.Message, error);
        }

        /// <summary>Pumps messages until the condition holds or the time is up; returns the condition.</summary>
        public static bool Pump(Func<bool> until, double seconds)
        {
            var sw = Stopwatch.StartNew();
            while (!until())
            {
                if (sw.Elapsed.TotalSeconds > seconds)
                    return until();
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public static void Pump(double seconds) => Pump(() => false, seconds);

        /// <summary>Writes the two settings files and reloads them into the static settings.</summary>
        public static void Settings(string streamsJson, string backupJson)
        {
            File.WriteAllText(Path.Combine(NexusDir, "streams.json"), streamsJson);
            File.WriteAllText(Path.Combine(NexusDir, "backup.json"), backupJson);
            File.Delete(Path.Combine(NexusDir, "dock-layout.xml"));
            StreamManager.Load();
            BackupSettings.Load();
        }

        /// <summary>Two stations on this machine: ST01 with 3 channels and ST02 with 2.</summary>
        public static void TwoStations(int metaPort, bool recording = false, string path = "", bool combined = true)
        {
            Settings(
                "[{\"StationName\":\"ST01\",\"IpAddress\":\"127.0.0.1\",\"MetaPort\":\"" + metaPort + "\",\"ChannelCount\":3}," +
                " {\"StationName\":\"ST02\",\"IpAddress\":\"127.0.0.1\",\"MetaPort\":\"" + metaPort + "\",\"ChannelCount\":2}]",
                "{\"Enabled\":" + (recording ? "true" : "false") + ",\"BackupPath\":\"" + path + "\",\"SplitIntervalSeconds\":10," +
                "\"WindowTimeSize\":20,\"ChannelsInView\":4,\"EnableLogging\":true,\"AppScheme\":\"Light_Dorberen2024\",\"Stations\":[" +
                "{\"StationName\":\"ST01\",\"Combined\":" + (combined ? "true" : "false") + ",\"Channels\":[{\"ChannelName\":\"C01\",\"Record\":true}," +
                "{\"ChannelName\":\"C02\",\"Record\":false},{\"ChannelName\":\"C03\",\"Record\":true}]}," +
                "{\"StationName\":\"ST02\",\"Combined\":false,\"Channels\":[{\"ChannelName\":\"C01\",\"Record\":true},{\"ChannelName\":\"C02\",\"Record\":true}]}]}");
        }

        /// <summary>The device stand-in on 127.0.0.1:18000 (the program's SeedLink port) with ST01:3 and ST02:2.</summary>
        public static SeedLinkDevice Device()
        {
            var device = new SeedLinkDevice { MetaPort = 0 };
            device.Stations["ST01"] = 3;
            device.Stations["ST02"] = 2;
            device.Start();
            return device;
        }

        /// <summary>
        /// Form1 built as Program.Main builds it, with its Form1_Shown handler (the licence check)
        /// detached, then shown and loaded.
        /// </summary>
        public static Form1 StartForm()
        {
            var form = new Form1();
            ThemeResolutionService.ApplicationThemeName = form.appSchemeName();
            form.Shown -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form, Method(form, "Form1_Shown"));
            _ = form.Handle;
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Answers the next modal dialog that opens over the given forms by clicking the button with
        /// the given text (or closing it), and keeps the dialog's texts in Seen.
        /// </summary>
        public static DialogAnswer Answer(string button, params Form[] known)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            var answer = new DialogAnswer { Timer = timer };
            var sw = Stopwatch.StartNew();
            timer.Tick += (s, e) =>
            {
                // A dialog that never opens must not leave the timer to close a later test's form.
                if (sw.Elapsed.TotalSeconds > 5)
                    timer.Stop();
                var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !known.Contains(f));
                if (dialog == null)
                    return;
                timer.Stop();
                // Mono's message box draws its text instead of holding it in a control.
                var text = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(dialog);
                answer.Seen = dialog.Text + "|" + text + "|" + string.Join("|", All(dialog).Select(c => c.Text));
                var b = All(dialog).OfType<Button>().FirstOrDefault(c => c.Text.Replace("&", "") == button);
                if (b != null)
                    b.PerformClick();
                else
                    dialog.Close();
            };
            timer.Start();
            return answer;
        }

        /// <summary>
        /// Calls open, which shows a modal T (any form not open before), and runs the body once inside
        /// that dialog's modal loop. A failing body closes the dialog (answering its prompt Yes) and
        /// is rethrown after open returns.
        /// </summary>
        public static void Within<T>(Action open, Action<T> body) where T : Form
        {
            Exception error = null;
            var known = Application.OpenForms.Cast<Form>().ToList();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && !known.Contains(f));
                if (dialog == null)
                    return;
                timer.Stop();
                try { body(dialog); }
                catch (Exception ex)
                {
                    error = ex;
                    Answer("Yes", Application.OpenForms.Cast<Form>().ToArray());
                    dialog.Close();
                }
            };
            timer.Start();
            open();
            timer.Stop();
            if (error != null)
                throw new Exception(error.Message, error);
        }

        /// <summary>
        /// Runs the action and answers the dialog it opens (over every form open now) with the
        /// button; returns what the dialog showed, or null when none opened.
        /// </summary>
        public static string Answered(string button, Action act)
        {
            var answer = Answer(button, Application.OpenForms.Cast<Form>().ToArray());
            act();
            Pump(() => answer.Seen != null, 0.5);
            answer.Timer.Stop();
            return answer.Seen;
        }

        public sealed class DialogAnswer
        {
            public string Seen;
            public System.Windows.Forms.Timer Timer;
        }

        public static System.Collections.Generic.IEnumerable<Control> All(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (var d in All(child))
                    yield return d;
            }
        }

        private static MethodInfo Method(object o, string name)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (m != null)
                    return m;
            }
            throw new MissingMethodException(o.GetType().Name, name);
        }

        public static object Call(object o, string name, params object[] args)
        {
            try { return Method(o, name).Invoke(o, args); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        public static T Get<T>(object o, string name)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null)
                    return (T)f.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }
    }
}
