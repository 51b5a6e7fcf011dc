using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Newtonsoft.Json;
using Telerik.WinControls.UI;
using Xunit;

namespace SeedLinkGUI.Tests
{
    /// <summary>Station Settings, General Settings and FormConfiguration (jobs 12, 13, 16).</summary>
    public class SettingsTests
    {
        private static PropertyGridItem Item(RadPropertyGrid grid, string name) => grid.Items.Single(i => i.Name == name);

        /// <summary>
        /// Single throws if no toolbar tooltip, or more than one, starts with the given text.
        /// </summary>
        private static CommandBarButton Tool(NexusConfig cfg, string tip) =>
            cfg.gridStations.PropertyGridElement.ToolbarElement.Children.OfType<CommandBarButton>().Single(b => b.ToolTipText.StartsWith(tip));

        /// <summary>The point over the row of the named item or group, or null when no such row shows.</summary>
        private static Point? Row(RadPropertyGrid grid, string name) =>
            Enumerable.Range(0, grid.Height / 4).Select(i => new Point(40, i * 4)).Cast<Point?>().FirstOrDefault(p =>
            {
                // The probe steps every 4 pixels down a column 40 pixels in. The hit may be an
                // item row or a group header, and both carry a Name.
                var e = grid.ElementTree.GetElementAtPoint(p.Value);
                return ((e as PropertyGridItemElement)?.Data ?? (e as PropertyGridGroupElement)?.Data)?.Name == name;
            });

        private static void Fill(FormAddStream form, string name, int channels)
        {
            Gui.Get<RadTextBox>(form, "txtName").Text = name;
            Gui.Get<RadTextBox>(form, "txtIp").Text = "127.0.0.1";
            Gui.Get<NumericUpDown>(form, "numChannels").Value = channels;
        }

        /// <summary>
        /// Tests read a null result as no message box, meaning the form accepted the input.
        /// </summary>
        private static string Ok(FormAddStream form) => Gui.Answered("OK", () => Gui.Get<RadButton>(form, "btnOk").PerformClick());

        /// <summary>
        /// Presses the "..." button of the Backup Folder row and picks the folder in the folder
        /// browser; returns the message that follows, or null when none did.
        /// </summary>
        private static string Browse(RadPropertyGrid grid, string folder)
        {
            // Selecting this row first makes its "..." button the last visible Button in the grid.
            grid.SelectedGridItem = Item(grid, "BackupPath");
            Gui.DialogAnswer message = null;
            Gui.Within<Form>(Gui.All(grid).OfType<Button>().Last(b => b.Visible).PerformClick, browser =>
            {
                // Mono's folder browser keeps the chosen folder in its dialog's selectedPath.
                typeof(FolderBrowserDialog).GetField("selectedPath", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(Gui.Get<FolderBrowserDialog>(browser, "owner"), folder);
                // The answer is set up before OK is pressed, because any message comes only once
                // the browser's OK has been handled.
                message = Gui.Answer("OK", Application.OpenForms.Cast<Form>().ToArray());
                Gui.All(browser).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            });
            Gui.Pump(0.5);
            // Stopping the timer keeps it from answering some later dialog.
            message.Timer.Stop();
            return message.Seen;
        }

        private static T Json<T>(string file) => JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(Gui.NexusDir, file)));

