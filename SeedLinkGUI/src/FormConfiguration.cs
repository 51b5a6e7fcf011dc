/*
 * Edits three groups of settings: the stream list in StreamManager.Streams, which is written to
 * streams.json, the per-channel chart colors in DisplaySettings, and the recording options in
 * BackupSettings, which are shown as a checkable tree of stations and channels. The constructor
 * loads the streams and builds the Streams and Display tabs. The Load event then reads
 * BackupSettings, builds a working copy of the station settings in backupSettingsManager, and
 * fills the tree. Tree checks write straight into the settings objects held in each node's Tag.
 * Adding a stream, deleting one, or editing one so that it changes sets the parent's
 * StreamsChanged flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Newtonsoft.Json;

namespace SeedLinkGUI
{
    public partial class FormConfiguration : Form
    {
        /// <summary>
        /// Keyed as "Station_Cnn", for example "ABC_C01", the same keys PopulateDisplayTab builds,
        /// so a color pick can find and recolor that channel's live chart.
        /// </summary>
        private readonly Dictionary<string, Chart> _charts;
        private readonly Form1 _parent;

        /// <summary>
        /// Working copy of the station and channel recording flags that the tree view edits; it is
        /// filled in FormConfiguration_Load and copied into BackupSettings.Stations on save.
        /// </summary>
        private BackupSettingsManager backupSettingsManager = new BackupSettingsManager();

        public FormConfiguration(Dictionary<string, Chart> charts, Form1 parent)
        {
            InitializeComponent();
            SetupStreamsTab();    // will LoadStreams() internally
            PopulateDisplayTab(); // uses StreamManager.Streams
            // This is assigned after the color buttons are built, but their click handlers read
            // _charts only when clicked, and by then it is set.
            _charts = charts;
            _parent = parent;

            treeViewStations.AfterCheck += TreeViewStations_AfterCheck;
        }

        /// <summary>
        /// For each stream it adds a label and a "..." color button per channel; because the panel
        /// flows top-down without wrapping, the label and button pairs stack vertically. A stream
        /// "ABC" with 3 channels gives keys ABC_C01, ABC_C02 and ABC_C03, and each button starts
        /// with DisplaySettings' color for its key.
        /// </summary>
        private void PopulateDisplayTab()
        {
            flowLayoutPanelDisplay.Controls.Clear();

            foreach (var stream in StreamManager.Streams)
            {
                for (int i = 0; i < stream.ChannelCount; i++)
                {
                    // D2 pads to two digits: i = 0 gives "C01", i = 11 gives "C12", and a
                    // hundredth channel would give "C100".
                    string label = $"C{(i + 1):D2}";
                    string key = $"{stream.StationName}_{label}";

                    var lbl = new Label
                    {
                        Text = $"{stream.StationName} – {label}",
                        AutoSize = true,
                        Margin = new Padding(5, 8, 5, 5)
                    };

                    var btn = new Button
                    {
                        Text = "...",
                        Width = 30,
                        Height = 23,
                        BackColor = DisplaySettings.GetColor(key),
                        Margin = new Padding(5)
                    };

                    // The btn and key variables are declared inside the loop, so each handler
                    // captures its own button and key. Cancelling the dialog changes nothing; OK
                    // updates the button, the stored setting and, when a chart exists for the key,
                    // its live series.
                    btn.Click += (s, e) =>
                    {
                        using (var dlg = new ColorDialog())
                        {
                            if (dlg.ShowDialog() == DialogResult.OK)
                            {
                                btn.BackColor = dlg.Color;
                                DisplaySettings.SetColor(key, dlg.Color);

                                if (_charts.TryGetValue(key, out var chart))
                                {
                                    chart.Series["LiveData"].Color = dlg.Color;
                                }
                            }
                        }
                    };

                    flowLayoutPanelDisplay.Controls.Add(lbl);
                    flowLayoutPanelDisplay.Controls.Add(btn);
                }
            }
        }

        /// <summary>
        /// The three columns match the order in which PopulateListView adds the subitems: name, IP
        /// address, then channel count.
        /// </summary>
        private void SetupStreamsTab()
        {
            listViewStreams.View = View.Details;
            listViewStreams.FullRowSelect = true;
            listViewStreams.GridLines = true;
            listViewStreams.Columns.Add("Station", 100);
            listViewStreams.Columns.Add("IP Address", 150);
            listViewStreams.Columns.Add("Channels", 80);

            LoadStreams();
            PopulateListView();
        }

        /// <summary>
        /// The relative path resolves against the process's current directory. When the file is
        /// missing, StreamManager.Streams is left as it was, and a file holding JSON null yields an
        /// empty list rather than null.
        /// </summary>
        private void LoadStreams()
        {
            if (File.Exists("streams.json"))
                StreamManager.Streams =
                    JsonConvert.DeserializeObject<List<StreamInfo>>(File.ReadAllText("streams.json"))
                    ?? new List<StreamInfo>();
        }

        /// <summary>
        /// Overwrites streams.json with the whole current list, indented.
        /// </summary>
        private void SaveStreams()
        {
            string json = JsonConvert.SerializeObject(StreamManager.Streams, Formatting.Indented);
            File.WriteAllText("streams.json", json);
        }

        /// <summary>
        /// EndUpdate sits in finally so that redrawing resumes even if building a row throws. Null
        /// entries are skipped. Each row's Tag holds the StreamInfo instance itself, which is what
        /// the edit and delete handlers read.
        /// </summary>
        private void PopulateListView()
        {
            listViewStreams.BeginUpdate();
            try
            {
                listViewStreams.Items.Clear();
                foreach (var s in StreamManager.Streams)
                {
                    if (s == null) continue;
                    var item = new ListViewItem(s.StationName);
                    item.SubItems.Add(s.IpAddress);
                    item.SubItems.Add(s.ChannelCount.ToString());
                    item.Tag = s;
                    listViewStreams.Items.Add(item);
                }
            }
            finally
            {
                listViewStreams.EndUpdate();
            }
        }

        private void buttonEditStream_Click(object sender, EventArgs e)
        {
            if (listViewStreams.SelectedItems.Count == 0) return;

            int index = listViewStreams.SelectedItems[0].Index;
            StreamInfo selected = StreamManager.Streams[index];

            using (var form = new FormAddStream(StreamManager.Streams, selected))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    StreamManager.Streams[index] = form.NewStream;
                    PopulateListView();
                    SaveStreams();
                }
            }
        }

       

        /// <summary>
        /// The dialog gets the current list and null for a new stream. Only on OK is the stream
        /// appended, the list redrawn, streams.json rewritten and the parent flagged.
        /// </summary>
        private void btn_AddStream_Click(object sender, EventArgs e)
        {
            using (var form = new FormAddStream(StreamManager.Streams, null))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    StreamManager.Streams.Add(form.NewStream);
                    PopulateListView();
                    SaveStreams();
                    _parent.StreamsChanged = true;
                }
            }
        }

        /// <summary>
        /// This relies on the three-subitem layout built by PopulateListView; subitem 0 is the
        /// item's own text.
        /// </summary>
        private void RefreshListViewRow(ListViewItem item, StreamInfo s)
        {
            item.SubItems[0].Text = s.StationName;
            item.SubItems[1].Text = s.IpAddress;
            item.SubItems[2].Text = s.ChannelCount.ToString();
        }


        /// <summary>
        /// The dialog edits a clone, so cancelling leaves the StreamInfo in the list untouched. On
        /// OK, CopyFrom writes the clone back into the same instance, so the row's Tag and any
        /// other references stay valid. This happens only when the name, IP address or channel
        /// count differs; if those three match, any other edits made to the copy are dropped.
        /// </summary>
        private void btn_EditStream_Click(object sender, EventArgs e)
        {
            if (listViewStreams.SelectedItems.Count == 0)
            {
                MessageBox.Show("Select a stream to edit.", "Edit Stream", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var lvi = listViewStreams.SelectedItems[0];
            var original = (StreamInfo)lvi.Tag;              // canonical instance
            var workingCopy = original.Clone();             // <-- edit a copy

            using (var form = new FormAddStream(StreamManager.Streams, workingCopy))
            {
                form.Text = "Edit Stream";
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    // The comparison is ordinal, so renaming "abc" to "ABC" counts as a change.
                    bool nameChanged = !string.Equals(original.StationName, workingCopy.StationName, StringComparison.Ordinal);
                    bool ipChanged = !string.Equals(original.IpAddress, workingCopy.IpAddress, StringComparison.Ordinal);
                    bool chanChanged = original.ChannelCount != workingCopy.ChannelCount;

                    if (nameChanged || ipChanged || chanChanged)
                    {
                        original.CopyFrom(workingCopy);
                        StreamManager.Save();                  // persist

                        RefreshListViewRow(lvi, original);     // update ListView row in-place
                        _parent.StreamsChanged = true;
                    }
                }
            }
        }



        /// <summary>
        /// Copies every color in DisplaySettings into the ChannelColors of the matching stream,
        /// then saves. The station part must match StationName exactly, case included, and the
        /// first match wins. Keys whose station has no stream are ignored.
        /// </summary>
        private void btn_SaveDisplay_Click(object sender, EventArgs e)
        {
            foreach (var kvp in DisplaySettings.AllColors)
            {
                // Split “StationName_C01” into parts
                string[] parts = kvp.Key.Split('_');
                // A station name that contains an underscore makes the split longer, for example
                // "AB_CD_C01" gives three parts, so that color is not saved.
                if (parts.Length != 2) continue;

                string station = parts[0];
                string channelName = parts[1];

                // Look up the StreamInfo in StreamManager.Streams
                var targetStream = StreamManager.Streams
                    .FirstOrDefault(s => s.StationName == station);
                if (targetStream != null)
                {
                    // Ensure the ChannelColors dictionary exists
                    if (targetStream.ChannelColors == null)
                        targetStream.ChannelColors = new Dictionary<string, string>();

                    // Store as HTML-style “#RRGGBB”
                    targetStream.ChannelColors[channelName] =
                        ColorTranslator.ToHtml(kvp.Value);
                }
            }

            // Persist back to streams.json
            StreamManager.Save();

            MessageBox.Show("Stream colors saved to streams.json",
                "Saved",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }


        /// <summary>
        /// SaveBackupSettings runs first and saves the tree checks. An empty folder only shows a
        /// notice and does not stop the save. The form fields are then copied in, the settings are
        /// saved a second time, and the dialog closes with OK.
        /// </summary>
        private void btn_SaveBackup_Click(object sender, EventArgs e)
        {
            SaveBackupSettings();

            if (string.IsNullOrWhiteSpace(txtBackupPath.Text))
            {
                MessageBox.Show("Please select Folder for Backup", "Folder Not Selected", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            BackupSettings.Enabled = chkEnableRecording.Checked;
            BackupSettings.BackupPath = txtBackupPath.Text;
            // The control's range of 1 to 3600 keeps this cast within int.
            BackupSettings.SplitIntervalSeconds = (int)numSplitSeconds.Value;
            BackupSettings.Stations = backupSettingsManager.Stations;

            BackupSettings.Save();

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Walks only two levels and skips any node whose Tag is not the expected type. It then
        /// points BackupSettings.Stations at the manager's list itself, replacing the list loaded
        /// from settings.
        /// </summary>
        private void SaveBackupSettings()
        {
            foreach (TreeNode stationNode in treeViewStations.Nodes)
            {
                if (stationNode.Tag is StationSettings station)
                {
                    station.Combined = stationNode.Checked;   // <-- write back

                    foreach (TreeNode channelNode in stationNode.Nodes)
                    {
                        if (channelNode.Tag is ChannelSettings channel)
                        {
                            channel.Record = channelNode.Checked;  // <-- write back
                        }
                    }
                }
            }

            // Save the updated settings to the manager and file
            BackupSettings.Stations = backupSettingsManager.Stations;
            BackupSettings.Save();
        }

        /// <summary>
        /// Both the text box and BackupSettings.BackupPath change at once; cancelling the dialog
        /// leaves both as they were.
        /// </summary>
        private void btn_Browse_Backup_Click(object sender, EventArgs e)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = "Select a folder for MiniSEED recording";
                dialog.ShowNewFolderButton = true;

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    txtBackupPath.Text = dialog.SelectedPath;
                    BackupSettings.BackupPath = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// The caption depends on Combined, so the AfterCheck handler rebuilds it whenever the
        /// station box is toggled.
        /// </summary>
        private static string CaptionForStation(StationSettings st)
        {
            return st.Combined
                ? $"{st.StationName}  [Selected channels are combined in single miniseed file.]"
                : $"{st.StationName}  [The station channels are saved as separate miniseed files.]";
        }

        private static string CaptionForChannel(ChannelSettings ch)
        {
            return ch.Record
                ? $"{ch.ChannelName}  [Record]"
                : $"{ch.ChannelName}  [Skip]";
        }

        /// <summary>
        /// WinForms reports Checked changes made from code with TreeViewAction.Unknown, and mouse
        /// or keyboard checks with another action. Only the clicked node is updated; checking a
        /// station does not check or uncheck its channels.
        /// </summary>
        private void TreeViewStations_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Ignore programmatic changes to avoid callback re-entry
            if (e.Action == TreeViewAction.Unknown) return;

            if (e.Node.Tag is StationSettings st)
            {
                st.Combined = e.Node.Checked;                  // sync immediately
                e.Node.Text = CaptionForStation(st);           // <-- refresh caption
            }
            else if (e.Node.Tag is ChannelSettings ch)
            {
                ch.Record = e.Node.Checked;                    // sync immediately
                e.Node.Text = CaptionForChannel(ch);           // <-- refresh caption
            }
        }

        /// <summary>
        /// Values go from BackupSettings into the controls, then into the working station list,
        /// then into the tree; PopulateBackupTreeView needs backupSettingsManager.Stations filled
        /// first.
        /// </summary>
        private void FormConfiguration_Load(object sender, EventArgs e)
        {

            BackupSettings.Load();

            chkEnableRecording.Checked = BackupSettings.Enabled;
            txtBackupPath.Text = BackupSettings.BackupPath;
            // SplitIntervalSeconds must lie between 1 and 3600; NumericUpDown throws when Value is
            // set outside Minimum and Maximum.
            numSplitSeconds.Value = BackupSettings.SplitIntervalSeconds;

            if (BackupSettings.Stations.Any())
            {
                // The JSON round trip makes deep copies, so tree edits do not touch the objects in
                // BackupSettings until a save assigns the manager's list.
                backupSettingsManager.Stations = BackupSettings.Stations
                    .Select(s => JsonConvert.DeserializeObject<StationSettings>(JsonConvert.SerializeObject(s)))
                    .ToList();

                // ensure every stream/station exists in the manager view
                var have = new HashSet<string>(backupSettingsManager.Stations.Select(s => s.StationName), StringComparer.OrdinalIgnoreCase);
                // Names are matched ignoring case. A stream with no saved settings is added with
                // separate files and every channel set to Skip. Saved stations whose stream is
                // gone are kept, and the channel lists of existing stations are not checked
                // against ChannelCount.
                foreach (var st in StreamManager.Streams)
                {
                    if (!have.Contains(st.StationName))
                    {
                        var sset = new StationSettings { StationName = st.StationName, Combined = false };
                        for (int i = 0; i < st.ChannelCount; i++)
                            sset.Channels.Add(new ChannelSettings { ChannelName = $"C{(i + 1):D2}", Record = false });
                        backupSettingsManager.Stations.Add(sset);
                    }
                }
            }
            else
            {
                // With no saved stations, the manager builds its list from the current streams.
                backupSettingsManager.LoadFromCurrentStreams(StreamManager.Streams);
            }

            PopulateBackupTreeView();
        }

        /// <summary>
        /// Setting Checked while a node is being built, before it is in the tree, keeps it in line
        /// with the settings.
        /// </summary>
        private void PopulateBackupTreeView()
        {
            treeViewStations.Nodes.Clear();

            foreach (var station in backupSettingsManager.Stations)
            {
                var stationNode = new TreeNode(CaptionForStation(station))
                {
                    Checked = station.Combined,
                    Tag = station
                };

                foreach (var channel in station.Channels)
                {
                    var channelNode = new TreeNode(CaptionForChannel(channel))
                    {
                        Checked = channel.Record,
                        Tag = channel
                    };
                    stationNode.Nodes.Add(channelNode);
                }

                treeViewStations.Nodes.Add(stationNode);
                stationNode.Expand();
            }

        }

        /// <summary>
        /// Removal matches on station name ignoring case, so every stream, backup entry and working
        /// entry with that name goes, not only the selected instance. Each store is saved before
        /// both views are redrawn. The Display tab is not rebuilt here.
        /// </summary>
        private void btnDeleteStream_Click(object sender, EventArgs e)
        {
            if (listViewStreams.SelectedItems.Count == 0)
                return;

            // 1) Pull the selected StreamInfo out of the Tag
            StreamInfo toDelete = (StreamInfo)listViewStreams.SelectedItems[0].Tag;
            string stationName = toDelete.StationName;

            // 2) Confirm with the user
            var confirm = MessageBox.Show(
                $"Are you sure you want to delete station “{stationName}”?",
                "Confirm Delete",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning
            );
            if (confirm != DialogResult.Yes)
                return;

            // 3) Remove from the “Streams” list (StreamManager.Streams)
            StreamManager.Streams.RemoveAll(s =>
                string.Equals(s.StationName, stationName, StringComparison.OrdinalIgnoreCase)
            );
            SaveStreams();
            // 4) Remove from BackupSettings.Stations (the recording settings)
            //    In case that station was also defined there.
            BackupSettings.Stations.RemoveAll(s =>
                string.Equals(s.StationName, stationName, StringComparison.OrdinalIgnoreCase)
            );
            BackupSettings.Save();
            // 5) Also remove from the in-memory backupSettingsManager list
            backupSettingsManager.Stations.RemoveAll(s =>
                string.Equals(s.StationName, stationName, StringComparison.OrdinalIgnoreCase)
            );

            // 6) Refresh both ListView and TreeView
            PopulateListView();
            PopulateBackupTreeView();

            // 7) Mark Streams as changed so the next “Refresh” re-populates DisplayTab, etc.
            _parent.StreamsChanged = true;
        }

    }
}
