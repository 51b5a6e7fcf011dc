/*
 * Streams live waveforms from a set of configured stations, draws them, and records them to disk.
 * On load it probes each station for its channel count, builds one chart per channel, and opens
 * one session per station. Each session calibrates its parsed records on its own thread and then
 * posts them to HandleIncomingRecord on the UI thread. That method updates the liveness trackers,
 * rolls a per-channel sample buffer, redraws with min/max decimation, pushes statistics and
 * appends raw record bytes to per-channel or combined files. A 5-second timer rebuilds everything
 * when the number of recently heard channels differs from the configured count, and a 1-second
 * timer refreshes the status strip from the same last-seen timestamps. The dock hosts the charts,
 * two logs and the statistics window, and the View menu checks follow the tool-window visibility.
 */
using SeedLinkClient;
using SeedLinkClient.MiniSEED;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;
using Action = System.Action;
using Application = System.Windows.Forms.Application;
using Control = System.Windows.Forms.Control;
using Padding = System.Windows.Forms.Padding;
using Timer = System.Windows.Forms.Timer;
using TrackBar = System.Windows.Forms.TrackBar;
using View = System.Windows.Forms.View;

namespace SeedLinkGUI
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// A higher observed channel count is applied on the first reconciler tick that sees it,
        /// because the count is restarted at 1 hit whenever it changes and 1 already meets this
        /// value.
        /// </summary>
        private const int IncreaseStableTicksRequired = 1;
        /// <summary>
        /// A lower count must repeat on three consecutive ticks; with the 5-second interval that is
        /// about 10 seconds of the same smaller count, on top of DecreaseHold.
        /// </summary>
        private const int DecreaseStableTicksRequired = 3;
        /// <summary>
        /// A Windows Forms timer, so ChannelReconciler_Tick runs on the UI thread, the same thread
        /// that fills _lastSeen and the other plain dictionaries through HandleIncomingRecord.
        /// </summary>
        private Timer _channelReconciler;
        private RadDock _radDock;
        private DocumentWindow _chartsDocument;
        private DocumentTabStrip _docStrip;
        /// <summary>
        /// The three tool windows stay null until InitializeDockLayout runs, which is why the Show*
        /// helpers and UpdateViewMenuChecks check for null first.
        /// </summary>
        private ToolWindow _seedlinkLogWindow, _recordingLogWindow, _statsWindow;
        /// <summary>
        /// True while UpdateViewMenuChecks writes IsChecked, so the ToggleStateChanged handlers
        /// ignore those writes instead of turning them back into Show or Hide calls.
        /// </summary>
        private bool _updatingViewMenu;
        /// <summary>
        /// The dock's main document container; HardenChartsDocument adds the tab-less strip that
        /// holds the charts document into it.
        /// </summary>
        public DocumentContainer mainContainer { get; private set; }
        /// <summary>
        /// Round status indicator: UpdateStatusStrip paints it green when at least one station is
        /// alive and light coral otherwise.
        /// </summary>
        LightVisualElement _ledStreaming;
        private RadLabelElement _lblStreaming;
        private RadLabelElement _lblConn;
        private RadLabelElement _lblChannels;
        private RadLabelElement _lblRec;
        private RadLabelElement _lblDrop;
        private RadLabelElement _lblDisk;
        private RadLabelElement _lblClock;
        /// <summary>
        /// Empty label given spring in the strip, so it takes all spare width and keeps the clock
        /// at the right end.
        /// </summary>
        private RadLabelElement _springRight;

        /// <summary>
        /// Created once in InitStatusStripIndicator with a 1000 ms interval; each tick calls
        /// UpdateStatusStrip.
        /// </summary>
        private Timer _statusTimer;

        private long _rxPacketsTotal;
        /// <summary>
        /// While this has no value the Drop label shows a dash; a value is shown with one decimal,
        /// e.g. 2.36 becomes "Drop: 2.4%".
        /// </summary>
        private double? _dropPercent;

        /// <summary>
        /// saveSettings clears this before showing its dialog and rebuilds every stream when it is
        /// true afterwards; CheckOneStationWithTimeoutAsync also sets it when a probe changes a
        /// channel count.
        /// </summary>
        public bool StreamsChanged { get; set; }
        /// <summary>
        /// Keeps the exact delegate subscribed to each session, because a lambda can only be
        /// unsubscribed with the same instance; RefreshStreamsUI, StopClient and Form1_FormClosing
        /// look it up here.
        /// </summary>
        private readonly Dictionary<StreamInfo, Action<SeedLinkClient.MiniSEED.SeedRecord>> _recordHandlers = new();
        /// <summary>
        /// Keyed "STATION_Cnn", e.g. "STA_C03", the same key used by buffers, _lastSps, _lastSeen,
        /// _scaleFactors and _offsets.
        /// </summary>
        private readonly Dictionary<string, Chart> charts = new();
        /// <summary>
        /// One session per StreamInfo; ConnectAllStreams skips streams already present, so a stream
        /// only gets a new session after this dictionary is cleared.
        /// </summary>
        private readonly Dictionary<StreamInfo, SeedLinkSession> sessions = new();
        /// <summary>
        /// Rolling per-channel samples with strictly increasing timestamps, trimmed to
        /// WindowTimeSize × SPS entries in HandleIncomingRecord.
        /// </summary>
        private readonly Dictionary<string, Queue<(DateTime Time, double Value)>> buffers = new();
        /// <summary>
        /// A record whose SPS differs from the stored value, or the first record of a key, clears
        /// that channel's buffer and plot.
        /// </summary>
        private readonly Dictionary<string, int> _lastSps = new(); // per station_chan, to detect SPS change and reset

        /// <summary>
        /// Liveness window for IsStationAlive: a channel heard at most 4 seconds ago makes its
        /// station alive.
        /// </summary>
        private readonly TimeSpan _recentThreshold = TimeSpan.FromSeconds(4);
        /// <summary>
        /// Written for every incoming record, including channels without a chart, and read by
        /// liveness, the channel-count reconciler and the stale check of combined recording.
        /// </summary>
        private readonly Dictionary<string, DateTime> _lastSeen = new(); // last time we received any packet per "STATION_Cxx"
        /// <summary>
        /// Distinct channel names heard per station, compared case-insensitively;
        /// ApplyChannelCountChangeAsync empties the set after a count change.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _observedChannels = new();

        private readonly Dictionary<string, bool> _stationHadAnyData = new();
        private readonly Dictionary<string, bool> _reconcileBusy = new();
        private readonly Dictionary<string, DateTime> _lastProbeAt = new();
        /// <summary>
        /// UTC time of the first record from a station since the last count change; the reconciler
        /// ignores stations missing here and measures DecreaseHold from this time.
        /// </summary>
        private readonly Dictionary<string, DateTime> _firstDataAt = new();

        /// <summary>
        /// Count seen on the previous reconciler tick, compared with the new one to decide whether
        /// the count is stable.
        /// </summary>
        private readonly Dictionary<string, int> _lastObservedRecentCount = new();
        /// <summary>
        /// Number of consecutive ticks the count in _lastObservedRecentCount has repeated; 1 means
        /// it was just seen for the first time.
        /// </summary>
        private readonly Dictionary<string, int> _stableCountTicks = new();

        /// <summary>
        /// Combined-recording buckets keyed by station and bucket start; static, so one dictionary
        /// serves every Form1 instance, and an entry leaves only when its file is written.
        /// </summary>
        private static readonly Dictionary<BucketKey, BucketBuffer> _buffers = new();

        /// <summary>
        /// In combined mode a recordable channel silent for more than 12 seconds is not waited for,
        /// so the other channels' bucket can still be written.
        /// </summary>
        private readonly TimeSpan StaleThreshold = TimeSpan.FromSeconds(12);
        /// <summary>
        /// Same 4-second value as _recentThreshold; this one is used by GetObservedRecentCount.
        /// </summary>
        private readonly TimeSpan RecentThreshold = TimeSpan.FromSeconds(4);
        private readonly TimeSpan ProbeMinInterval = TimeSpan.FromSeconds(15);
        private readonly TimeSpan StartupGrace = TimeSpan.FromSeconds(20);
        /// <summary>
        /// No decrease is applied within 12 seconds of a station's first data, so channels that
        /// start delivering a moment later do not shrink the configured count.
        /// </summary>
        private readonly TimeSpan DecreaseHold = TimeSpan.FromSeconds(12);
        /// <summary>
        /// Each station's pre-connect probe gets 3 seconds; the probes run in parallel, so the
        /// whole startup check waits roughly that long, not 3 seconds per station.
        /// </summary>
        private static readonly TimeSpan PreConnectProbeTimeout = TimeSpan.FromSeconds(3);

        /// <summary>
        /// True once a record of the station has been written in the current recording run; false
        /// makes the next write log "Writing to file" and check the sidecar again. Station names
        /// compare case-insensitively.
        /// </summary>
        readonly ConcurrentDictionary<string, bool> _recStateByStation =
            new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Written by every session's thread and read on the UI thread.
        /// </summary>
        readonly ConcurrentDictionary<string, double> _scaleFactors = new();
        /// <summary>
        /// Paired with _scaleFactors, same "STATION_Cnn" keys; HandleIncomingRecord falls back to 0
        /// when a key is missing.
        /// </summary>
        readonly ConcurrentDictionary<string, double> _offsets = new();

        /// <summary>
        /// Starts true; StartClient sets it and StopClient clears it.
        /// </summary>
        private volatile bool _clientDesired = true;

        /// <summary>
        /// Last logged liveness per station, so UpdateStationStates writes a log line only when a
        /// station switches between connected and disconnected.
        /// </summary>
        private readonly  Dictionary<string, bool> _stationAliveState = new Dictionary<string, bool>();
        private LiveStatsBinder _liveBinder;

        /// <summary>
        /// Builds the controls, hooks Shown and Resize, starts logging, loads both configuration
        /// sets, then sets up chart panel behaviour and the status strip; sessions are not opened
        /// until Form1_Load.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            // Licensing runs from Shown, after the window is on screen, so the registration dialog
            // has a visible owner.
            Shown += Form1_Shown;
            this.Resize += Form1_Resize;
            InitializeLog();

            StreamManager.Load(); // load settings from the INI file
            BackupSettings.Load();  // load the saving (csv/mseed/dxm...) configuration
            // Log that loading succeeded and show the station count
            AppLog.Info("Loaded stations from config: {0} station(s).",
                        StreamManager.Streams != null ? StreamManager.Streams.Count : 0);
            // Optionally log a few key configuration values
            AppLog.Info("Loaded configuration: Enabled={0}, Split={1}s, Path='{2}'",
                        BackupSettings.Enabled, BackupSettings.SplitIntervalSeconds,
                        BackupSettings.BackupPath ?? "(not set)");

            // These come after the loads because InitStatusStripIndicator calls UpdateStatusStrip
            // at once, which reads StreamManager.Streams and BackupSettings.
            InitializeCharts();
            InitStatusStripIndicator();
        }
        /// <summary>
        /// Points AppLog at a file under the application directory, mirrors it into the Application
        /// Log box (last 500 lines) and sets 14 days of retention.
        /// </summary>
        private void InitializeLog()
        {
            // Any exception skips the rest of the block, including the mirror and the banner, and
            // is swallowed so the form still constructs.
            try
            {
                // Where to store log on disk
                AppLog.Configure(
                                    Path.Combine(dxHelper.Dir_NexusApp(), "Logs", "nexus_app.log"),  // change filename/path if you want
                  fileEnabled: BackupSettings.EnableLogging  // default is ON; false if user choose to disable
              );
                // Mirror log to textBoxConsole (keeps last 500 lines - change as you wish)
                AppLog.AttachToRadTextBox(textBoxConsole, 500);
                // Optionally adjust retention days (default is 14)
                AppLog.SetRetentionDays(14);
                // Startup banner
                AppLog.Info("Nexus started. Version={0}, CLR={1}", Application.ProductVersion, Environment.Version);
                AppLog.Info("File logging {0} at configuration.", BackupSettings.EnableLogging ? "ENABLED" : "DISABLED");

            }
            catch { /* ignore bootstrap errors */ }

        }

        /// <summary>
        /// Wires the charts panel so each chart follows the panel width and height and the axis
        /// detail follows each chart's height.
        /// </summary>
        private void InitializeCharts()
        {
            // === Resize behavior ===
            flowLayoutPanelCharts.FlowDirection = FlowDirection.TopDown;
            flowLayoutPanelCharts.WrapContents = false;
            flowLayoutPanelCharts.AutoScroll = true;
            flowLayoutPanelCharts.Dock = DockStyle.Fill;

            // Width = panel client width minus the chart's left and right margins minus 1, e.g.
            // 1000 − 2 − 2 − 1 = 995 px for a Margin of 2.
            flowLayoutPanelCharts.Resize += (s, e) =>
            {            
                foreach (Control ctrl in flowLayoutPanelCharts.Controls)
                {
                    ctrl.Width = flowLayoutPanelCharts.ClientSize.Width - ctrl.Margin.Left - ctrl.Margin.Right - 1;
                }
            };
            // Runs after the handler above because handlers fire in subscription order; it sets
            // the width again and also the height from ChannelsInView.
            flowLayoutPanelCharts.Resize += (s, e) =>
            {
                AdjustChartSizes();
            };
            // Axis detail depends on each chart's pixel height, so it is chosen again whenever the
            // panel size or its set of charts changes.
            flowLayoutPanelCharts.SizeChanged += (s, e) =>
            {
                ApplyResponsiveAxes();
            };

            flowLayoutPanelCharts.ControlAdded += (s, e) =>
            {
                ApplyResponsiveAxes();
            };

            flowLayoutPanelCharts.ControlRemoved += (s, e) =>
            {
                ApplyResponsiveAxes();
            }; ;
            // === /Resize behavior ===
        }

        /// <summary>
        /// The loading label is placed by its margin, so it must be recentred whenever the form
        /// size changes.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            CenterLabel();
        }

        /// <summary>
        /// Centres the label once the real sizes are known, then runs the license check.
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e)
        {
            CenterLabel();
            Licensing(sender,e);
        }

        /// <summary>
        /// A flow layout child can only be placed through its margin: left margin = (panel width −
        /// label width) / 2, e.g. (1000 − 160) / 2 = 420 px, with a fixed 300 px top.
        /// </summary>
        private void CenterLabel()
        {
            int flowPanelWidth = flowLayoutPanelCharts.ClientSize.Width;
            int labelWidth = labelLoading.Width;
            int sideWidth = (flowPanelWidth - labelWidth) / 2;
            labelLoading.Margin = new Padding(sideWidth, 300, 0, 0);
        }

        /// <summary>
        /// With no loaded license the registration form is shown and any result other than OK
        /// exits; a license that still fails IsLicenseValid also exits.
        /// </summary>
        private void Licensing(object sender, EventArgs e)
        {
            // Load custom translation
            TLLIntegration.LoadCustomTranslation();
            //Load the registered text
            if (TLLIntegration.tlli.MyLicense == null)
            {
                //If the licensekey file is not valid, then show the registration form
                if (TLLIntegration.tlli.ShowRegistrationForm(this, "Authorization", "", null, false) != DialogResult.OK)
                    Application.Exit();
            }
            //If license is not valid then exit the program        
            if (!TLLIntegration.tlli.IsLicenseValid())
                Application.Exit();
        }
        /// <summary>
        /// Raised on session threads; Invoke waits for the UI thread to append each message, so
        /// messages from one session stay in order.
        /// </summary>
        private void Session_StatusMessage(object sender, string msg)
        {
            // Marshal to UI thread only when needed
            if (textBoxConsole.InvokeRequired)
                textBoxConsole.Invoke(new Action(() => AppendLog(msg)));
            else
                AppendLog(msg);
        }

        /// <summary>
        /// Writes the message through AppLog.Raw, the unformatted path, so the log file and the
        /// Application Log box both get it.
        /// </summary>
        private void AppendLog(string msg)
        {
            AppLog.Raw(msg);
        }

        /// <summary>
        /// Tears down every session and chart, probes channel counts again, then rebuilds charts
        /// and sessions for all configured streams. It is async void, so callers continue as soon
        /// as it reaches its await.
        /// </summary>
        private async void RefreshStreamsUI()
        {
            // Stop all sessions
            foreach (var kv in sessions)
            {
                var stream = kv.Key;
                var session = kv.Value;

                // Unsubscribed before Stop so a record parsed while the session shuts down is not
                // posted to the UI.
                if (_recordHandlers.TryGetValue(stream, out var handler))
                {
                    session.OnSeedRecordParsed -= handler;   // unsubscribe
                }
                session.Stop();
            }
            // Both registries must be empty before ConnectAllStreams, which only creates sessions
            // for streams missing from sessions.
            sessions.Clear();
            _recordHandlers.Clear();           // <- IMPORTANT: clear handler registry

            // Clear UI
            flowLayoutPanelCharts.Controls.Clear();
            // Disposed after removal from the panel; clearing buffers as well keeps samples of an
            // old chart out of the new one.
            foreach (var chart in charts.Values)
                chart.Dispose();
            charts.Clear();
            buffers.Clear();

            // Check channels again , adjust if number changed...
            await CheckStationChannelsAsync();

            // Recreate charts for current streams
            CreateChartsForStreams();

            // Connected only after the charts exist, because records for keys with no buffer or
            // chart are dropped in HandleIncomingRecord.
            ConnectAllStreams();
            ApplyResponsiveAxes();
        }

        /// <summary>
        /// Runs the startup sequence: dock layout, channel probe, charts, sessions, reconciler,
        /// axis detail.
        /// </summary>
        private async void Form1_Load(object sender, EventArgs e)
        {
            // Console output goes to the Communication Log box, keeping its last 100 lines; the
            // error line written when a session task faults ends up there.
            System.Console.SetOut(new RichTextBoxWriter(richTextBoxConsole, maxLines: 100));

            // Initialize docking first (creates charts document 
            // + log/statistics tool windows and restores saved layout).
            InitializeDockLayout();

            // The UI has restrictions while checking the available channels so wait and continue after
            await CheckStationChannelsAsync();

            // Create charts for the channels currently defined in config + connect all streams
            CreateChartsForStreams();
            // Sessions are opened only after the probe has fixed each stream's ChannelCount, since
            // the channel selectors are built from it.
            ConnectAllStreams();
            StartChannelReconciler();

            // Charts are laid out by now, so their heights are real and the axis detail matches
            // them.
            ApplyResponsiveAxes();
        }

        /// <summary>
        /// Stopping first means a second call, from Load and later from StartClient, never leaves
        /// two timers ticking.
        /// </summary>
        private void StartChannelReconciler()
        {
            // Disposes any previous timer before a new one is created.
            StopChannelReconciler();
            _channelReconciler = new System.Windows.Forms.Timer();
            _channelReconciler.Interval = 5000; // check every 5 seconds
            _channelReconciler.Tick += ChannelReconciler_Tick;
            _channelReconciler.Start();
        }

        /// <summary>
        /// The tick is unhooked and the timer disposed and nulled, so the next
        /// StartChannelReconciler builds a fresh one.
        /// </summary>
        private void StopChannelReconciler()
        {
            if (_channelReconciler != null)
            {
                _channelReconciler.Stop();
                // Unhooked before disposing so a queued tick cannot reach the handler.
                _channelReconciler.Tick -= ChannelReconciler_Tick;
                _channelReconciler.Dispose();
                _channelReconciler = null;
            }
        }

        /// <summary>
        /// Every 5 seconds compares each station's recently heard channel count with its configured
        /// count and applies at most one change per tick. Example: configured 3, observed 4 on the
        /// first tick gives hits 1 and an immediate change to 4; configured 4, observed 3 needs
        /// three equal ticks and 12 seconds since first data.
        /// </summary>
        private async void ChannelReconciler_Tick(object sender, EventArgs e)
        {
            var now = DateTime.UtcNow;

            foreach (var stream in StreamManager.Streams)
            {
                // Stations are taken in configuration order, so when two stations need a change,
                // the earlier one goes first.
                string station = stream.StationName;

                // skip until we've seen at least one packet from this station once
                if (!_firstDataAt.ContainsKey(station))
                    continue;

                // Counts channel keys of this station heard within 4 seconds; 0 leaves the
                // stability counters untouched so a quiet gap does not reset them.
                int observed = GetObservedRecentCount(station, now);
                if (observed == 0) continue; // no evidence yet

                // stabilize count
                int last = 0;
                int hits = 0;
                // hits grows only when both earlier values exist and the count repeats; any other
                // case restarts at this count with 1 hit.
                if (_lastObservedRecentCount.TryGetValue(station, out last) &&
                    _stableCountTicks.TryGetValue(station, out hits) &&
                    observed == last)
                {
                    // Example: observed 3 on three ticks in a row gives hits 1, 2, 3.
                    hits++;
                }
                else
                {
                    // After this block the stored count always equals the current observation.
                    last = observed;
                    hits = 1;
                }

                _lastObservedRecentCount[station] = last;
                _stableCountTicks[station] = hits;

                // Configured value that the observation is compared against;
                // ApplyChannelCountChangeAsync overwrites it.
                int configured = stream.ChannelCount;

                // FAST increase: observed > configured for IncreaseStableTicksRequired ticks
                bool withinDecreaseHold = (now - _firstDataAt[station]) < DecreaseHold;

                // Channels that are heard but have no chart still count, because _lastSeen is
                // written before HandleIncomingRecord checks for a chart; that is how an added
                // channel is noticed.
                if (observed > configured && hits >= IncreaseStableTicksRequired)
                {
                    await ApplyChannelCountChangeAsync(stream, observed);
                    // The change restarts every session, so checking further stations on this tick
                    // would judge data from sessions that are being replaced.
                    break; // one change per tick
                }

                // SLOW decrease: observed < configured for DecreaseStableTicksRequired ticks AND out of holdoff
                if (observed < configured && !withinDecreaseHold && hits >= DecreaseStableTicksRequired)
                {
                    // Example: 4 configured, 3 observed on ticks at t, t+5 s and t+10 s, with
                    // first data more than 12 seconds earlier, lowers the count to 3.
                    await ApplyChannelCountChangeAsync(stream, observed);
                    break;
                }
            }
        }

        /// <summary>
        /// Counts _lastSeen keys that start with the station name plus "_", ignoring case, whose
        /// last record is at most RecentThreshold old; the limit is inclusive.
        /// </summary>
        private int GetObservedRecentCount(string station, DateTime now)
        {
            int count = 0;
            foreach (var kv in _lastSeen)
            {
                // The "_" stops station "AB" from matching keys of station "ABC".
                if (!kv.Key.StartsWith(station + "_", StringComparison.OrdinalIgnoreCase))
                    continue;
                // Example: with now 10:00:10, times 10:00:07 and 10:00:06 count, 10:00:05 does
                // not.
                if ((now - kv.Value) <= RecentThreshold)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Writes the new count into the stream, its colours and both configuration files, rebuilds
        /// all sessions and charts, then clears this station's trackers so the reconciler waits for
        /// fresh data.
        /// </summary>
        private async Task ApplyChannelCountChangeAsync(StreamInfo stream, int newCount)
        {
            string station = stream.StationName;
            try
            {
                // Logged through AppendLog before the count is changed, so the message shows the
                // old value.
                AppendLog($"[{station}] Channel count change detected: {stream.ChannelCount} → {newCount}");

                // Set before saving and rebuilding, since both read stream.ChannelCount.
                stream.ChannelCount = newCount;

                // update this station’s colors (preserve existing 01..min(old,new), add missing)
                SetColorsFromPalette(stream, overwriteExisting: false);

                // persist BOTH INI and XML BEFORE rebuild so fresh sessions read right config
                try { StreamManager.Save(); }
                catch (Exception ex) { AppendLog($"[{station}] StreamManager.Save failed: {ex.Message}"); }

                try
                {
                    // Found by station name ignoring case; a station with no entry gets a combined
                    // one.
                    var st = BackupSettings.Stations
                        .FirstOrDefault(s => string.Equals(s.StationName, station, StringComparison.OrdinalIgnoreCase));

                    if (st == null)
                    {
                        // New entries record every channel into one combined file per bucket.
                        st = new StationSettings
                        {
                            StationName = station,
                            Combined = true,
                            Channels = new List<ChannelSettings>()
                        };
                        BackupSettings.Stations.Add(st);
                    }
                    else
                    {
                        if (st.Channels == null) st.Channels = new List<ChannelSettings>();
                        // The channel list is rebuilt from scratch, so earlier per-channel Record
                        // choices are replaced by Record = true for each channel.
                        st.Channels.Clear();
                    }

                    // Example: newCount 3 gives C01, C02, C03; "00" pads the number to two digits.
                    for (int i = 0; i < newCount; i++)
                    {
                        st.Channels.Add(new ChannelSettings
                        {
                            ChannelName = "C" + (i + 1).ToString("00"),
                            Record = true
                        });
                    }

                    // Saved before the rebuild so the new sessions and the recording code see the
                    // new channel list.
                    BackupSettings.Save();
                }
                catch (Exception ex)
                {
                    AppendLog($"[{station}] BackupSettings sync failed: {ex.Message}");
                }

                // Rebuilds every stream, not only this station, because sessions and charts are
                // recreated as a whole.
                RefreshStreamsUI(); // rebuild sessions+charts for ALL streams

                // cleanup trackers after rebuild
                if (_observedChannels.TryGetValue(station, out var set)) set.Clear();
                // Keys are collected first because removing from a Dictionary while enumerating it
                // throws.
                var seenKeys = new List<string>();
                foreach (var key in _lastSeen.Keys)
                    if (key.StartsWith(station + "_", StringComparison.OrdinalIgnoreCase))
                        seenKeys.Add(key);
                foreach (var sk in seenKeys) _lastSeen.Remove(sk);

                // Without _firstDataAt the reconciler skips the station until its next record, and
                // DecreaseHold starts counting again from that record.
                _stationHadAnyData[station] = false;
                _firstDataAt.Remove(station);
                _lastObservedRecentCount.Remove(station);
                _stableCountTicks.Remove(station);

                await Task.Delay(200); // tiny delay for OS/port churn
            }
            catch (Exception ex)
            {
                AppendLog($"[{station}] Reconcile apply error: {ex.Message}");
            }
        }

        /// <summary>
        /// Probes every configured station in parallel and saves both configuration files once if
        /// any count changed.
        /// </summary>
        private async Task CheckStationChannelsAsync()
        {
            var tasks = new List<Task<bool>>();

            foreach (var stream in StreamManager.Streams)
            {
                // Each probe is wrapped in its own timeout, so one silent station does not hold up
                // the others.
                tasks.Add(CheckOneStationWithTimeoutAsync(stream, PreConnectProbeTimeout));
            }

            // Results keep the order of StreamManager.Streams; only whether any is true is used.
            var results = await Task.WhenAll(tasks);
            var anyChanged = results.Any(changed => changed);

            // Example: three stations with one changed count gives one save of each file, not one
            // per station.
            if (anyChanged)
            {
                StreamManager.Save();
                BackupSettings.Save();
                AppLog.Info(
                    "Saved updated configuration after pre-connect probe. Stations={0}, Recording={1}, Split={2}s, Path='{3}'",
                    StreamManager.Streams != null ? StreamManager.Streams.Count : 0,
                    BackupSettings.Enabled,
                    BackupSettings.SplitIntervalSeconds,
                    BackupSettings.BackupPath ?? "(not set)");
            }
        }

        /// <summary>
        /// Races the probe against a delay and returns true only when a positive detected count
        /// differs from the configured one; timeouts, zero results and exceptions all keep the
        /// configured count and return false.
        /// </summary>
        private async Task<bool> CheckOneStationWithTimeoutAsync(StreamInfo stream, TimeSpan timeout)
        {
            try
            {
                AppLog.Info("[{0}] Waiting for station ...", stream.StationName);
                var probeTask = StreamCheckHelper.CheckChannelCountAsync(stream.IpAddress, stream.StationName);
                // On timeout the probe keeps running in the background; its result is never read.
                var winner = await Task.WhenAny(probeTask, Task.Delay(timeout));
                // Comparing with the probe task tells whether the probe finished first or the
                // delay did.
                if (winner != probeTask)
                {
                    AppLog.Warn(
                        "[{0}] Probe timed out after {1:0}s. Keeping configured channel count = {2}.",
                        stream.StationName, timeout.TotalSeconds, stream.ChannelCount);
                    return false;
                }

                // The probe has already finished, so this only unwraps its value, or rethrows its
                // exception into the catch below.
                int detectedChannels = await probeTask;

                // Zero or a negative count means the probe learned nothing, so it is not written.
                if (detectedChannels <= 0)
                {
                    AppLog.Warn("[{0}] Probe returned 0; keeping configured channel count = {1}.",
                                stream.StationName, stream.ChannelCount);
                    return false;
                }

                // Only a real difference marks StreamsChanged and changes the saved channel list.
                if (stream.ChannelCount != detectedChannels)
                {
                    int oldCount = stream.ChannelCount;
                    stream.ChannelCount = detectedChannels;
                    StreamsChanged = true;
                    // Names compare ignoring case, with null treated as empty on both sides; with
                    // no saved entry only stream.ChannelCount changes.
                    var saved = BackupSettings.Stations
                            .FirstOrDefault(s =>
                                string.Equals(s.StationName ?? "", stream.StationName ?? "",
                                              StringComparison.OrdinalIgnoreCase));
                    if (saved != null)
                    {
                        var list = new List<ChannelSettings>();
                        // The saved list becomes C01..Cn with every channel recording; "D2" turns
                        // 1 into "01" and 12 into "12".
                        for (int i = 0; i < detectedChannels; i++)
                        {
                            // Keep the standard name; Record defaults to true
                            string chName = "C" + (i + 1).ToString("D2");
                            list.Add(new ChannelSettings { ChannelName = chName, Record = true });
                        }
                        // Replaces the whole list, dropping any earlier Record choices.
                        saved.Channels = list;
                    }

                    AppLog.Info(
                        "[{0}] Channel count updated from {1} to {2}.",
                        stream.StationName, oldCount, detectedChannels);
                    return true;
                }
                else
                {
                    AppLog.Info(
                        "[{0}] Channel count {1} is unchanged.",
                        stream.StationName, stream.ChannelCount);
                    return false;
                }
            }
            catch (Exception ex)
            {
                AppLog.Warn("[{0}] Failed to check channel count: {1}", stream.StationName, ex.Message);
                // Keep existing config and continue.
                return false;
            }
        }

        /// <summary>
        /// Layout presets for setAreaPosition; medium and large currently give the same rectangle.
        /// </summary>
        public enum areaSize
        {
            small, medium, large
        }
        /// <summary>
        /// Sizes every chart to the panel width and to 1/ChannelsInView of its height; charts
        /// beyond that many are reached by scrolling.
        /// </summary>
        private void AdjustChartSizes()
        {
            int stationCount = flowLayoutPanelCharts.Controls.Count;
            if (stationCount == 0) return;
            // With fewer charts than ChannelsInView, those charts share the whole height.
            int displayCount = Math.Min(BackupSettings.ChannelsInView, stationCount);

            int availableHeight = flowLayoutPanelCharts.ClientSize.Height;
            int availableWidth = flowLayoutPanelCharts.ClientSize.Width;


            foreach (Control chart in flowLayoutPanelCharts.Controls)
            {
                chart.Width = availableWidth - chart.Margin.Left - chart.Margin.Right - 1;

                int chartAreaMargin = chart.Margin.Top + chart.Margin.Bottom;
                // Example: 600 px height, ChannelsInView 4, 8 charts with margins 2 + 2: (600 − 4
                // × 4) / 4 = 146 px each; negative results become 0.
                chart.Height = Math.Max(0, (availableHeight - displayCount * chartAreaMargin) / displayCount);
            }
        }

        /// <summary>
        /// Creates one chart per configured channel of every stream, keyed "STATION_Cnn", with an
        /// empty sample queue under the same key.
        /// </summary>
        private void CreateChartsForStreams()
        {
            // Clearing the panel also removes labelLoading, which InitializeDockLayout placed
            // here; that is what swaps the loading text for the charts.
            flowLayoutPanelCharts.Controls.Clear();
            foreach (var chart in charts.Values)
                chart.Dispose();
            charts.Clear();
            buffers.Clear();
            foreach (var stream in StreamManager.Streams)
            {
                for (int i = 0; i < stream.ChannelCount; i++)
                {
                    // "D2" gives C01..C99; these names must equal the trimmed record.Channel, or
                    // records for that channel find no chart.
                    string ch = $"C{i + 1:D2}";
                    string key = stream.StationName + "_" + ch;

                    // Starting sizes only; AdjustChartSizes replaces them after each station.
                    Chart chart = new Chart
                    {
                        Height = 250,
                        Margin = new Padding(2),
                        Width = flowLayoutPanelCharts.ClientSize.Width - 20
                    };

                    // The area fills the whole chart; its inner plot rectangle is changed later by
                    // ApplyResponsiveAxes according to height.
                    ChartArea area = new ChartArea("Main")
                    {
                        Position = new ElementPosition(0, 0, 100, 100),
                        InnerPlotPosition = setAreaPosition(areaSize.large)
                    };
                    // Y labels show six decimals and X labels show clock time with 1-second ticks,
                    // matching the default band in HandleIncomingRecord.
                    area.AxisY.LabelStyle.Format = "F6";
                    area.AxisX.LabelStyle.Format = "HH:mm:ss";
                    area.AxisX.LabelStyle.IsStaggered = false;
                    area.AxisX.IsLabelAutoFit = false;
                    area.AxisX.LabelAutoFitStyle = LabelAutoFitStyles.None;
                    area.AxisX.IntervalType = DateTimeIntervalType.Seconds;
                    area.AxisX.Interval = 1;
                    area.AxisX.MajorGrid.Enabled = true;
                    area.AxisX.MajorGrid.IntervalType = DateTimeIntervalType.Seconds;
                    area.AxisX.MajorGrid.Interval = 1;
                    area.AxisX.MajorGrid.LineColor = Color.LightGray;
                    area.AxisX.MinorGrid.Enabled = true;
                    area.AxisX.MinorGrid.IntervalType = DateTimeIntervalType.Seconds;
                    area.AxisX.MinorGrid.Interval = 1;
                    area.AxisX.MinorGrid.LineDashStyle = ChartDashStyle.Dot;
                    area.AxisX.MinorGrid.LineColor = Color.LightGray;
                    area.AxisX.LabelStyle.Angle = 0;
                    chart.ChartAreas.Add(area);

                    // HandleIncomingRecord looks the series up by the name "LiveData", so the name
                    // must stay the same.
                    Series series = new Series("LiveData")
                    {
                        ChartType = SeriesChartType.FastLine,
                        XValueType = ChartValueType.DateTime,
                        BorderWidth = 1,
                        MarkerStyle = MarkerStyle.None,
                    };

                    // Choose color: from stream.ChannelColors or a fallback
                    Color seriesColor = Color.Blue;
                    // "== true" treats a null colour map and a missing channel alike, both keeping
                    // blue.
                    if (stream.ChannelColors?.TryGetValue(ch, out var html) == true)
                    {
                        // A colour string FromHtml cannot parse leaves the series blue.
                        try { seriesColor = ColorTranslator.FromHtml(html); }
                        catch { }
                    }
                    series.Color = seriesColor;
                    // HandleIncomingRecord reads the colour back from DisplaySettings on each
                    // redraw, so a colour changed there shows on the next record.
                    DisplaySettings.SetColor(key, seriesColor);

                    chart.Series.Add(series);

                    chart.Titles.Add(stream.StationName + " — " + ch);
                    // Put title on the right, vertical
                    foreach (Title t in chart.Titles)
                    {
                        t.IsDockedInsideChartArea = false;
                        t.Docking = Docking.Right;
                        t.Alignment = ContentAlignment.MiddleCenter;
                        t.DockingOffset = 3; // distance from plot area
                    }
                    // The panel and the dictionaries share one key per chart; HandleIncomingRecord
                    // needs both the chart and the buffer for a key.
                    flowLayoutPanelCharts.Controls.Add(chart);
                    charts.Add(key, chart);
                    buffers.Add(key, new Queue<(DateTime, double)>());
                }
                // Layout and sizing run once per station, after all of its charts are added.
                flowLayoutPanelCharts.PerformLayout();
                AdjustChartSizes();
            }
        }

        /// <summary>
        /// Opens a session for each configured stream that has none: clears its recording flag,
        /// hooks status messages and the record handler, and starts streaming the configured
        /// channels.
        /// </summary>
        private void ConnectAllStreams()
        {
            foreach (var stream in StreamManager.Streams)
            {
                // Streams that already have a session are left running, so StartClient after
                // StopClient opens new sessions only because StopClient cleared the dictionary.
                if (!sessions.ContainsKey(stream))
                {
                    // False means the next written record counts as the start of a recording run
                    // for this station.
                    SetRecordingForStation(stream.StationName, false);
                    // Create a new SeedLink session for each stream IP/port
                    var session = new SeedLinkSession();
                    session.StatusMessage += Session_StatusMessage;

                    sessions.Add(stream, session);
                 
                   

                    // Runs on the session's thread: it calibrates the samples in place and then
                    // posts the record to the UI thread, so the charts, statistics and buffers see
                    // calibrated values.
                    Action<SeedLinkClient.MiniSEED.SeedRecord> handler = record =>
                    {

                        string channelKey = stream.StationName + "_" + record.Channel.Trim();
                        if (session.DxmMeta?.Calibration != null)
                        {
                            // The channel name without its first character is parsed, e.g. "C03"
                            // gives 3 and the calibration key "3", which has no leading zero.
                            int chanNum = int.Parse(record.Channel.Trim().Substring(1));
                            string chanKey = chanNum.ToString();

                            if (session.DxmMeta.Calibration.TryGetValue(chanKey, out var cal))
                            {
                                // Save to local dictionary (for future use)
                                _scaleFactors[channelKey] = cal.Scale;
                                // Each sample becomes sample × Scale + Offset as float, e.g. 1000
                                // × 0.002 + 0.5 = 2.5.
                                _offsets[channelKey] = cal.Offset;

                                // Apply calibration to record event data (only once here)
                                for (int i = 0; i < record.Samples.Length; i++)
                                    record.Samples[i] = (float)(record.Samples[i] * cal.Scale + cal.Offset);
                            }
                        }

                        // Marshal to UI thread...
                        this.BeginInvoke((Action)(() => HandleIncomingRecord(stream, record)));
                    };
                    // Stored before subscribing so it can be removed later with the same instance.
                    _recordHandlers[stream] = handler;
                    session.OnSeedRecordParsed += handler;

                    // Create channel list: C01, C02, C03...
                    string[] channels = new string[stream.ChannelCount];
                    // One selector per configured channel, e.g. 3 channels give C01.D, C02.D,
                    // C03.D.
                    for (int i = 0; i < stream.ChannelCount; i++)
                        channels[i] = $"C{i + 1:D2}.D";

                    // Start SeedLink session for this stream
                    session.Start(
                        stream.IpAddress,
                        18000,
                        stream.MetaPort,
                        stream.StationName,
                        "AA",
                        channels
                    )
                    .ContinueWith(t =>
                    {
                        // Runs on a pool thread and only reports a faulted start; the stream is
                        // not reconnected here.
                        if (t.IsFaulted)
                        {
                            Console.WriteLine($"[ERROR] Stream {stream.StationName} died: {t.Exception}");
                            AppLog.Error("Stream " + stream.StationName + " died.");
                        }
                    }, TaskScheduler.Default);
                }
            }
        }
        /// <summary>
        /// An empty name or a station with no entry counts as not recording.
        /// </summary>
        private bool IsRecordingForStation(string station)
        {
            if (string.IsNullOrEmpty(station)) return false;
            return _recStateByStation.TryGetValue(station, out var v) && v;
        }

        /// <summary>
        /// Empty names are ignored; otherwise the value simply replaces any previous one.
        /// </summary>
        private void SetRecordingForStation(string station, bool value)
        {
            if (string.IsNullOrEmpty(station)) return;
            _recStateByStation[station] = value;
        }
        /// <summary>
        /// Handles one record on the UI thread: trackers first, then buffer and chart, statistics,
        /// and finally disk recording. Records of channels with no chart stop after the trackers,
        /// so they are neither drawn nor written.
        /// </summary>
        public void HandleIncomingRecord(StreamInfo stream, SeedLinkClient.MiniSEED.SeedRecord record)
        {
            string stationKey = stream?.StationName ?? string.Empty;

            // ---------------------------
            // 1. Prepare key for buffer & chart
            // ---------------------------
            string key = stream.StationName + "_" + record.Channel.Trim();
            // Key and channel use the trimmed channel name, so a padded name still maps to chart
            // "STA_C01".
            string station = stream.StationName;
            string chName = record.Channel.Trim();

            // status tracking
            _lastSeen[key] = DateTime.UtcNow;
            // Trackers are updated before the chart check, so an added channel without a chart
            // still counts for liveness and the reconciler.
            _stationHadAnyData[station] = true;

            // Created on first sight of a station, with names compared ignoring case.
            if (!_observedChannels.TryGetValue(station, out var set))
            {
                set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                _observedChannels[station] = set;
            }
            set.Add(chName);


            // Set only once per station until ApplyChannelCountChangeAsync removes it.
            if (!_firstDataAt.ContainsKey(station)) _firstDataAt[station] = DateTime.UtcNow;


            // A record queued before a rebuild, or for a channel beyond the configured count, ends
            // here.
            if (!buffers.ContainsKey(key) || !charts.ContainsKey(key))
                return; // Skip channels not initialized

            // ---------------------------
            // 2. handle SPS change
            // ---------------------------
            if (!_lastSps.TryGetValue(key, out var lastSps) || lastSps != record.SPS)
            {
                // A rate change, or the first record of a key, clears the queue and the plot so
                // samples at different rates never share one time axis.
                _lastSps[key] = record.SPS;
                buffers[key].Clear();
                var chart0 = charts[key];
                chart0.Series["LiveData"].Points.Clear();
                var area0 = chart0.ChartAreas[0];
                // NaN lets the axis scale itself until the rolling-window step below sets limits
                // again.
                area0.AxisX.Minimum = double.NaN;
                area0.AxisX.Maximum = double.NaN;
            }

            // ---------------------------
            // 3. enqueue raw samples
            // ---------------------------
            var buf = buffers[key];
            int spsLocal = record.SPS;

            // Example: WindowTimeSize 60 and 100 samples per second keep at most 6000 samples.
            int maxChartSamples = BackupSettings.WindowTimeSize * spsLocal;
            // Example: 100 samples per second gives 10 ms between samples.
            TimeSpan sampleInterval = TimeSpan.FromSeconds(1.0 / spsLocal);

            // The queue's last time is the floor for the new samples; an empty queue places no
            // floor.
            DateTime lastTime = buf.Count > 0 ? buf.Last().Time : DateTime.MinValue;
            DateTime currentTime = record.StartTime;
            int added = 0;

            // Timestamps are forced to increase: a sample that would not come after the previous
            // one is placed one interval after it. Example at 100 sps: last queued 12:00:00.990,
            // record starting 12:00:00.980 puts its first sample at 12:00:01.000.
            foreach (var s in record.Samples)
            {
                // Overlapping or repeated records therefore shift forward instead of drawing
                // backwards.
                if (currentTime <= lastTime)
                    currentTime = lastTime.Add(sampleInterval);

                buf.Enqueue((currentTime, s));
                added++;

                lastTime = currentTime;
                currentTime = lastTime.Add(sampleInterval);

                // At most one second of samples is taken from a record, e.g. a 512-sample record
                // at 100 sps adds only its first 100.
                if (added >= spsLocal)
                    break;
            }

            // Oldest samples go first, keeping the newest WindowTimeSize seconds.
            while (buf.Count > maxChartSamples)
                buf.Dequeue();

            // ---------------------------
            // 4. min/max decimation - once per window second (based on X-axis)
            // ---------------------------
            var chart = charts[key];
            var series = chart.Series["LiveData"];
            var chartArea = chart.ChartAreas[0];

            // basic styling once per chart refresh is enough
            series.ChartType = SeriesChartType.FastLine;
            series.BorderWidth = 1;
            series.MarkerStyle = MarkerStyle.None;
            // color could be assigned when chart is created, but keep in sync:
            series.Color = DisplaySettings.GetColor(key);

            // --- Estimate plot width in pixels for the CURRENT chart configuration ---
            double chartWidthPx = chart.ClientSize.Width;
            // ElementPosition values are percentages, so widths are turned into fractions.
            // Example: 1200 px × 1.0 × 0.925 gives 1110 target points.
            double plotFraction = chartArea.Position.Width / 100.0;   // e.g. 0–100
            double innerPlotFraction = chartArea.InnerPlotPosition.Width / 100.0;

            // Final pixels we actually use for plotting
            int targetPoints = Math.Max(
                1,
                (int)Math.Round(chartWidthPx * plotFraction * innerPlotFraction)
            );

            // --- Take a snapshot of the buffer ---
            (DateTime Time, double Value)[] all = buf.ToArray();

            // Number of complete "windows" = seconds worth of data
            int requiredWindows = all.Length / spsLocal;  // full seconds
            // Only whole seconds are drawn. Example: 6050 samples at 100 sps give 60 windows and
            // 6000 samples; the oldest 50 are left out of the drawing.
            int effectiveSamples = requiredWindows * spsLocal;

            // --- Use ONLY the last full second(s). discard partial leftover ---
            var window = new (DateTime Time, double Value)[effectiveSamples];
            // Skipping the oldest leftover keeps the newest sample at the right edge.
            int offsetIndex = all.Length - effectiveSamples;

            for (int i = 0; i < effectiveSamples; i++)
                window[i] = all[offsetIndex + i];

            // --- Decide how to downsample ---
            List<(DateTime Time, double Value)> points;

            // When the samples fit into the pixel width, every sample is drawn unchanged.
            if (effectiveSamples <= targetPoints)
            {
                // Not enough data to reach pixel density — draw everything
                points = new List<(DateTime Time, double Value)>(window);
            }
            else
            {
                // We have more samples than pixels → do min/max decimation per window
                points = new List<(DateTime Time, double Value)>(targetPoints * 2);

                // How many original samples we want to compress into each output pair
                int groupSize = (int)Math.Ceiling(effectiveSamples/ (double)targetPoints);

                // groupSize = ceil(samples / target), e.g. 6000 / 1110 rounds up to 6, giving 1000
                // groups and up to 2000 points.
                for (int start = 0; start < effectiveSamples; start += groupSize)
                {
                    int count = Math.Min(groupSize, effectiveSamples - start);

                    // Each group's min and max start from its first sample.
                    DateTime tMin = window[start].Time;
                    double minV = window[start].Value;
                    DateTime tMax = window[start].Time;
                    double maxV = window[start].Value;

                    // Find min and max inside this group
                    for (int j = start + 1; j < start + count; j++)
                    {
                        double v = window[j].Value;
                        var t = window[j].Time;

                        // A value below the current minimum cannot also be above the maximum, so
                        // else-if is enough.
                        if (v < minV)
                        {
                            minV = v;
                            tMin = t;
                        }
                        else if (v > maxV)
                        {
                            maxV = v;
                            tMax = t;
                        }
                    }

                    // Add both min and max to preserve spikes
                    if (tMin <= tMax)
                    {
                        // The two extremes are added in time order so the line does not step back
                        // in time; a group whose min and max are one sample adds one point.
                        points.Add((tMin, minV));
                        if (tMax != tMin)
                            points.Add((tMax, maxV));
                    }
                    else
                    {
                        points.Add((tMax, maxV));
                        if (tMax != tMin)
                            points.Add((tMin, minV));
                    }
                }
            }

            // --- Convert DateTime → OADate for Chart.DataBindXY, supports Time+value and value
            int pcount = points.Count;
            // Times become OLE Automation doubles, the numeric X form the chart uses for DateTime
            // values.
            double[] x = new double[pcount];
            double[] y = new double[pcount];
            for (int i = 0; i < pcount; i++)
            {
                x[i] = points[i].Time.ToOADate();
                y[i] = points[i].Value;
            }

            // --- Batch update chart efficiently ---
            chart.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)chart).BeginInit();

            // Important: ensure X bindings reset
            series.Points.Clear();
            // Points are cleared first so the new binding replaces the old points instead of
            // adding to them.
            series.Points.DataBindXY(x, y);

            ((System.ComponentModel.ISupportInitialize)chart).EndInit();
            chart.ResumeLayout();

            // ---------------------------
            // 6. X window: auto expand or rolling window
            // ---------------------------
            if (window.Length > 0 )
            {
                // The newest drawn sample is the right edge; the left edge is the first sample
                // while the buffer is still shorter than the window, else newest minus
                // WindowTimeSize.
                DateTime latest = window[window.Length - 1].Time;
                DateTime firstWindow = window[0].Time;

                var totalSpan = latest - firstWindow;
                var requiredSpan = TimeSpan.FromSeconds(BackupSettings.WindowTimeSize);

                double maxX = latest.ToOADate();
                // Example: 60-second window with 25 seconds of data starts at the first sample;
                // with 90 seconds it starts 60 seconds before the newest.
                double minX = (totalSpan < requiredSpan) ?
                    firstWindow.ToOADate() : (latest - requiredSpan).ToOADate();

                chartArea.AxisX.Minimum = minX;
                chartArea.AxisX.Maximum = maxX;
                chartArea.AxisX.IntervalType = DateTimeIntervalType.Seconds;
                chartArea.AxisX.MajorGrid.IntervalType = DateTimeIntervalType.Seconds;
                chartArea.AxisX.MajorGrid.Interval = 1;
                chartArea.AxisX.Interval = 1;              // 1-second spacing
                chartArea.AxisX.MinorGrid.Enabled = true;
                chartArea.AxisX.MinorGrid.IntervalType = DateTimeIntervalType.Seconds;
                chartArea.AxisX.MinorGrid.Interval = 1;
                chartArea.AxisX.MinorGrid.LineDashStyle = ChartDashStyle.Dot;
                chartArea.AxisX.MinorGrid.LineColor = Color.LightGray;
                // The bands below override the 1-second spacing just set.

                if (window.Length / record.SPS > 1200)
                {
                    // More than 1200 seconds drawn: major lines every 2 minutes, minor lines every
                    // 30 seconds.
                    chartArea.AxisX.IntervalType = DateTimeIntervalType.Minutes;
                    chartArea.AxisX.MajorGrid.IntervalType = DateTimeIntervalType.Minutes;
                    chartArea.AxisX.MajorGrid.Interval = 2;
                    chartArea.AxisX.Interval = 2;

                    chartArea.AxisX.MinorGrid.IntervalType = DateTimeIntervalType.Seconds;
                    chartArea.AxisX.MinorGrid.Interval = 30;
                }
                else if (window.Length / record.SPS > 200)
                {
                    // More than 200 seconds, e.g. 300: major lines every minute, minor lines every
                    // 10 seconds.
                    chartArea.AxisX.IntervalType = DateTimeIntervalType.Minutes;
                    chartArea.AxisX.MajorGrid.IntervalType = DateTimeIntervalType.Minutes;
                    chartArea.AxisX.MajorGrid.Interval = 1;
                    chartArea.AxisX.Interval = 1;

                    chartArea.AxisX.MinorGrid.IntervalType = DateTimeIntervalType.Seconds;
                    chartArea.AxisX.MinorGrid.Interval = 10;
                }
                else if (window.Length / record.SPS > 20)
                {
                    // More than 20 seconds: major lines and labels every 10 seconds; 20 seconds or
                    // less keeps the 1-second spacing.
                    chartArea.AxisX.IntervalType = DateTimeIntervalType.Seconds;
                    chartArea.AxisX.MajorGrid.IntervalType = DateTimeIntervalType.Seconds;
                    chartArea.AxisX.MajorGrid.Interval = 10;
                    chartArea.AxisX.Interval = 10;
                }
            }
            // ---------------------------
            // 7. Y axis scaling with zoom out/zoom in
            // ---------------------------

            // Compute actual min/max from REAL values
            double scale = 1.0, offset = 0.0;
            // Scale and offset are only shown in the statistics; the samples were already
            // calibrated on the session thread.
            if (!_scaleFactors.TryGetValue(key, out scale))
                scale = 1.0;
            if (!_offsets.TryGetValue(key, out offset))
                offset = 0.0;
            double min = double.PositiveInfinity;
            double max = double.NegativeInfinity;

            // Decimation keeps each group's extremes, so the drawn points give the same min and
            // max as the whole-second window.
            for (int i = 0; i < pcount; i++)
            {
                double v = y[i];
                if (v < min) min = v;
                if (v > max) max = v;
            }

            // add 5% padding so it looks nice
            double pad = (max - min) * 0.05;
            // A flat signal gets ±1 instead of zero range, e.g. all values 2.0 give an axis from
            // 1.0 to 3.0.
            if (pad == 0) pad = 1;

            // With nothing drawn the Y limits keep their earlier values.
            if (pcount > 0)
            {
                chartArea.AxisY.Minimum = min - pad;
                chartArea.AxisY.Maximum = max + pad;
            }


            // ---------------------------
            // Update Signal Statistics
            // ---------------------------

            // Compute means 
            double sum = 0;
            // The mean uses every sample of the whole-second window, not only the decimated
            // points.
            for (int i = 0; i < effectiveSamples; i++)
                sum += window[i].Value;

            double mean = effectiveSamples > 0 ? sum / effectiveSamples : 0;

            // Equals the number of whole seconds in the window, e.g. 6000 samples at 100 sps give
            // 60.
            int seconds = (effectiveSamples > 0 && record.SPS > 0)
                  ? (window.Length / record.SPS)
                  : 0;

            // Snapshot for the statistics window: Buffer is the full queue length, WindowSeconds
            // the drawn seconds, LastReceived the newest drawn sample time.
            var st = new LiveChannelStats
            {
                SPS = record.SPS,
                Buffer = all.Length,
                WindowSeconds = seconds,
                Scale = scale,
                Offset = offset,
                Min = min,
                Max = max,
                Mean = mean,
                LastReceived = effectiveSamples > 0
                            ? window[effectiveSamples - 1].Time
                            : DateTime.MinValue
            };

            // Handed to the statistics window through the same cast that UpdateLiveStats uses.
            UpdateLiveStats(stationKey, chName, st);
            // ---------------------------
            // 8. Save to MSEED file + record redundancy
            // ---------------------------
            // A record queued before Stop is handled after its session was removed.
            sessions.TryGetValue(stream, out var currentSession);

            // If recording was turned off, close files for all stations...
            if (!BackupSettings.Enabled && IsRecordingForStation(stationKey))
            {     
                

                // Logged once per station: the flag is cleared right after, so later records skip
                // this block.
                AppLog.Info("[" + station + " - " + chName + "] RECORDING Disabled!");

                // Clearing the flag makes the next enabled write log its start and check the
                // sidecar again.
                SetRecordingForStation(stationKey, false);
            }

            // Save only if enabled
            if (BackupSettings.Enabled &&
            !string.IsNullOrEmpty(BackupSettings.BackupPath))
            {
                // Exact name match here; a station with no entry still records, through the
                // temporary settings built below.
                var StaChan = BackupSettings.Stations.FirstOrDefault(s => s.StationName == stream.StationName);

                // Start messages appear only while the station is not yet flagged as recording.
                if (!IsRecordingForStation(stationKey))
                {

                    // Combined mode logs per channel only for channels marked Record; a station
                    // with no settings logs for any channel.
                    if (StaChan == null || StaChan.Combined)
                    {
                        if (StaChan == null || StaChan.Channels.FirstOrDefault(c => c.ChannelName == record.Channel)?.Record == true)
                        {
                            AppLog.Info("[" + station + " - " + chName + "] RECORDING Started...");

                        }

                    }
                    else
                    {
                        AppLog.Info("[" + station + "] RECORDING Started for selected channels...");

                    }

                }
                // The temporary settings are not added to BackupSettings, so they are rebuilt for
                // every record and list only this record's channel; in combined mode that makes
                // expected 1, so each record completes its bucket at once.
                if (StaChan == null)
                {
                    StaChan = new StationSettings
                    {
                        StationName = stream.StationName,
                        Combined = true,
                        Channels = new List<ChannelSettings>
                            {
                                new ChannelSettings { ChannelName = record.Channel, Record = true }
                            }
                    };

                }
                // Channels not listed or not marked Record stop here and are not written.
                var chn = StaChan.Channels.FirstOrDefault(c => c.ChannelName == record.Channel);
                if (chn == null || !chn.Record)
                    return;


                // The setting is taken as minutes, e.g. 15 gives 15-minute files.
                TimeSpan interval = TimeSpan.FromMinutes(BackupSettings.SplitIntervalSeconds);
                // take sample time, convert to UTC
                // then truncate to interval-sized bucket
                DateTime ts = record.StartTime;
                DateTime utc = ts.ToUniversalTime();
                // Integer division floors the UTC time to the bucket start, e.g. 12:07:30 with 15
                // minutes gives 12:00 to 12:15.
                long bucketTicks = (utc.Ticks / interval.Ticks) * interval.Ticks;
                DateTime bucketStartUtc = new DateTime(bucketTicks, DateTimeKind.Utc);
                DateTime bucketEndUtc = bucketStartUtc.Add(interval);
                // base folder structure is per station + UTC date
                string datePart = bucketStartUtc.ToString("yyyyMMdd");
                // Folders are <BackupPath>/<station>/<yyyyMMdd>, using the UTC date of the bucket
                // start.
                string baseDir = Path.Combine(BackupSettings.BackupPath, stream.StationName, datePart);
                Directory.CreateDirectory(baseDir);

                if (!StaChan.Combined)
                {
                    

                    // ============================================================
                    // PER-CHANNEL FILE MODE (Combined = false)
                    // Save each channel to its own file whenever we see that channel
                    // - no multi-channel synchronization
                    // ============================================================
                    // Even in split mode, we only save channels that are enabled for record.

                    string fileName =
                            $"{stream.StationName}_{record.Channel.Trim()}_" +
                            $"{bucketStartUtc:yyyyMMdd_HHmm}-{bucketEndUtc:HHmm}.mseed";


                    // Per-channel files are named
                    // <station>_<channel>_<yyyyMMdd_HHmm>-<HHmm>.mseed.
                    string fullPath = Path.Combine(baseDir, fileName);

                    // A file that does not exist yet, or the first write since the station's flag
                    // was cleared, logs the path and checks the sidecar.
                    if (!File.Exists(fullPath) || !IsRecordingForStation(stationKey)) // new file triggered (after midnight or starting recording)
                    {
                        AppLog.Info("Writing to file " + fullPath);

                        // Without metadata on the current session, for example after it was
                        // removed by a stop or rebuild, no sidecar is written.
                        if (currentSession?.DxmMeta != null)
                        {
                            // Build DXM filename (same base as MiniSEED but with .dxm extension)
                            string dxmFileName = Path.ChangeExtension(fileName, ".dxm");
                            string dxmFullPath = Path.Combine(baseDir, dxmFileName);

                            // Write once per file
                            if (!File.Exists(dxmFullPath))
                            {
                                AppLog.Info("Writing DXM file " + dxmFullPath);

                                // The sidecar holds the station's raw text from
                                // SeedLinkSession.dxmRawByStation and is written only when that
                                // entry exists and the sidecar does not.
                                if (SeedLinkSession.dxmRawByStation.ContainsKey(stream.StationName))
                                {
                                    File.WriteAllText(dxmFullPath, SeedLinkSession.dxmRawByStation[stream.StationName]);
                                }
                            }
                        }
                    }
                    // Each record's raw bytes are appended; the file is opened and closed per
                    // record with no sharing while open.
                    using (var fsSingle = new FileStream(
                        fullPath,
                        FileMode.Append,
                        FileAccess.Write,
                        FileShare.None))
                    {
                        fsSingle.Write(record.RawBytes, 0, record.RawBytes.Length);
                    }
                    // Finished writing per-channel file for this sample
                    SetRecordingForStation(stationKey, true);

                }
                else
                {
                    // ============================================================
                    // COMBINED FILE MODE (Combined = true)
                    // Bucket samples per split interval
                    // Write a file only when ALL enabled channels still delivering are collected.
                    // ============================================================
                    var bkey = new BucketKey(stream.StationName, bucketStartUtc);

                    // A bucket is created on the first record of a station and time slot.
                    if (!_buffers.TryGetValue(bkey, out var bucket))
                    {
                        bucket = new BucketBuffer();
                        _buffers[bkey] = bucket;
                    }

                    // Load this record into the bucket
                    if (!bucket.ByChannel.TryGetValue(record.Channel, out var chList))
                    {
                        // Records are kept per channel name in arrival order.
                        chList = new List<byte[]>();
                        bucket.ByChannel[record.Channel] = chList;
                    }

                    chList.Add(record.RawBytes);
                    // Seen counts distinct channels. Example: expected 3 and records C01, C02, C03
                    // arriving; on C03 all three lists are written and the bucket removed. The
                    // next record of the same slot starts a new bucket that waits again.
                    bucket.Seen.Add(record.Channel);

                    // Count how many channels we EXPECT to record. A channel that has stopped
                    // delivering (nothing for StaleThreshold) is not waited for, so the bucket of
                    // the others still completes.
                    int expected = StaChan.Channels.Count(c => c.Record &&
                        !(_lastSeen.TryGetValue(station + "_" + c.ChannelName, out var seen) && DateTime.UtcNow - seen > StaleThreshold));

                    // Not all channels have arrived yet -> don't write file yet.
                    if (bucket.Seen.Count < expected)
                        return;


                    // ================================
                    // WRITE MINI-SEED FILE FOR BUCKET
                    // ================================
                    string file =
                            $"{stream.StationName}_AllCh_" +
                            $"{bucketStartUtc:yyyyMMdd_HHmm}-{bucketEndUtc:HHmm}.mseed";

                    // Combined files are named <station>_AllCh_<yyyyMMdd_HHmm>-<HHmm>.mseed,
                    // sharing one file per station and bucket.
                    string fpath = Path.Combine(baseDir, file);

                    // Same new-file rule as per-channel mode, so the sidecar check uses the
                    // combined file name.
                    if (!File.Exists(fpath) || !IsRecordingForStation(stationKey))
                    {
                        AppLog.Info("Writing to file " + fpath);

                        if (currentSession?.DxmMeta != null)
                        {
                            // Build DXM filename (same base as MiniSEED but with .dxm extension)
                            string dxmFileName = Path.ChangeExtension(file, ".dxm");
                            string dxmFullPath = Path.Combine(baseDir, dxmFileName);

                            // Write once per file
                            if (!File.Exists(dxmFullPath))
                            {
                                AppLog.Info("Writing DXM file " + dxmFullPath);

                                if (SeedLinkSession.dxmRawByStation.ContainsKey(stream.StationName))
                                {
                                    File.WriteAllText(dxmFullPath, SeedLinkSession.dxmRawByStation[stream.StationName]);
                                }
                            }
                        }
                    }

                    using (var fs = new FileStream(
                        fpath,
                        FileMode.Append,
                        FileAccess.Write,
                        FileShare.None))
                    {
                        // Written grouped by channel, each channel's records in arrival order, not
                        // interleaved by time.
                        foreach (var chKV in bucket.ByChannel)
                        {
                            foreach (var raw in chKV.Value)
                                fs.Write(raw, 0, raw.Length);
                        }
                    }

                    // Done saving bucket → free memory
                    SetRecordingForStation(stationKey, true);
                    // Removing the bucket frees its bytes; the flag set just before marks the
                    // station as recording.
                    _buffers.Remove(bkey);
                }
            }
        }


        // SAVE SETTINGS to changes on General Settings + recording changes
        private void saveSettings(int _page)
        {
            // Opens the configuration dialog on page 1 (stations) or 2 (general) and, after OK,
            // applies only what changed: colours, theme, a full rebuild or resizing, and file
            // logging.
            var cfg = new NexusConfig(this);

            // Any other page number leaves the dialog on its own default page.
            if(_page == 1)
            {
                cfg.nexusPages.SelectedPage = cfg.pageStations;
            }
            else if(_page == 2)
            {
                cfg.nexusPages.SelectedPage = cfg.pageGeneral;
            }
            // Cleared before the dialog so only changes made during this dialog cause a rebuild.
            StreamsChanged = false;
            // Earlier values are kept so the code after OK can tell what the dialog changed.
            int prevChannelsInView = BackupSettings.ChannelsInView;
            string prevTheme = BackupSettings.AppScheme; // compare using your saved value
            bool prevLogging = BackupSettings.EnableLogging;

            if (cfg.ShowDialog(this) == DialogResult.OK)
            {
                // Colours are reloaded from the streams on every OK, before any rebuild reads
                // them.
                DisplaySettings.UpdateColors(StreamManager.Streams);

                // Apply theme if changed
                if (prevTheme != BackupSettings.AppScheme)
                {
                    // appSchemeName also loads the theme package, so it must run before the name
                    // is applied.
                    ThemeResolutionService.ApplicationThemeName = appSchemeName();
                }

                // Rebuild if STATIONS changed OR ChannelsInView changed
                if (StreamsChanged)
                {
                    // A rebuild also resizes the charts, so the ChannelsInView branch is only
                    // needed when the streams did not change.
                    RefreshStreamsUI();
                    StreamsChanged = false;
                }
                else if (prevChannelsInView != BackupSettings.ChannelsInView)
                {
                    // Only sizes and axis detail change; sessions keep running.
                    AdjustChartSizes();
                    ApplyResponsiveAxes();
                }
                // File logging is toggled only when the setting actually changed.
                if (prevLogging != BackupSettings.EnableLogging)
                {
                    AppLog.SetFileLoggingEnabled(BackupSettings.EnableLogging);
                    AppLog.Info("File logging {0} by user.", BackupSettings.EnableLogging ? "ENABLED" : "DISABLED");
                }

                // Refreshed at once instead of waiting for the next timer tick.
                UpdateStatusStrip();
                // Log (e.g., immediately after successful save in FormConfiguration)
                AppLog.Info("Loaded stations after saving configuration: {0} station(s).",
                            StreamManager.Streams != null ? StreamManager.Streams.Count : 0);
                // Optionally log a few key configuration values
                AppLog.Info("Loaded configuration after saving: Recording={0}, Split Interval={1}minutes, Path='{2}'",
                            BackupSettings.Enabled,  BackupSettings.SplitIntervalSeconds,
                            BackupSettings.BackupPath ?? "(not set)");

            }
        }
        /// <summary>
        /// Opens the configuration on the stations page.
        /// </summary>
        private void mnuStations_Click(object sender, EventArgs e)
        {
            saveSettings(1);
        }

        private void splitContainer1_Panel1_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Saves the dock layout first, stops the reconciler, and unsubscribes every record handler
        /// so records parsed during shutdown are not posted to a closing form; the sessions
        /// themselves are not stopped here.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Saved while every dock window still exists.
            SaveDockLayout();
            StopChannelReconciler();

            // sessions is only read here, so the loop does not change the collection it walks.
            foreach (var kv in sessions)
            {
                var stream = kv.Key;
                var session = kv.Value;

                if (_recordHandlers.TryGetValue(stream, out var handler))
                {
                    session.OnSeedRecordParsed -= handler;
                }
            }
        }

        private void numChannelsInView_ValueChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Opens FormConfiguration with the live charts and this form, then rebuilds everything if
        /// the dialog set StreamsChanged.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {

            // Pass charts so FormConfiguration can update BackupSettings AND live charts (optional)
            using (var dlg = new FormConfiguration(charts,this))
            {
                dlg.ShowDialog(this);
            }
            // StreamsChanged is reset after the rebuild so a later dialog starts clean.
            if (StreamsChanged == true)
            {
                RefreshStreamsUI();
                StreamsChanged = false;
            }
        }

        /// <summary>
        /// Shows the splash form modally and disposes it when closed.
        /// </summary>
        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            using (var aboutForm = new SplashForm())
            {
                aboutForm.ShowDialog(this);
            }
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Sets each visible chart's axis detail from its pixel height: below 80 px hides the Y
        /// labels and widens the plot, below 120 px and above show the Y axis, e.g. a 146 px chart
        /// takes the large branch.
        /// </summary>
        private void ApplyResponsiveAxes()
        {
            // Only visible charts matter
            var visibleCharts = flowLayoutPanelCharts.Controls.OfType<Chart>().Where(c => c.Visible).ToList();
            // Nothing to do while no chart is visible, for example before CreateChartsForStreams
            // runs.
            if (visibleCharts.Count == 0) return;

            // The LAST chart visually (bottom one)
            var lastChart = visibleCharts[visibleCharts.Count - 1];

            // Only charts in the panel are changed; each chart's first area is the one created as
            // "Main".
            foreach (var chart in visibleCharts)
            {
                var area = chart.ChartAreas[0];
                // Client height decides the branch, so margins do not count.
                int pxHeight = chart.ClientSize.Height;

                // TINY SIZE (< 80px)
                // → Hide most axis labels, but keep time (X) axis on & formatted
                if (pxHeight < 80)
                {
                    // The small rectangle drops the left room used by Y labels, since those labels
                    // are hidden.
                    area.InnerPlotPosition = setAreaPosition(areaSize.small);
                    // Hide Y labels
                    area.AxisY.LabelStyle.Enabled = false;
                    area.AxisY.MajorTickMark.Enabled = false;
                    area.AxisY.MajorGrid.Enabled = false;

                    // Time axis ON, formatted smaller
                    area.AxisX.LabelStyle.Enabled = true;
                    area.AxisX.LabelStyle.Enabled = true;
                    area.AxisX.IsLabelAutoFit = true;
                    area.AxisX.LabelAutoFitStyle = LabelAutoFitStyles.DecreaseFont;

                }
                // MEDIUM SIZE (80px - 120px)
                // → Show labels with auto-fit
                else if (pxHeight < 120)
                {
                    // Y labels and grid are turned back on when a chart grows out of the small
                    // branch.
                    area.InnerPlotPosition = setAreaPosition(areaSize.large);
                    // Y axis ON
                    area.AxisY.LabelStyle.Enabled = true;
                    area.AxisY.IsLabelAutoFit = true;
                    area.AxisY.LabelAutoFitStyle = LabelAutoFitStyles.DecreaseFont;
                    area.AxisY.MajorGrid.Enabled = true;

                    // Time axis ON
                    area.AxisX.LabelStyle.Enabled = true;
                    area.AxisX.LabelStyle.Enabled = true;
                    area.AxisX.IsLabelAutoFit = true;
                    area.AxisX.LabelAutoFitStyle = LabelAutoFitStyles.DecreaseFont;

                }
                // NORMAL / LARGE SIZE (120px+)
                else
                {
                    // Only Y settings are set here; the X settings from earlier calls stay as they
                    // were.
                    area.InnerPlotPosition = setAreaPosition(areaSize.large);
                    // Restore full detail
                    area.AxisY.LabelStyle.Enabled = true;
                    area.AxisY.IsLabelAutoFit = true;
                    area.AxisY.LabelAutoFitStyle = LabelAutoFitStyles.DecreaseFont;
                    area.AxisY.MajorGrid.Enabled = true;

                }
                // Vertical stations names at the right side
                foreach (Title t in chart.Titles)
                {
                    // Set again on every pass so the title stays on the right.
                    t.IsDockedInsideChartArea = false;
                    t.Docking = Docking.Right;
                    t.Alignment = ContentAlignment.MiddleCenter;
                    t.DockingOffset = 3;
                }
            }
        }

        /// <summary>
        /// Returns the inner plot rectangle in percent of the chart area; the default branch
        /// matches large.
        /// </summary>
        private ElementPosition setAreaPosition(areaSize _area)
        {
            switch (_area)
            {
                // Left 6% and top 5% leave room for Y labels and the title; width 92.5% and height
                // 80% leave room for X labels.
                case areaSize.large: return new ElementPosition(6, 5, 92.5f, 80);   
                case areaSize.medium: return new ElementPosition(6, 5, 92.5f, 80);
                // Starts at the left edge with 98.5% width because small charts hide the Y labels.
                case areaSize.small: return new ElementPosition(0, 0, 98.5f, 80);
                default: return new ElementPosition(6, 5, 92.5f, 80);
            }

        }

        // Docking show/hide toggle.
        private static bool IsWindowVisible(DockWindow w) => w != null && w.DockState != DockState.Hidden;

        /// <summary>
        /// Sets each View menu check from whether its tool window is not Hidden; returns early
        /// before the menu exists.
        /// </summary>
        private void UpdateViewMenuChecks()
        {
            if (mnuSeedLinkLog == null || mnuRecordingLog == null || mnuStatistics == null) return;
            // Set in try/finally so the flag is cleared even if a setter throws.
            _updatingViewMenu = true;
            try
            {
                mnuSeedLinkLog.IsChecked  = IsWindowVisible(_seedlinkLogWindow);
                mnuRecordingLog.IsChecked = IsWindowVisible(_recordingLogWindow);
                mnuStatistics.IsChecked   = IsWindowVisible(_statsWindow);
            }
            finally { _updatingViewMenu = false; }
        }

        /// <summary>
        /// Shows or hides the Application Log; ignored before the dock is built.
        /// </summary>
        private void ShowSeedLinkLog(bool show)
        {
            if (_seedlinkLogWindow == null) return;
            if (show) _seedlinkLogWindow.Show();
            else      _seedlinkLogWindow.Hide();
        }

        private void ShowRecordingLog(bool show)
        {
            if (_recordingLogWindow == null) return;
            if (show) _recordingLogWindow.Show();
            else      _recordingLogWindow.Hide();
        }

        private void ShowStatistics(bool show)
        {
            if (_statsWindow == null) return;
            if (show) _statsWindow.Show();
            else      _statsWindow.Hide();
        }

        /// <summary>
        /// Layout file in the application directory, read at startup and written on closing.
        /// </summary>
        private string DockLayoutFilePath => Path.Combine(dxHelper.Dir_NexusApp(), "dock-layout.xml");

        /// <summary>
        /// Builds the dock between the menu and the status strip: the charts document (with the
        /// loading label until the charts replace it), the Application Log, the Communication Log
        /// and the statistics tool windows; then joins the dock and View menu handlers and restores
        /// the saved layout. The window names are the keys of the saved layout.
        /// </summary>
        private void InitializeDockLayout()
        {
            // The dock fills whatever the menu and the status strip leave.
            _radDock = new RadDock { Name = "radDock", Dock = DockStyle.Fill };
            Controls.Add(_radDock);
            // Front of the z-order, so it is docked last and fills what the menu and strip leave.
            _radDock.BringToFront();
            mainContainer = _radDock.MainDocumentContainer;

            // CenterLabel measures against the charts panel because the label lives inside it.
            flowLayoutPanelCharts.Controls.Add(labelLoading);
            flowLayoutPanelCharts.Visible = true;
            _chartsDocument = new DocumentWindow { Name = "chartsDocument", Text = "Charts" };
            // The panel, set to fill in InitializeCharts, becomes the only content of the charts
            // document.
            _chartsDocument.Controls.Add(flowLayoutPanelCharts);
            _radDock.AddDocument(_chartsDocument);

            // The log box leaves its place in the form and fills its tool window; Visible is
            // needed because it starts hidden.
            textBoxConsole.Dock = DockStyle.Fill;
            textBoxConsole.Visible = true;
            _seedlinkLogWindow = new ToolWindow { Name = "seedlinkLogWindow", Text = "Application Log" };
            _seedlinkLogWindow.Controls.Add(textBoxConsole);
            _radDock.DockWindow(_seedlinkLogWindow, DockPosition.Bottom);

            richTextBoxConsole.Dock = DockStyle.Fill;
            richTextBoxConsole.Visible = true;
            _recordingLogWindow = new ToolWindow { Name = "recordingLogWindow", Text = "Communication Log" };
            _recordingLogWindow.Controls.Add(richTextBoxConsole);
            _radDock.DockWindow(_recordingLogWindow, DockPosition.Bottom);

            // The statistics go to SignalStatsDataForm; the designer's own grid stays off screen.
            signalStats.Visible = false;
            // UpdateLiveStats and FocusChannel cast _statsWindow back to SignalStatsDataForm, so
            // it must stay that type.
            _statsWindow = SignalStatsDataForm.InitializeActive();
            _statsWindow.Name = "statsWindow";
            ((SignalStatsDataForm)_statsWindow).signalStats.Dock = DockStyle.Fill;
            _radDock.DockWindow(_statsWindow, DockPosition.Right);

            // Subscribed before the layout is loaded; LoadDockLayout also calls
            // UpdateViewMenuChecks itself afterwards.
            _radDock.DockWindowClosing += RadDock_DockWindowClosing;
            _radDock.DockStateChanging += RadDock_DockStateChanging;
            _radDock.DockWindowClosed += RadDock_DockWindowClosed;
            _radDock.DockStateChanged += RadDock_DockStateChanged;
            mnuSeedLinkLog.ToggleStateChanged += mnuSeedLinkLog_ToggleStateChanged;
            mnuRecordingLog.ToggleStateChanged += mnuRecordingLog_ToggleStateChanged;
            mnuStatistics.ToggleStateChanged += mnuStatistics_ToggleStateChanged;

            // Applied before the load for the default layout and again inside LoadDockLayout for a
            // restored one.
            HardenChartsDocument();
            LoadDockLayout();
            UpdateViewMenuChecks();
        }
     

        /// <summary>Prevent the charts document from being closed/undocked/floated by the user.</summary>
        private void HardenChartsDocument()
        {
            // Nothing to do before the document exists or after it is disposed.
            if (_chartsDocument == null || _chartsDocument.IsDisposed) return;

            _chartsDocument.AllowedDockState = AllowedDockState.Docked;                  // no floating

            _chartsDocument.CloseAction = DockWindowCloseAction.Hide;                     // X hides instead of closing

            // Put the document in an otherwise empty host so no tabs appear.
            if (_docStrip == null || _docStrip.IsDisposed)
            {
                // Created once and reused; the hidden tab strip leaves no tab above the charts.
                _docStrip = new DocumentTabStrip();
                _docStrip.TabStripVisible = false;
                mainContainer.Controls.Add(_docStrip);
            }
            // Moves the document into that strip only when it sits elsewhere.
            if (_chartsDocument.Parent != _docStrip)
            {
                if (_chartsDocument.Parent != null) _chartsDocument.Parent.Controls.Remove(_chartsDocument);
                _docStrip.Controls.Add(_chartsDocument);
            }
            // Hides the tabs of every document strip in the container, including any a loaded
            // layout created.
            foreach (var ctl in mainContainer.Controls)
                if (ctl is DocumentTabStrip strip)
                    strip.TabStripVisible = false;

            // Brings the charts back if the layout left them in any state other than docked.
            if (_chartsDocument.DockState != DockState.Docked)
                _chartsDocument.Show();
        }

        /// <summary>Persist the current dock arrangement to disk.</summary>
        private void SaveDockLayout()
        {
            // Failures are logged and swallowed so closing continues.
            try
            {
                if (_radDock != null && !_radDock.IsDisposed)
                    _radDock.SaveToXml(DockLayoutFilePath);
            }
            catch (Exception ex)
            {
                AppendLog("Layout save failed: " + ex.Message);
            }
        }

        /// <summary>Restore a previously saved dock arrangement, if one exists.</summary>
        private void LoadDockLayout()
        {
            try
            {
                // Without a layout file the default arrangement built by InitializeDockLayout
                // stays.
                string path = DockLayoutFilePath;
                if (System.IO.File.Exists(path) && _radDock != null && !_radDock.IsDisposed)
                {
                    _radDock.LoadFromXml(path);
                    HardenChartsDocument();      // layout may have been saved after a harden; re-assert
                    UpdateViewMenuChecks();
                }
            }
            catch (Exception ex)
            {
                AppendLog("Layout load failed: " + ex.Message);
            }
        }

        // The charts document cannot be closed.
        private void RadDock_DockWindowClosing(object sender, DockWindowCancelEventArgs args)
        {
            // Cancels closing only for the charts document; tool windows close normally.
            if (args.NewWindow == _chartsDocument)
                args.Cancel = true;
        }

        // The charts document stays docked; tool windows never become tabbed documents.
        private void RadDock_DockStateChanging(object sender, DockStateChangingEventArgs args)
        {
            // The charts document may only be docked; the three tool windows may not become tabbed
            // documents.
            if (args.NewWindow == _chartsDocument && args.NewDockState != DockState.Docked)
                args.Cancel = true;

            // Other windows pass through unchanged.
            if (args.NewWindow == _seedlinkLogWindow || args.NewWindow == _recordingLogWindow || args.NewWindow == _statsWindow)
            {
                if (args.NewDockState == DockState.TabbedDocument)
                    args.Cancel = true;
            }
        }

        private void mnuSeedLinkLog_ToggleStateChanged(object sender, Telerik.WinControls.UI.StateChangedEventArgs e)
        {
            // Skipped while UpdateViewMenuChecks is writing the check marks.
            if (_updatingViewMenu) return;
            ShowSeedLinkLog(mnuSeedLinkLog.IsChecked);
        }

        private void mnuRecordingLog_ToggleStateChanged(object sender, Telerik.WinControls.UI.StateChangedEventArgs e)
        {
            if (_updatingViewMenu) return;
            ShowRecordingLog(mnuRecordingLog.IsChecked);
        }

        private void mnuStatistics_ToggleStateChanged(object sender, Telerik.WinControls.UI.StateChangedEventArgs e)
        {
            if (_updatingViewMenu) return;
            ShowStatistics(mnuStatistics.IsChecked);
        }

        private void RadDock_DockWindowClosed(object sender, DockWindowEventArgs args)
        {
            // Checks follow the tool windows after the user closes one from the dock.
            if (args.DockWindow == _seedlinkLogWindow || args.DockWindow == _recordingLogWindow || args.DockWindow == _statsWindow)
                UpdateViewMenuChecks();
        }

        private void RadDock_DockStateChanged(object sender, DockWindowEventArgs args)
        {
            if (args.DockWindow == _seedlinkLogWindow || args.DockWindow == _recordingLogWindow || args.DockWindow == _statsWindow)
                UpdateViewMenuChecks();
        }




        // Called whenever you get new stats for a channel
        public void UpdateLiveStats(string station, string channel, LiveChannelStats s)
        {
            ((SignalStatsDataForm)_statsWindow).UpdateLiveStats(station, channel, s);
        }

        /// <summary>Select the grid row for a station/channel (recorder statistics
        /// double-click -> the NEXUS stats grid).</summary>
        public void FocusChannel(string station, string channel)
        {
            ((SignalStatsDataForm)_statsWindow).FocusChannel(station, channel);
        }

        // Load Theme Scheme
        public string appSchemeName()
        {   
            // Maps the saved scheme name to a theme package, loads it from the embedded resources
            // and returns its theme name; an unknown or empty setting falls back to the light
            // theme.
            string str = BackupSettings.AppScheme;
            string schemeName=null;

            if (str == AppSchemeEnum.Light_Dorberen2024.ToString())
            {
                ThemeResolutionService.LoadPackageResource("SeedLinkGUI.Themes.Office2019Light.tssp");
                schemeName = "Office2019Light";
                
            }
            if (str == AppSchemeEnum.Gray_Dorberen2024.ToString())
            {
                ThemeResolutionService.LoadPackageResource("SeedLinkGUI.Themes.Office2019Gray.tssp");
                schemeName = "Office2019Gray";
            }
            if (str == AppSchemeEnum.Dark_Dorberen2024.ToString())
            {
                ThemeResolutionService.LoadPackageResource("SeedLinkGUI.Themes.Office2019Dark.tssp");
                schemeName = "Office2019Dark";
            }
            // Reached when none of the three names matched, including a null setting.
            if(string.IsNullOrEmpty(schemeName))
            {
                ThemeResolutionService.LoadPackageResource("SeedLinkGUI.Themes.Office2019Light.tssp");
                schemeName = "Office2019Light";
            }
            return schemeName;
        }
        // Init StatusStrip indicator
        private void InitStatusStripIndicator()
        {
            // Rebuilds the status strip from scratch; items appear left to right in the order
            // added, and the spring label pushes the clock to the far right.
            statusStrip1.Items.Clear();

            // LED swatch: LightVisualElement draws a LightColor onto a circle when DrawFill is on
            _ledStreaming = new LightVisualElement
            {
                MinSize = new Size(10, 10),
                Margin = new Padding(6, 0, 4, 0),
            };
            // Fill must be on and solid for the back colour to show as a flat disc.
            _ledStreaming.SetValue(LightVisualElement.DrawFillProperty, true);
            _ledStreaming.SetValue(LightVisualElement.GradientStyleProperty,
                                       Telerik.WinControls.GradientStyles.Solid);
            // default = red (stopped)
            _ledStreaming.SetValue(VisualElement.BackColorProperty, Color.LightCoral);
            statusStrip1.Items.Add(_ledStreaming);
            // No spring, so the indicator keeps its 10 × 10 minimum size.
            statusStrip1.SetSpring(_ledStreaming, false);

            // Starting texts are replaced on the first UpdateStatusStrip call below.
            _lblStreaming = MakeLabel("Stopped");
            statusStrip1.Items.Add(_lblStreaming);

            statusStrip1.Items.Add(MakeSeparator());
            _lblConn = MakeLabel("Connected: 0/0");
            _lblChannels = MakeLabel("Channels: 0");
            _lblRec = MakeLabel("Recording: OFF");
            _lblDrop = MakeLabel("Drop: —");
            _lblDisk = MakeLabel("Disk: (not set)");
            _lblClock = MakeLabel(DateTime.Now.ToString("HH:mm:ss"));

            statusStrip1.Items.Add(_lblConn);
            statusStrip1.Items.Add(MakeSeparator());
            statusStrip1.Items.Add(_lblChannels);
            statusStrip1.Items.Add(MakeSeparator());
            statusStrip1.Items.Add(_lblRec);
            statusStrip1.Items.Add(MakeSeparator());
            statusStrip1.Items.Add(_lblDrop);
            statusStrip1.Items.Add(MakeSeparator());
            statusStrip1.Items.Add(_lblDisk);

            // "spring" right: an empty label that stretches
            _springRight = new RadLabelElement { Text = string.Empty };
            // Only this element gets spring, so it alone takes the spare width.
            statusStrip1.Items.Add(_springRight);
            statusStrip1.SetSpring(_springRight, true);
            statusStrip1.Items.Add(_lblClock);
            statusStrip1.SetSpring(_lblClock, false);

            // The timer is created once; calling this again only restarts it.
            if (_statusTimer == null)
            {
                _statusTimer = new Timer { Interval = 1000 };
                _statusTimer.Tick += (s, e) => UpdateStatusStrip();
            }
            _statusTimer.Start();

            // Fills the labels at once instead of after the first second.
            UpdateStatusStrip();
        }
        /// <summary>
        /// Label with 4 px on each side.
        /// </summary>
        private static RadLabelElement MakeLabel(string text)
        {
            var l = new RadLabelElement { Text = text };
            l.Margin = new Padding(4, 0, 4, 0);
            return l;
        }

        /// <summary>
        /// A 1 × 16 px gray bar between status items.
        /// </summary>
        private static LightVisualElement MakeSeparator()
        {
            // thin coloured divider between status items
            var sep = new LightVisualElement
            {
                MinSize = new Size(1, 16),
                Margin = new Padding(6, 0, 6, 0),
            };
            sep.SetValue(LightVisualElement.DrawFillProperty, true);
            sep.SetValue(LightVisualElement.GradientStyleProperty,
                                             Telerik.WinControls.GradientStyles.Solid);
            sep.SetValue(VisualElement.BackColorProperty, Color.Gray);
            return sep;
        }

        private void UpdateStatusStrip()
        {
            // Example: 3 stations, 2 alive with 4 and 3 channels give "Connected: 2/3" and
            // "Channels: 7".
            int total = StreamManager.Streams?.Count ?? 0;
            int alive = CountAliveStations();
            int live = CountLiveChannels();

            // Refresh tracking states first
            UpdateStationStates();   // logs changes Connected/Disconnected

            // The indicator and the LIVE text need only one alive station.
            bool anyAlive = alive > 0;
            // LED colour
            _ledStreaming.SetValue(VisualElement.BackColorProperty,
                    anyAlive ? Color.MediumSeaGreen : Color.LightCoral);
            
            _lblStreaming.Text = anyAlive ? "LIVE" : "Stopped";

            // Connected X/Y with color cue
            _lblConn.Text = $"Connected: {alive}/{total}";
            // Black only when no station is configured or every station is connected.
            if (total == 0 || alive == total)
                _lblConn.ForeColor = Color.Black;
            else if(alive == 0)
                _lblConn.ForeColor = Color.Red;
            else
                _lblConn.ForeColor = Color.Red;


            // Channels
            _lblChannels.Text = $"Channels: {live}";

            // Recording
            bool recOn = BackupSettings.Enabled;
            // The number of channels marked Record across all saved stations is appended, e.g. 2
            // stations × 3 give "Recording: ON (6)".
            string recText = "ON";
            if (recOn)
            {
                // Stations that are not streaming still add their channels.
                int recChans = BackupSettings.Stations
                    .SelectMany(s => s.Channels).Count(c => c.Record);
                recText += $" ({recChans})";
            }
            _lblRec.Text = "Recording: " + (recOn ? recText : "OFF");

            // Drop %
            if (_dropPercent.HasValue)
                _lblDrop.Text = $"Drop: {_dropPercent.Value:0.0}%";
            else
                _lblDrop.Text = "Drop: —";

            // Disk
            string path = BackupSettings.BackupPath;
            // Shows the configured path itself, not free space.
            _lblDisk.Text = "Disk: " + (!string.IsNullOrEmpty(path) ? path : "(not set)");

            // Clock
            _lblClock.Text = DateTime.Now.ToString("HH:mm:ss");
        }

        // How many stations have at least one LIVE channel?
        private int CountAliveStations()
        {
            // A station is alive when any of its channels was heard within 4 seconds.
            if (StreamManager.Streams == null || StreamManager.Streams.Count == 0)
                return 0;

            int alive = 0;
            var now = DateTime.UtcNow;

            for (int i = 0; i < StreamManager.Streams.Count; i++)
            {
                var st = StreamManager.Streams[i];
                if (IsStationAlive(st.StationName, now))
                    alive++;
            }
            return alive;
        }

        // Total live channels = sum of channel counts for ALIVE stations
        private int CountLiveChannels()
        {
            // The configured counts of alive stations are summed, so a station with 4 configured
            // channels adds 4 even if only one is delivering; negatives count as 0.
            if (StreamManager.Streams == null) return 0;

            var now = DateTime.UtcNow;
            int total = 0;

            for (int i = 0; i < StreamManager.Streams.Count; i++)
            {
                var st = StreamManager.Streams[i];
                if (IsStationAlive(st.StationName, now))
                    total += Math.Max(0, st.ChannelCount);
            }
            return total;
        }

        // Station is live if ANY of its channels delivered data within _recentThreshold
        private bool IsStationAlive(string stationName, DateTime nowUtc)
        {
            // Null or empty names are never alive.
            if (string.IsNullOrEmpty(stationName)) return false;

            // Only keys C01 to C16 are checked; a channel numbered above 16 does not make its
            // station alive.
            for (int ch = 1; ch <= 16; ch++)
            {
                string key = stationName + "_" + "C" + ch.ToString("00");
                if (_lastSeen.TryGetValue(key, out var last))
                {
                    if (nowUtc - last <= _recentThreshold)
                        return true;
                }
            }
            return false;
        }
        // Once per second we inspect stations and log only on state change
        private void UpdateStationStates()
        {
            // Logs each station's first state once, then only changes between connected and
            // disconnected.
            if (StreamManager.Streams == null || StreamManager.Streams.Count == 0)
                return;

            var now = DateTime.UtcNow;

            for (int i = 0; i < StreamManager.Streams.Count; i++)
            {
                var st = StreamManager.Streams[i];
                bool aliveNow = IsStationAlive(st.StationName, now);

                // A station already known logs only when its state differs.
                if (_stationAliveState.TryGetValue(st.StationName, out bool prev))
                {
                    if (prev != aliveNow)
                    {
                        // State changed → log once
                        if (aliveNow)
                            AppLog.Info("[Station] " + st.StationName + " Connected");
                        else
                            AppLog.Warn("[Station] " + st.StationName + " Disconnected");

                        _stationAliveState[st.StationName] = aliveNow;
                    }
                    // no change → no log (prevents spam)
                }
                else
                {
                    // First observation → initialize, log “initial state”
                    _stationAliveState[st.StationName] = aliveNow;
                    // First sight of a station logs its initial state, whether connected or not.
                    AppLog.Info("[Station] " + st.StationName + " initial state = "
                                + (aliveNow ? "Connected" : "Disconnected"));
                }
            }
        }
        /// <summary>
        /// Ensures ChannelColors has an entry for every channel of the station,
        /// using DisplaySettings._palette. If overwriteExisting=false, existing
        /// entries are preserved and only missing ones are added.
        /// </summary>
        public void SetColorsFromPalette(StreamInfo stream, bool overwriteExisting = false)
        {
            // Example: a 5-colour palette gives C07 (i = 6) palette[1]; after lowering the count
            // to 3, C04 and above are removed.
            if (stream == null) return;
            if (stream.ChannelColors == null)
                stream.ChannelColors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // add (or overwrite) colors for channels 1..ChannelCount
            for (int i = 0; i < Math.Max(0, stream.ChannelCount); i++)
            {
                // A missing or unparseable colour is replaced even when overwriteExisting is
                // false.
                string ch = "C" + (i + 1).ToString("D2");
                if (overwriteExisting || !stream.ChannelColors.TryGetValue(ch, out var existingHtml)
                    || !IsValidHtmlColor(existingHtml))
                {
                    // Colours cycle through the palette by channel index; with no palette every
                    // channel is blue.
                    var c = (DisplaySettings._palette != null && DisplaySettings._palette.Length > 0)
                        ? DisplaySettings._palette[i % DisplaySettings._palette.Length]
                        : Color.Blue;

                    stream.ChannelColors[ch] = ColorTranslator.ToHtml(c);
                }
            }

            // (optional) remove colors beyond max channel count (because of number of channels changed)
            foreach (var key in stream.ChannelColors.Keys.ToList())
            {
                // Only keys shaped C plus two digits are checked, so "C00" and keys above the
                // count are removed and other keys are left alone.
                if (key.Length == 3 && key[0] == 'C' && int.TryParse(key.Substring(1), out int idx))
                {
                    if (idx < 1 || idx > stream.ChannelCount)
                        stream.ChannelColors.Remove(key);
                }
            }
        }

        private static bool IsValidHtmlColor(string html)
        {
            // Whitespace or text that FromHtml rejects counts as invalid.
            if (string.IsNullOrWhiteSpace(html)) return false;
            try { ColorTranslator.FromHtml(html); return true; }
            catch { return false; }
        }

    #region Client Start/Stop/Unregister
        private void StartClient()
        {
            // Set before connecting, mirroring StopClient.
            _clientDesired = true;

            // Every configured station starts unflagged, so the first write of this run logs its
            // file path.
            _recStateByStation.Clear();
            foreach (var st in StreamManager.Streams)
                _recStateByStation[st.StationName] = false;

            AppLog.Info("Client START requested: {0} station(s).",
                        StreamManager.Streams != null ? StreamManager.Streams.Count : 0);

            // Only streams without a session are connected; charts are not rebuilt.
            ConnectAllStreams();
            StartChannelReconciler();

            UpdateStatusStrip();
        }
        private void StopClient()
        {
            // Cleared before any session is stopped.
            _clientDesired = false;

            AppLog.Info("Client STOP requested.");
            StopChannelReconciler();   // keep this – stops the timer-driven count reconcile

            // Each session is unsubscribed and stopped with its own try, so one failure does not
            // stop the rest.
            foreach (var kv in sessions)
            {
                var stream = kv.Key;
                var session = kv.Value;

                if (_recordHandlers.TryGetValue(stream, out var handler))
                {
                    try { session.OnSeedRecordParsed -= handler; } catch { }
                }

                // Exceptions from Stop are swallowed.
                try { session.Stop(); } catch { }
            }

            // Both registries are emptied so StartClient creates fresh sessions.
            sessions.Clear();
            _recordHandlers.Clear();

            foreach (var st in StreamManager.Streams)
                _recStateByStation[st.StationName] = false;

            UpdateStatusStrip();
        }

        /// <summary>
        /// Menu actions map directly onto StartClient and StopClient.
        /// </summary>
        private void mnuStartClient_Click(object sender, EventArgs e) => StartClient();
        private void mnuStopClient_Click(object sender, EventArgs e) => StopClient();
        /// <summary>
        /// Asks for confirmation, then shows the registration form again; if the license is not
        /// valid afterwards the application exits.
        /// </summary>
        private void mnuUnregister_Click(object sender, EventArgs e)
        {
            //Show a question to the user if he really likes to delete his licensekey
            if(RadMessageBox.Show(@"Are you shure that you want to unregister this copy of your software?"+"\n" + @"After that this copy of the program will not be active,"+ "\n"+ @"but you can transfer your licence on another PC.",
                "Info", MessageBoxButtons.YesNo, RadMessageIcon.Info) == DialogResult.No)
                return;

            //Show the registration form and if the application is registered successfully then
            //read again the licencefile
            TLLIntegration.tlli.ShowRegistrationForm(this, "Authorization", "", null, false);
            // Runs whatever the registration form returned.
            if (!TLLIntegration.tlli.IsLicenseValid())
                Application.Exit();

        }
    #endregion Client Start/Stop/Unregister

        #region Help
        private void mnuAbout_Click(object sender, EventArgs e)
        {
            #region Show About box
            // Modeless window, so the main form stays usable while it is open.
            var aboutBox = new SplashForm
            {
                FormBorderStyle = FormBorderStyle.FixedToolWindow,
                Text = "About",
            };
            // The loading text is for startup and is hidden here.
            aboutBox.lblLoading.Visible = false;

            // Same splash, opened from the menu: closable at any time.
            aboutBox.EnableClosing();
            aboutBox.Show(this);
            #endregion Show About box
        }
        #endregion Help
        #region File Menu
        /// <summary>
        /// Opens the configuration on the general page.
        /// </summary>
        private void mnuGeneral_Click(object sender, EventArgs e) => saveSettings(2);
        #endregion File Menu

        // Key of a combined-recording bucket: station + bucket start time
        private struct BucketKey : IEquatable<BucketKey>
        {
            /// <summary>
            /// Identifies a combined-recording bucket: station name plus UTC bucket start.
            /// </summary>
            public readonly string Station;
            public readonly DateTime BucketStartUtc;

            public BucketKey(string station, DateTime bucketStartUtc)
            {
                Station = station;
                BucketStartUtc = bucketStartUtc;
            }

            /// <summary>
            /// Equal only when both the station name and the start time match.
            /// </summary>
            public bool Equals(BucketKey other)
            {
                // The static string.Equals used here is ordinal and case-sensitive.
                if (string.Equals(Station, other.Station))
                    return BucketStartUtc.Equals(other.BucketStartUtc);
                return false;
            }

            public override bool Equals(object obj)
            {
                if (obj is BucketKey other)
                    return Equals(other);
                return false;
            }

            /// <summary>
            /// Combines both fields with the 17/23 pattern; a null station adds 0.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    // unchecked lets the multiply wrap on overflow instead of throwing.
                    int hash = 17;
                    hash = hash * 23 + (Station?.GetHashCode() ?? 0);
                    hash = hash * 23 + BucketStartUtc.GetHashCode();
                    return hash;
                }
            }
        }

        // Raw records collected per channel for one bucket
        private sealed class BucketBuffer
        {
            /// <summary>
            /// Raw records per channel name, each list in arrival order; the combined writer emits
            /// them grouped by channel.
            /// </summary>
            public Dictionary<string, List<byte[]>> ByChannel = new Dictionary<string, List<byte[]>>();
            /// <summary>
            /// Distinct channel names seen in this bucket, compared case-sensitively; its count is
            /// checked against the expected channel count.
            /// </summary>
            public HashSet<string> Seen = new HashSet<string>();
        }
    }
}