        [Fact]
        public void StationSettingsAddEditDeleteAndSave()
        {
            Live.Run(null, (form, device) =>
            {
                // ST03 is given 2 here, matching the 2 channels the added station is filled with
                // below.
                device.Stations["ST03"] = 2;
                Gui.Within<NexusConfig>(() => Gui.Get<RadMenuItem>(form, "mnuStations").PerformClick(), cfg =>
                {
                    var grid = cfg.gridStations;
                    Assert.Same(cfg.pageStations, cfg.nexusPages.SelectedPage);
                    Assert.Equal(new[] { "Name", "IP Address", "Meta Port", "Channel Count", "Channel Colors", "Combined Channels Recording", "Channel to Record" },
                        grid.Items.Where(i => i.Category == "Station 01: [ST01]").Select(i => i.Label));
                    Assert.Equal(new[] { "C01", "C02", "C03" }, Item(grid, "S01_Colors").GridItems.Select(i => i.Label));
                    // The fixture starts ST01 with C02 not recorded.
                    Assert.Equal(new object[] { true, false, true }, Item(grid, "S01_Record").GridItems.Select(i => i.Value));

                    // With no row selected, Edit and Delete only prompt for a selection.
                    Assert.Contains("Select a stream to edit.", Gui.Answered("OK", Tool(cfg, "Edit").PerformClick));
                    Assert.Contains("Select a stream to delete.", Gui.Answered("OK", Tool(cfg, "Delete").PerformClick));

                    // Channel rows do not show while their parent is collapsed, so Row finds none.
                    Assert.Null(Row(grid, "C02"));
                    Tool(cfg, "Expand All").PerformClick();
                    Assert.NotNull(Row(grid, "C02"));
                    Tool(cfg, "Collapse All").PerformClick();
                    Assert.Null(Row(grid, "C02"));

                    // The toolbar's Add Station refuses a used name; the right-click menu's adds ST03.
                    Gui.Within<FormAddStream>(Tool(cfg, "Add").PerformClick, add =>
                    {
                        // A lower-case "st01" still counts as a used name, so the check ignores
                        // case.
                        Fill(add, "st01", 2);
                        Assert.Contains("already exists", Ok(add));
                        add.Close();
                    });
                    // A right-click over a station's group header opens the stations context menu.
                    var p = Row(grid, "Station 02: [ST02]").Value;
                    Gui.Call(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, p.X, p.Y, 0));
                    ContextMenuStrip menu = Gui.Get<RadContextMenu>(cfg, "mnuStations");
                    Assert.True(menu.Visible);
                    Gui.Within<FormAddStream>(() => menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Add Station").PerformClick(), add =>
                    {
                        Fill(add, "ST03", 2);
                        Assert.Null(Ok(add));
                    });
                    menu.Close();
                    Assert.Equal("Station 03: [ST03]", Item(grid, "S03_Name").Category);
                    // Three stations with seven rows each give 21 items.
                    Assert.Equal(21, grid.Items.Count);
                    // A new station takes its colours from the start of the palette, one per
                    // channel, and records every channel.
                    Assert.Equal(DisplaySettings._palette.Take(2).Select(c => c.ToArgb()), Item(grid, "S03_Colors").GridItems.Select(i => ((Color)i.Value).ToArgb()));
                    Assert.Equal(new object[] { true, true }, Item(grid, "S03_Record").GridItems.Select(i => i.Value));

                    // Editing ST01 (a channel row selected) down to 2 channels rebuilds its recording entry.
                    grid.SelectedGridItem = Item(grid, "S01_Record");
                    Gui.Within<FormAddStream>(Tool(cfg, "Edit").PerformClick, edit =>
                    {
                        Assert.Equal("ST01", Gui.Get<RadTextBox>(edit, "txtName").Text);
                        Gui.Get<NumericUpDown>(edit, "numChannels").Value = 2;
                        Assert.Null(Ok(edit));
                    });
                    // Going from 3 channels to 2 rebuilds the entry with every channel recorded,
                    // dropping the earlier C02 = false.
                    Assert.Equal(new object[] { true, true }, Item(grid, "S01_Record").GridItems.Select(i => i.Value));

                    grid.PerformEdit(Item(grid, "S03_Colors").GridItems[0], "Red");
                    grid.PerformEdit(Item(grid, "S03_Record").GridItems[1], "False");

                    // Editing only ST03's meta port keeps the new port and its recording choices.
                    grid.SelectedGridItem = Item(grid, "S03_MetaPort");
                    Gui.Within<FormAddStream>(Tool(cfg, "Edit").PerformClick, edit =>
                    {
                        Gui.Get<RadTextBox>(edit, "txtMetaPort").Text = "8081";
                        Assert.Null(Ok(edit));
                    });

                    grid.SelectedGridItem = Item(grid, "S02_Ip");
                    // "No" leaves the station in place. "Yes" deletes it, and ST03 is renumbered
                    // as Station 02 under the S02_ names.
                    Assert.Contains("delete station “ST02”", Gui.Answered("No", Tool(cfg, "Delete").PerformClick));
                    Assert.Equal("ST02", Item(grid, "S02_Name").Value);
                    Gui.Answered("Yes", Tool(cfg, "Delete").PerformClick);
                    Assert.Equal("Station 02: [ST03]", Item(grid, "S02_Name").Category);

                    // Cancel with unsaved changes asks first, and "No" keeps the dialog open.
                    Assert.Contains("unsaved changes", Gui.Answered("No", Gui.Get<RadButton>(cfg, "btnCancel").PerformClick));
                    Assert.True(cfg.Visible);
                    Gui.Get<RadButton>(cfg, "btnSave").PerformClick();
                });

                var streams = Json<List<StreamInfo>>("streams.json");
                Assert.Equal(new[] { "ST01:2", "ST03:2" }, streams.Select(s => s.StationName + ":" + s.ChannelCount));
                Assert.Equal("Red", streams[1].ChannelColors["C01"]);
                // streams[1] is ST03, so the red colour and port 8081 both survived the edits.
                Assert.Equal("8081", streams[1].MetaPort);
                var backup = Json<BackupSettings.BackupData>("backup.json");
                // OrderBy keeps the check independent of the order in which stations are stored.
                Assert.Equal(new[] { "ST01:True,True", "ST03:True,False" },
                    backup.Stations.Select(s => s.StationName + ":" + string.Join(",", s.Channels.Select(c => c.Record))).OrderBy(s => s));

                // The main window rebuilds its sessions and charts for the new stations.
                var charts = Gui.Get<IDictionary>(form, "charts");
                // Charts are keyed "station_channel". The rebuild is polled rather than expected
                // at once.
                Assert.True(Gui.Pump(() => charts.Contains("ST03_C02") && !charts.Contains("ST02_C01"), 10));
                // One session per remaining station.
                Assert.Equal(2, Gui.Get<IDictionary>(form, "sessions").Count);
            });
        }

        [Fact]
        public void GeneralSettingsRefuseOutOfRangeAndTakeEffectOnSave()
        {
            Live.Run(null, (form, device) =>
            {
                var folder = Path.Combine(Gui.NexusDir, "Records");
                // The log file is named by today's date. Its length is compared later to show that
                // logging was turned off.
                var log = Path.Combine(Gui.NexusDir, "Logs", "nexus_app_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
                var chart = Gui.Get<FlowLayoutPanel>(form, "flowLayoutPanelCharts").Controls[0];
                // ChannelsInView drops to 2 below, and the charts should then grow taller than
                // this height.
                int height = chart.Height;
                Gui.Within<NexusConfig>(() => Gui.Get<RadMenuItem>(form, "mnuGeneral").PerformClick(), cfg =>
                {
                    var grid = cfg.gridGeneral;
                    Assert.Same(cfg.pageGeneral, cfg.nexusPages.SelectedPage);
                    Assert.False(Item(grid, "AppScheme").ReadOnly);
                    Assert.Equal("Light_Dorberen2024", Item(grid, "AppScheme").Value.ToString());
                    // Each row gives a value just outside the range and an accepted one, with 600
                    // and 60 showing the upper bound is allowed.
                    foreach (var (name, max, bad, good) in new[] { ("WindowTimeSize", 600, "0", 600), ("ChannelsInView", 20, "21", 2), ("SplitIntervalSeconds", 60, "61", 60) })
                    {
                        var item = Item(grid, name);
                        var old = item.Value;
                        Assert.Contains(name + " must be between {1} and {" + max + "}.", Gui.Answered("OK", () => grid.PerformEdit(item, bad)));
                        Assert.Contains("The input is not a valid integer value.", Gui.Answered("OK", () => grid.PerformEdit(item, "ten")));
                        // Refused edits, whether out of range or not a number, leave the old value
                        // in place.
                        Assert.Equal(old, item.Value);
                        Assert.Null(Gui.Answered("OK", () => grid.PerformEdit(item, good.ToString())));
                    }
                    grid.PerformEdit(Item(grid, "Enabled"), "True");
                    grid.PerformEdit(Item(grid, "EnableLogging"), "False");

                    // A folder that is not writable is refused, and the path stays empty.
                    Assert.Contains("Folder is not writable", Browse(grid, "/proc"));
                    Assert.Equal("", Item(grid, "BackupPath").Value);
                    Assert.Null(Browse(grid, folder));
                    Assert.Equal(folder, Item(grid, "BackupPath").Value);
                    // The dialog holds the edits, so the live setting keeps 20 until Save.
                    Assert.Equal(20, BackupSettings.WindowTimeSize);
                    Gui.Get<RadButton>(cfg, "btnSave").PerformClick();
                });

                var saved = Json<BackupSettings.BackupData>("backup.json");
                Assert.Equal((600, 2, 60, true, false, folder), (saved.WindowTimeSize, saved.ChannelsInView, saved.SplitIntervalSeconds, saved.Enabled, saved.EnableLogging, saved.BackupPath));
                // Setting Enabled to true switches the recording label on.
                Assert.StartsWith("Recording: ON", Gui.Get<RadLabelElement>(form, "_lblRec").Text);
                // With only 2 channels in view, the first chart must grow past one and a half
                // times its old height, using integer division.
                Assert.True(chart.Height > height * 3 / 2);
                long length = new FileInfo(log).Length;
                AppLog.Info("Not written to the file.");
                // With EnableLogging false, AppLog.Info adds nothing to the file.
                Assert.Equal(length, new FileInfo(log).Length);
            });
        }

        [Fact]
        public void FormConfigurationEditsStreamsColoursAndRecording()
        {
            // The test changes the working directory, so the old one is kept and restored in
            // finally.
            string cwd = Environment.CurrentDirectory;
            Live.Run(null, (form, device) =>
            {
                device.Stations["ST03"] = 1;
                var folder = Path.Combine(Gui.NexusDir, "Old");
                // FormConfiguration reads and writes "streams.json" in the working directory.
                Environment.CurrentDirectory = Gui.NexusDir;
                try
                {
                    var color = Color.Empty;
                    // This handler is what opens FormConfiguration.
                    Gui.Within<FormConfiguration>(() => Gui.Call(form, "toolStripButton1_Click", form, EventArgs.Empty), dlg =>
                    {
                        var list = Gui.Get<ListView>(dlg, "listViewStreams");
                        // SubItems[2] holds the channel count, so a row reads as "ST01:3".
                        string Rows() => string.Join(" ", list.Items.Cast<ListViewItem>().Select(i => i.Text + ":" + i.SubItems[2].Text));
                        // Clearing first leaves exactly one row selected for Edit or Delete.
                        void Select(int row) { list.SelectedItems.Clear(); list.Items[row].Selected = true; }
                        Assert.Equal("ST01:3 ST02:2", Rows());
                        Gui.Within<FormAddStream>(Gui.Get<Button>(dlg, "btn_AddStream").PerformClick, add => { Fill(add, "ST03", 1); Assert.Null(Ok(add)); });
                        Select(0);
                        Gui.Within<FormAddStream>(Gui.Get<Button>(dlg, "btn_EditStream").PerformClick, edit =>
                        {
                            Gui.Get<NumericUpDown>(edit, "numChannels").Value = 2;
                            Assert.Null(Ok(edit));
                        });
                        Assert.Equal("ST01:2 ST02:2 ST03:1", Rows());
                        Select(1);
                        Assert.Contains("delete station “ST02”", Gui.Answered("Yes", Gui.Get<Button>(dlg, "btnDeleteStream").PerformClick));
                        Assert.Equal("ST01:2 ST03:1", Rows());

                        // Display: the first channel's button takes a colour from the colour dialog.
                        var tabs = Gui.Get<TabControl>(dlg, "tabControl1");
                        tabs.SelectedTab = Gui.Get<TabPage>(dlg, "tabPage2");
                        var button = Gui.All(Gui.Get<FlowLayoutPanel>(dlg, "flowLayoutPanelDisplay")).OfType<Button>().First();
                        Gui.Within<Form>(button.PerformClick, colors =>
                        {
                            // Saturation over 0.5 skips greys and whites, so the chosen swatch
                            // gives a colour the later checks can tell apart.
                            var swatch = Gui.All(colors).First(c => c.GetType().Name == "SmallColorControl" && Gui.Get<Color>(c, "internalcolor").GetSaturation() > 0.5);
                            color = Gui.Get<Color>(swatch, "internalcolor");
                            Gui.Call(swatch, "OnClick", EventArgs.Empty);
                            Gui.All(colors).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                        });
                        Assert.Equal(color.ToArgb(), button.BackColor.ToArgb());
                        // The colour reaches the ST01_C01 chart's LiveData series as soon as it is
                        // picked, before any save.
                        Assert.Equal(color.ToArgb(), Gui.Get<Dictionary<string, Chart>>(form, "charts")["ST01_C01"].Series["LiveData"].Color.ToArgb());
                        Assert.Contains("Stream colors saved", Gui.Answered("OK", Gui.Get<Button>(dlg, "btn_SaveDisplay").PerformClick));

                        // Backup: the recording tree as loaded (without the deleted ST02), changed and saved.
                        tabs.SelectedTab = Gui.Get<TabPage>(dlg, "tabPage5");
                        var tree = Gui.Get<TreeView>(dlg, "treeViewStations");
                        // ST03 was added in this dialog and has no node, so ST01 is the only
                        // station.
                        Assert.Equal("ST01", ((StationSettings)tree.Nodes.Cast<TreeNode>().Single().Tag).StationName);
                        Assert.True(tree.Nodes[0].Checked);
                        Assert.Equal(new[] { true, false, true }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Checked));
                        tree.Nodes[0].Nodes[1].Checked = true;
                        // Unchecking the station node sets Combined to false. The channel checks
                        // stay as they are, so all three are saved as recorded.
                        tree.Nodes[0].Checked = false;
                        Gui.Get<CheckBox>(dlg, "chkEnableRecording").Checked = true;
                        Gui.Get<TextBox>(dlg, "txtBackupPath").Text = folder;
                        Gui.Get<NumericUpDown>(dlg, "numSplitSeconds").Value = 30;
                        Gui.Get<Button>(dlg, "btn_SaveBackup").PerformClick();
                    });

                    var streams = Json<List<StreamInfo>>("streams.json");
                    Assert.Equal(new[] { "ST01:2", "ST03:1" }, streams.Select(s => s.StationName + ":" + s.ChannelCount));
                    // Colours are stored as HTML colour strings.
                    Assert.Equal(ColorTranslator.ToHtml(color), streams[0].ChannelColors["C01"]);
                    var backup = Json<BackupSettings.BackupData>("backup.json");
                    Assert.Equal((true, folder, 30), (backup.Enabled, backup.BackupPath, backup.SplitIntervalSeconds));
                    Assert.Equal(new[] { "ST01:False:True,True,True" },
                        backup.Stations.Select(s => s.StationName + ":" + s.Combined + ":" + string.Join(",", s.Channels.Select(c => c.Record))));
                    // The caller rebuilds the charts for the changed streams.
                    var charts = Gui.Get<Dictionary<string, Chart>>(form, "charts");
                    // ST03 gains a chart and ST02 loses its charts once the dialog closes.
                    Assert.True(Gui.Pump(() => charts.ContainsKey("ST03_C01") && !charts.ContainsKey("ST02_C01"), 10));
                }
                finally
                {
                    // Restoring the directory even on failure keeps later tests from using
                    // NexusDir's streams.json.
                    Environment.CurrentDirectory = cwd;
                }
            });
        }
    }
}
