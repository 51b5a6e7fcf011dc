/*
 * Settings dialog that edits working copies of the station stream list and the backup/recording
 * settings in two property grids: a general grid and a stations grid with one category per
 * station. The constructor takes snapshots from StreamManager and BackupSettings, and each Bind
 * method rebuilds a grid from them through a DxPropertyGridHelper store of getter/setter pairs, so
 * every edit lands straight in the working objects. Adding, editing or deleting a station goes
 * through FormAddStream, updates both the stream and its recording entry, and then rebinds the
 * stations grid. The nested ChannelColorsView and ChannelRecordView expose one expandable C01…Cn
 * row per channel. Save copies both snapshots back and writes them, and closing with unsaved edits
 * asks for confirmation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;

namespace SeedLinkGUI
{
    /// <summary>
    /// Holds the working copies, the dirty flag and the selected station index that all the
    /// handlers below share. The grids write into the working copies at once, and this form hands
    /// them back to StreamManager and BackupSettings in SaveBackToFiles.
    /// </summary>
    public class NexusConfig : RadForm
    {
        /// <summary>
        /// Store for the stations grid. Every BindStreamsToPropertyGrid call rebuilds it from
        /// scratch.
        /// </summary>
        private DxPropertyGridHelper _helper;
        /// <summary>
        /// Store for the general-settings grid, filled by BindStreamsToPropertyGeneralGrid.
        /// </summary>
        private DxPropertyGridHelper _generalHelper;
        /// <summary>
        /// Working list of streams. Its order fixes the Station NN numbering: position i shows as
        /// Station (i+1), and gSelectedStationIndex indexes into this list.
        /// </summary>
        private List<StreamInfo> _cfgStreams = new List<StreamInfo>();
        /// <summary>
        /// Working backup settings: the general options plus StationSettings entries, matched to
        /// streams by station name with case ignored.
        /// </summary>
        private BackupSettings.BackupData _cfgBackUp = new BackupSettings.BackupData();
        /// <summary>
        /// True once anything has been edited. Each bind resets it to false, so a caller that
        /// rebinds after a change must set it again afterwards. OnFormClosing prompts while it is
        /// true.
        /// </summary>
        private bool _dirty;
        private Form1 _mainForm;
        /// <summary>
        /// Records what the expand/collapse button last did, not the grid's real state. Expanding
        /// or collapsing groups by hand leaves it unchanged.
        /// </summary>
        private bool _propertyGridExpanded;
        /// <summary>
        /// Zero-based position in _cfgStreams of the station under the current grid selection, or
        /// -1 for none. OnSelectedGridItemChanged sets it, and the edit and delete handlers
        /// range-check it before use.
        /// </summary>
        public int gSelectedStationIndex = -1;
        private CommandBarButton btnAddStation;
        private CommandBarButton btnEditStation;
        private CommandBarButton btnDeleteStation;
        private CommandBarButton btnExpandCollapse;
        private IContainer components;
        private RadPanel panelFooter;
        private RadButton btnCancel;
        private RadButton btnSave;
        public RadPropertyGrid gridStations;
        public RadPageView nexusPages;
        public RadPageViewPage pageGeneral;
        public RadPageViewPage pageStations;
        public RadPropertyGrid gridGeneral;
        private RadContextMenu mnuStations;
        private RadMenuItem mnuAddStation;
        private RadMenuItem mnuEditStation;
        private RadMenuSeparatorItem mnuStationsSep1;
        private RadMenuItem mnuDeleteStation;

        /// <summary>
        /// Order matters here. The designer controls must exist before the toolbar and page strip
        /// are changed, and the snapshots must be loaded before either bind reads them.
        /// </summary>
        public NexusConfig(Form1 mainForm)
        {
            this._mainForm = mainForm;
            InitializeComponent();
            this.CreatePropertyGridToolbarElements();
            this.SetPageViewPages();

            this.btnSave.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
            this.btnCancel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;

            this.ShowInTaskbar = false;
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            initGrids();
            _helper = new DxPropertyGridHelper(gridStations);
            _generalHelper = new DxPropertyGridHelper(gridGeneral);

            // From here on the dialog edits what GetSnapshot and CreateSnapshot returned.
            // SaveBackToFiles passes them back.
            this._cfgStreams = StreamManager.GetSnapshot();
            this._cfgBackUp = BackupSettings.CreateSnapshot();
            // A null from either source becomes an empty list or default settings, so these two
            // fields are never null afterwards.
            if (_cfgStreams == null) _cfgStreams = new List<StreamInfo>();
            if (_cfgBackUp == null) _cfgBackUp = new BackupSettings.BackupData();

            // Each bind ends by clearing _dirty, so opening the dialog never counts as an unsaved
            // change.
            BindStreamsToPropertyGrid(gridStations, _helper);
            BindStreamsToPropertyGeneralGrid(gridGeneral, _generalHelper);
        }
        /// <summary>
        /// Shows the two pages as a strip of tabs with no way to close a page.
        /// </summary>
        private void SetPageViewPages()
        {
            nexusPages.ViewMode = PageViewMode.Strip;

            // This cast holds only once ViewMode is Strip, which is why the mode is set first.
            RadPageViewStripElement strip = (RadPageViewStripElement)this.nexusPages.ViewElement;
            strip.ShowItemCloseButton = false;
            // Every strip button but Close, so no page can be closed from the strip either.
            strip.StripButtons = ~StripViewButtons.Close;
        }
        /// <summary>
        /// Sets up both grids and routes their edits to _dirty.
        /// </summary>
        private void initGrids()
        {
            #region Stations grid
            gridStations.ItemIndent = 20;
            gridStations.HelpVisible = true;
            gridStations.ToolbarVisible = true;

            // Either event marks the dialog dirty.
            gridStations.Edited += (s, e) => { _dirty = true; };
            gridStations.ValueChanged += (s, e) => { _dirty = true; };
            // Keeps gSelectedStationIndex in step with the selected row for the edit and delete
            // commands.
            gridStations.SelectedGridItemChanged += OnSelectedGridItemChanged;

            // Cancels the grid's own context menu; the right-click handler below shows mnuStations
            // instead.
            this.gridStations.ContextMenuOpening += (s, e) =>
            {
                e.Cancel = true;
            };

            gridStations.MouseDown += (s, e) =>
            {
                if (e.Button != MouseButtons.Right)
                    return;

                var grid = (RadPropertyGrid)s;
                // Hit-tests the click point so the station menu appears only over a property row
                // or a category header, and not elsewhere in the grid.
                var el = grid.ElementTree.GetElementAtPoint(e.Location);

                if (el is PropertyGridItemElement || el is PropertyGridGroupElement)
                {
                    this.mnuStations.Show((Control)grid, e.Location);
                }
            };

            #endregion

            // The general grid gets the same layout and dirty tracking, but keeps its default
            // toolbar and has no context menu.
            gridGeneral.ItemIndent = 20;
            gridGeneral.HelpVisible = true;
            gridGeneral.ToolbarVisible = true;

            gridGeneral.Edited += (s, e) => { _dirty = true; };
            gridGeneral.ValueChanged += (s, e) => { _dirty = true; };
        }
        /// <summary>
        /// Rebuilds the stations grid. It clears the store, adds one category per stream with its
        /// read-only identity rows, the colour and recording views and the Combined flag, and then
        /// applies the store. Each setter and view writes into _cfgStreams or _cfgBackUp directly.
        /// The method must run again whenever stations change, because category titles and the
        /// record views capture names at bind time.
        /// </summary>
        internal void BindStreamsToPropertyGrid(RadPropertyGrid propGrid, DxPropertyGridHelper dxHelper)
        {
            dxHelper.ResetStore();
            dxHelper.SetCurrent(_mainForm, this);

            for (int i = 0; i < _cfgStreams.Count; i++)
            {
                // A new variable on each pass, so every lambda below reads and writes its own
                // stream rather than the last one in the list.
                var s = _cfgStreams[i];
                // Gives the colour view a case-insensitive map to write into when the stream has
                // none.
                if (s.ChannelColors == null)
                    s.ChannelColors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                // Two-digit, one-based label: position 0 gives "01", position 11 gives "12" and
                // position 99 gives "100". The same digits prefix every store key and appear in
                // the category, for example "Station 03: [ABC]", which
                // ExtractStationIndexForStationGrid parses back. A station with no name shows as
                // "[?]".
                string idx2 = (i + 1).ToString("D2");
                string catStation = $"Station {idx2}: [{(string.IsNullOrEmpty(s.StationName) ? "?" : s.StationName)}]";

                // Name
                dxHelper.AddToStore(
                    "S" + idx2 + "_Name",
                    "Name",
                    catStation,
                    "MiniSEED station name.",
                    readOnly: true,
                    get: () => s.StationName ?? "",
                    set: v => s.StationName = v ?? ""
                );

                // IP
                dxHelper.AddToStore(
                    "S" + idx2 + "_Ip",
                    "IP Address",
                    catStation,
                    "Sensor IP address or host.",
                    readOnly: true,
                    get: () => s.IpAddress ?? "",
                    set: v => s.IpAddress = v ?? ""
                );

                // An empty port is shown and stored as "80".
                dxHelper.AddToStore(
                    "S" + idx2 + "_MetaPort",
                    "Meta Port",
                    catStation,
                    "Metadata (DXM) HTTP port; usually 80.",
                    readOnly: true,
                    get: () => string.IsNullOrEmpty(s.MetaPort) ? "80" : s.MetaPort,
                    set: v => s.MetaPort = string.IsNullOrEmpty(v) ? "80" : v
                );

                // Channel count (int, no dropdown)
                dxHelper.AddToStore<int>(
                    "S" + idx2 + "_ChCount",
                    "Channel Count",
                    catStation,
                    "Number of channels for this station.",
                    readOnly: true,
                    get: () => s.ChannelCount,
                    set: v =>
                    {
                        // Negative input clamps to 0. Lowering the count from 6 to 4 drops colour
                        // keys C05 and C06 and record entries above C04, then rebinds so the views
                        // list only C01…C04.
                        int newCount = Math.Max(0, v);
                        s.ChannelCount = newCount;
                        PruneColorsAboveCount(s);
                        PruneRecordsAboveCount(_cfgBackUp, s.StationName, newCount);
                        BindStreamsToPropertyGrid(propGrid, dxHelper);
                    }
                );

                // Channel Colors
                dxHelper.AddToStore<ChannelColorsView>(
                    "S" + idx2 + "_Colors",
                    "Channel Colors",
                    catStation,
                    "Per-channel display colors (C01…Cn).",
                    readOnly: false,
                    get: () => new ChannelColorsView(() => s.ChannelColors, () => s.ChannelCount),
                    set: _ => { /* editor handles mutation */ }
                );

                // Combined lives in _cfgBackUp, keyed by station name. With no entry it reads as
                // true, and setting it creates the entry.
                dxHelper.AddToStore<bool>(
                    "S" + idx2 + "_Combined",
                    "Combined Channels Recording",
                    catStation,
                    "If true, write one combined (single) file per station. If false, write separate files per channel. Channels that will be recorded (in any case) can be set in Channel section",
                    readOnly: false,
                    get: () => GetCombined(_cfgBackUp, s.StationName),
                    set: v => SetCombined(_cfgBackUp, s.StationName, v)
                );
                // The view keeps the station name it was built with, so after a rename the grid
                // must be rebound to look up the new entry. The empty setter is enough because
                // each channel row writes through its own descriptor.
                dxHelper.AddToStore<ChannelRecordView>(
                    "S" + idx2 + "_Record",
                    "Channel to Record",
                    catStation,
                    "Enable/disable recording per channel (C01…Cn).",
                    readOnly: false,
                    get: () => new ChannelRecordView(() => _cfgBackUp, s.StationName, () => s.ChannelCount),
                    set: _ => { }
                );
            }

            // Pushes all stored rows into the grid. Clearing _dirty right after means a rebind on
            // its own is never an unsaved change.
            dxHelper.ApplyStoreToGrid();
            _dirty = false;
        }
        /// <summary>
        /// Rebuilds the general-settings grid as one category of rows, each bound to a field of
        /// _cfgBackUp.
        /// </summary>
        internal void BindStreamsToPropertyGeneralGrid(RadPropertyGrid propGrid, DxPropertyGridHelper dxHelper)
        {
            dxHelper.ResetStore();
            dxHelper.SetCurrent(_mainForm, this);
            var category = "General Settings";
            // Stored as text but edited as AppSchemeEnum. The getter turns the stored string into
            // the enum through ListBoxHelper, and the setter writes the enum's name back.
            dxHelper.AddToStore(
                "AppScheme",
                "Application Scheme",
                category,
                "Choose graph scheme in the app. Available: white, gray or black.",
                readOnly: false,
                get: () => ListBoxHelper<AppSchemeEnum>.ParseEnumOrDefault(_cfgBackUp.AppScheme),
                set: enumVal => _cfgBackUp.AppScheme = enumVal.ToString()
            );
            dxHelper.AddToStore(
                "WindowTimeSize",
                "Window Time Duration",
                category,
                "Time duration [seconds] of view charts. Maximum window size where incoming data are presented [1 to 600].",
                readOnly: false,
                get: () => _cfgBackUp.WindowTimeSize,
                set: v => _cfgBackUp.WindowTimeSize = v
            );
            dxHelper.AddToStore(
                "ChannelsInView",
                "Channels in Window",
                category,
                "Number of channels that are visible on window (if more than this value, than others are scrolable) [1 to 20].",
                readOnly: false,
                get: () => _cfgBackUp.ChannelsInView,
                set: v => _cfgBackUp.ChannelsInView = v
            );
            dxHelper.AddToStore(
                "Enabled",
                "Enable Recording",
                category,
                "Enable recording received data at specified recording path. Recording type and channels can be set at each station separately.",
                readOnly: false,
                get: () => _cfgBackUp.Enabled,
                set: v => _cfgBackUp.Enabled = v
            );
            dxHelper.AddToStore(
                "EnableLogging",
                "Enable Logging",
                category,
                "Enable logging at user application folder. [Default path: C:\\Users\\[user]\\AppData\\Roaming\\Nexus].",
                readOnly: false,
                get: () => _cfgBackUp.EnableLogging,
                set: v => _cfgBackUp.EnableLogging = v
            );
            // Null is shown and stored as an empty string. The folder editor for this row comes
            // from gridGeneral_EditorRequired, matched by the key "BackupPath".
            dxHelper.AddToStore(
                "BackupPath",
                "Backup Folder",
                category,
                "Folder where all data will be recorded if Enable Recording is checked. Recording type and channels can be set at each station separately.",
                readOnly: false,
                get: () => _cfgBackUp.BackupPath ?? string.Empty,
                set: v => _cfgBackUp.BackupPath = v ?? string.Empty
            );
            dxHelper.AddToStore(
                "SplitIntervalSeconds",
                "Split miniSeed interval",
                category,
                "Interval [minutes] to split miniSeed files [1 - 60].",
                readOnly: false,
                get: () => _cfgBackUp.SplitIntervalSeconds,
                set: v => _cfgBackUp.SplitIntervalSeconds = v
            );
            dxHelper.ApplyStoreToGrid();
            // Removing the handler before adding it keeps exactly one subscription, however many
            // times this method runs.
            propGrid.EditorRequired -= gridGeneral_EditorRequired;
            propGrid.EditorRequired += gridGeneral_EditorRequired;
            _dirty = false;
        }
        /// <summary>
        /// Replaces the stations grid's toolbar contents with expand/collapse and the three station
        /// commands. These share their Click handlers with the context menu items.
        /// </summary>
        private void CreatePropertyGridToolbarElements()
        {
            // Add
            btnAddStation = new CommandBarButton { Text = "Add Station" };
            btnAddStation.ToolTipText = "Add New Station";
            btnAddStation.Image = Properties.Resources.AddSensor_32;
            btnAddStation.Click += mnuAddStation_Click;

            // Edit
            btnEditStation = new CommandBarButton { Text = "Edit Station" };
            btnEditStation.ToolTipText = "Edit Selected Station";
            btnEditStation.Image = Properties.Resources.Duplicate_32;
            btnEditStation.Click += mnuEditStation_Click;

            // Delete
            btnDeleteStation = new CommandBarButton { Text = "Delete Station" };
            btnDeleteStation.ToolTipText = "Delete Selected Station";
            btnDeleteStation.Image = Properties.Resources.DeleteSensor_32;
            btnDeleteStation.Click += mnuDeleteStation_Click;

            // Has only an image and a tooltip, and BtnExpandCollapse_Click switches both.
            btnExpandCollapse = new CommandBarButton();
            btnExpandCollapse.ToolTipText = "Expand All";
            btnExpandCollapse.Image = Properties.Resources.Expand_32;
            btnExpandCollapse.Click += BtnExpandCollapse_Click;
            var toolbar = gridStations.PropertyGridElement.ToolbarElement;
            // Clears the toolbar's existing children first, so only the buttons added here appear.
            toolbar.Children.Clear();
            toolbar.Children.Add(btnExpandCollapse);
            toolbar.Children.Add(new CommandBarSeparator()); // visual separator
            toolbar.Children.Add(btnAddStation);
            toolbar.Children.Add(btnEditStation);
            toolbar.Children.Add(btnDeleteStation);

            // Starts collapsed, to match the Expand image just set.
            _propertyGridExpanded = false;
        }
        /// <summary>
        /// Toggles between expanding and collapsing every item, swapping the image and tooltip so
        /// the button always offers the opposite action.
        /// </summary>
        private void BtnExpandCollapse_Click(object sender, EventArgs e)
        {
            if (!_propertyGridExpanded)
            {
                this.gridStations.ExpandAllGridItems();

                // update UI
                this.btnExpandCollapse.Image = Properties.Resources.Collapse_32;
                this.btnExpandCollapse.ToolTipText = "Collapse All";
                _propertyGridExpanded = true;
            }
            else
            {
                this.gridStations.CollapseAllGridItems();
                // update UI
                this.btnExpandCollapse.Image = Properties.Resources.Expand_32;
                this.btnExpandCollapse.ToolTipText = "Expand All";
                _propertyGridExpanded = false;
            }
        }
        /// <summary>
        /// Drops colour entries whose key parses as a channel above the current count, such as C07
        /// when the count is 6. Keys that don't parse as a channel are left alone.
        /// </summary>
        static void PruneColorsAboveCount(StreamInfo s)
        {
            if (s == null || s.ChannelColors == null) return;

            // Keys are gathered first and removed after the loop, because removing from a
            // Dictionary while enumerating it throws.
            var toRemove = new List<string>();
            foreach (var kv in s.ChannelColors)
            {
                int n;
                if (TryParseChannelIndex(kv.Key, out n) && n > s.ChannelCount)
                    toRemove.Add(kv.Key);
            }
            foreach (var k in toRemove)
                s.ChannelColors.Remove(k);
        }
        /// <summary>
        /// Drops the station's record entries numbered above newCount. Station names are compared
        /// with case ignored and null treated as empty. Does nothing when there is no matching
        /// entry or channel list.
        /// </summary>
        static void PruneRecordsAboveCount(BackupSettings.BackupData root, string stationName, int newCount)
        {
            if (root == null || root.Stations == null) return;
            var s = root.Stations.Find(x => string.Equals(x.StationName ?? "", stationName ?? "", StringComparison.OrdinalIgnoreCase));
            if (s == null || s.Channels == null) return;

            // Walks backwards so RemoveAt doesn't shift entries not yet visited.
            for (int i = s.Channels.Count - 1; i >= 0; i--)
            {
                int n;
                if (TryParseChannelIndex(s.Channels[i].ChannelName, out n) && n > newCount)
                    s.Channels.RemoveAt(i);
            }
        }
        /// <summary>
        /// Accepts C or c followed by a positive number, at least three characters in all. "C01"
        /// gives 1, "c12" gives 12 and "C001" gives 1. "C1" (too short), "C00" and "X01" return
        /// false with n set to 0.
        /// </summary>
        static bool TryParseChannelIndex(string key, out int n)
        {
            n = 0;
            if (string.IsNullOrEmpty(key)) return false;
            // expecting C01, C02, …
            if (key.Length >= 3 && (key[0] == 'C' || key[0] == 'c'))
            {
                int val;
                if (int.TryParse(key.Substring(1), out val) && val > 0)
                {
                    n = val;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resets the station's recording entry so every channel is on. An existing entry keeps its
        /// Combined flag but loses its old channels; a missing one is created with Combined true.
        /// For newCount 3 it ends with C01, C02 and C03, each with Record true, and a count of 0
        /// leaves an empty list. Expects _cfgBackUp.Stations to be a list.
        /// </summary>
        private void reCreateBackupEntry(string station, int newCount)
        {
            // ensure station exists (default Combined=true / "true")
            var s = _cfgBackUp.Stations.FirstOrDefault(x => string.Equals(x.StationName, station, StringComparison.OrdinalIgnoreCase));
            if (s == null)
            {
                s = new StationSettings { StationName = station, Combined = true, Channels = new List<ChannelSettings>() };
                _cfgBackUp.Stations.Add(s);
            }
            else
            {
                if (s.Channels == null) s.Channels = new List<ChannelSettings>();
                s.Channels.Clear();
            }

            // create C01..Cn with Record=true
            for (int n = 0; n < newCount; n++)
            {
                s.Channels.Add(new ChannelSettings { ChannelName = "C" + (n + 1).ToString("00"), Record = true });
            }
        }
        /// <summary>
        /// A concrete view that exposes expandable C01..Cn properties
        /// and writes straight into station.ChannelColors.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public sealed class ChannelColorsView : ICustomTypeDescriptor
        {
            /// <summary>
            /// Reading through delegates means each call sees the stream's current map and count,
            /// not values taken at construction.
            /// </summary>
            private readonly Func<Dictionary<string, string>> _getMap;
            private readonly Func<int> _getCount;

            public ChannelColorsView(Func<Dictionary<string, string>> getMap, Func<int> getChannelCount)
            {
                _getMap = getMap ?? throw new ArgumentNullException(nameof(getMap));
                // A null count delegate means zero channels.
                _getCount = getChannelCount ?? (() => 0);
            }

            /// <summary>
            /// The grid shows this text on the parent row; the channel values appear only when it
            /// is expanded.
            /// </summary>
            public override string ToString() => "…"; // compact in grid

            public AttributeCollection GetAttributes() => AttributeCollection.Empty;
            public string GetClassName() => "ChannelColors";
            public string GetComponentName() => null;
            /// <summary>
            /// The expandable converter makes the grid show the properties from GetProperties as
            /// child rows.
            /// </summary>
            public TypeConverter GetConverter() => new ExpandableObjectConverter();
            public EventDescriptor GetDefaultEvent() => null;
            public PropertyDescriptor GetDefaultProperty() => null;
            public object GetEditor(Type editorBaseType) => null;
            public EventDescriptorCollection GetEvents(Attribute[] attributes) => EventDescriptorCollection.Empty;
            public EventDescriptorCollection GetEvents() => EventDescriptorCollection.Empty;

            public PropertyDescriptorCollection GetProperties(Attribute[] attributes) => BuildProps();
            public PropertyDescriptorCollection GetProperties() => BuildProps();
            /// <summary>
            /// Each descriptor receives this view as its component but doesn't use it, reading the
            /// map through its own delegate instead.
            /// </summary>
            public object GetPropertyOwner(PropertyDescriptor pd) => this;

            /// <summary>
            /// Builds C01…Cn afresh on every call, so a changed channel count shows up on the next
            /// query. For 3 channels the rows are C01, C02 and C03; a count of 0 or below yields no
            /// rows.
            /// </summary>
            private PropertyDescriptorCollection BuildProps()
            {
                var list = new List<PropertyDescriptor>();
                int n = Math.Max(0, _getCount());

                for (int i = 1; i <= n; i++)
                {
                    var chKey = "C" + i.ToString("00");
                    list.Add(new ColorPropertyDescriptor(chKey, _getMap));
                }
                // The second argument makes the collection read-only.
                return new PropertyDescriptorCollection(list.ToArray(), true);
            }

            /// <summary>
            /// One colour row bound to a single key of the channel colour map; the key is also the
            /// row's name.
            /// </summary>
            private sealed class ColorPropertyDescriptor : PropertyDescriptor
            {
                private readonly string _key;
                private readonly Func<Dictionary<string, string>> _getMap;

                public ColorPropertyDescriptor(string key, Func<Dictionary<string, string>> getMap)
                    : base(key, null)
                {
                    _key = key;
                    _getMap = getMap;
                }

                public override Type ComponentType => typeof(ChannelColorsView);
                public override bool IsReadOnly => false;
                public override Type PropertyType => typeof(Color);

                public override bool CanResetValue(object component) => false;

                /// <summary>
                /// A missing or blank entry reads as Color.Empty, which means no colour. A null map
                /// reads the same way.
                /// </summary>
                public override object GetValue(object component)
                {
                    var map = _getMap() ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    if (map.TryGetValue(_key, out var s) && !string.IsNullOrWhiteSpace(s))
                        return ParseColor(s);
                    return Color.Empty; // Empty => "no color"
                }

                public override void ResetValue(object component) { /* no-op */ }

                /// <summary>
                /// Setting Color.Empty, or anything that isn't a Color, removes the key so the
                /// channel has no colour. Any other colour is stored as text. A null map makes the
                /// call do nothing.
                /// </summary>
                public override void SetValue(object component, object value)
                {
                    var map = _getMap();
                    if (map == null) return;

                    var col = value is Color ? (Color)value : Color.Empty;
                    if (col == Color.Empty)
                    {
                        map.Remove(_key);
                    }
                    else
                    {
                        map[_key] = ColorToString(col);
                    }
                }

                public override bool ShouldSerializeValue(object component) => true;

                /// <summary>
                /// Strings starting with "#", such as "#FF8000", go to ColorTranslator.FromHtml;
                /// anything else is tried as a known colour name. Unknown names and text that
                /// throws while parsing both give Color.Empty.
                /// </summary>
                private static Color ParseColor(string s)
                {
                    try
                    {
                        if (string.IsNullOrWhiteSpace(s)) return Color.Empty;
                        if (s.StartsWith("#"))
                            return ColorTranslator.FromHtml(s);
                        // try named color
                        var c = Color.FromName(s);
                        // unknown names yield a zero ARGB value
                        if (c.A == 0 && c.R == 0 && c.G == 0 && c.B == 0 && !string.Equals(s, "Black", StringComparison.OrdinalIgnoreCase))
                            return Color.Empty;
                        return c;
                    }
                    catch { return Color.Empty; }
                }

                /// <summary>
                /// Named colours keep their name, such as "Red". Others become #RRGGBB without
                /// alpha, so FromArgb(128, 16, 32, 48) is stored as "#102030" and reads back fully
                /// opaque.
                /// </summary>
                private static string ColorToString(Color c)
                {
                    if (!c.IsEmpty && !c.IsNamedColor) return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
                    if (!c.IsEmpty && c.IsNamedColor) return c.Name;
                    return "#000000";
                }
            }
        }
        /// <summary>
        /// Per-channel record switches for one station. They appear as expandable C01…Cn boolean
        /// rows that read and write the station's channel entries in the backup settings.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public sealed class ChannelRecordView : ICustomTypeDescriptor
        {
            /// <summary>
            /// The backup root is fetched on every access, while the station name is fixed when the
            /// view is made.
            /// </summary>
            private readonly Func<BackupSettings.BackupData> _getBackup;
            private readonly string _stationName;
            private readonly Func<int> _getChannelCount;

            public ChannelRecordView(Func<BackupSettings.BackupData> getBackup, string stationName, Func<int> getChannelCount)
            {
                _getBackup = getBackup ?? throw new ArgumentNullException(nameof(getBackup));
                _stationName = stationName ?? "";
                _getChannelCount = getChannelCount ?? (() => 0);
            }

            public override string ToString() => "…";

            public AttributeCollection GetAttributes() => AttributeCollection.Empty;
            public string GetClassName() => "ChannelRecord";
            public string GetComponentName() => null;
            public TypeConverter GetConverter() => new ExpandableObjectConverter();
            public EventDescriptor GetDefaultEvent() => null;
            public PropertyDescriptor GetDefaultProperty() => null;
            public object GetEditor(Type editorBaseType) => null;
            public EventDescriptorCollection GetEvents(Attribute[] attributes) => EventDescriptorCollection.Empty;
            public EventDescriptorCollection GetEvents() => EventDescriptorCollection.Empty;

            public PropertyDescriptorCollection GetProperties(Attribute[] attributes) => BuildProps();
            public PropertyDescriptorCollection GetProperties() => BuildProps();
            public object GetPropertyOwner(PropertyDescriptor pd) => this;

            /// <summary>
            /// Same C01…Cn layout as the colour view, driven by the stream's current channel count.
            /// </summary>
            private PropertyDescriptorCollection BuildProps()
            {
                var list = new List<PropertyDescriptor>();
                int n = Math.Max(0, _getChannelCount());
                for (int i = 1; i <= n; i++)
                {
                    var chKey = "C" + i.ToString("00");
                    list.Add(new RecordPropertyDescriptor(_getBackup, _stationName, chKey));
                }
                return new PropertyDescriptorCollection(list.ToArray(), true);
            }

            /// <summary>
            /// One Record switch, found by station name and channel key, both compared with case
            /// ignored.
            /// </summary>
            private sealed class RecordPropertyDescriptor : PropertyDescriptor
            {
                private readonly Func<BackupSettings.BackupData> _getBackup;
                private readonly string _station;
                private readonly string _chKey;

                public RecordPropertyDescriptor(Func<BackupSettings.BackupData> getBackup, string stationName, string chKey)
                    : base(chKey, null)
                {
                    _getBackup = getBackup;
                    _station = stationName ?? "";
                    _chKey = chKey;
                }

                public override Type ComponentType => typeof(ChannelRecordView);
                public override bool IsReadOnly => false;
                public override Type PropertyType => typeof(bool);

                public override bool CanResetValue(object component) => false;

                /// <summary>
                /// A missing root, station list, station, channel list or channel reads as true, so
                /// a channel with no entry counts as recorded.
                /// </summary>
                public override object GetValue(object component)
                {
                    var root = _getBackup();
                    if (root == null || root.Stations == null) return true;

                    var s = root.Stations.Find(x => string.Equals(x.StationName ?? "", _station, StringComparison.OrdinalIgnoreCase));
                    if (s == null || s.Channels == null) return true;

                    var ch = s.Channels.Find(c => string.Equals(c.ChannelName ?? "", _chKey, StringComparison.OrdinalIgnoreCase));
                    return ch != null ? ch.Record : true;
                }

                public override void ResetValue(object component) { /* no-op */ }

                /// <summary>
                /// Creates whatever is missing on the way down: the station list, a station entry
                /// with Combined true, its channel list and the channel itself. A value that isn't
                /// a bool is stored as false, and a null root is ignored.
                /// </summary>
                public override void SetValue(object component, object value)
                {
                    bool v = value is bool ? (bool)value : false;

                    var root = _getBackup();
                    if (root == null) return;
                    if (root.Stations == null) root.Stations = new List<StationSettings>();

                    var s = root.Stations.Find(x => string.Equals(x.StationName ?? "", _station, StringComparison.OrdinalIgnoreCase));
                    if (s == null)
                    {
                        s = new StationSettings { StationName = _station, Combined = true, Channels = new List<ChannelSettings>() };
                        root.Stations.Add(s);
                    }
                    if (s.Channels == null) s.Channels = new List<ChannelSettings>();

                    var ch = s.Channels.Find(c => string.Equals(c.ChannelName ?? "", _chKey, StringComparison.OrdinalIgnoreCase));
                    if (ch == null)
                    {
                        ch = new ChannelSettings { ChannelName = _chKey, Record = v };
                        s.Channels.Add(ch);
                    }
                    else
                    {
                        ch.Record = v;
                    }
                }

                public override bool ShouldSerializeValue(object component) => true;
            }
        }
        /// <summary>
        /// Streams are written first; if any step throws, the later ones do not run, and
        /// btnSave_Click reports the error and keeps the dialog open.
        /// </summary>
        private void SaveBackToFiles()
        {
            StreamManager.CopyFrom(_cfgStreams);
            StreamManager.Save();
            BackupSettings.ApplySnapshot(this._cfgBackUp);
            BackupSettings.Save();
        }
        /// <summary>
        /// Runs on every close, including after Save and Cancel. After the base handler, a dirty
        /// dialog asks for confirmation. No cancels the close and keeps the dialog open; Yes lets
        /// it close with the working copies unsaved.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (_dirty)
            {
                var sure = RadMessageBox.Show(this, "There are unsaved changes in the configuration. " +
                    "Are you shure that you want to exit without saving?",
                    "Save", MessageBoxButtons.YesNo, RadMessageIcon.Question);
                if (sure == DialogResult.No)
                {
                    e.Cancel = true;
                }
            }
        }
        /// <summary>
        /// Selecting a category header or any row inside it updates the index. A null item leaves
        /// the index unchanged, and a row with no station number sets it to -1.
        /// </summary>
        private void OnSelectedGridItemChanged(object sender, RadPropertyGridEventArgs e)
        {
            var item = e.Item;
            if (item == null) return;

            gSelectedStationIndex = ExtractStationIndexForStationGrid(item);
        }
        /// <summary>
        /// Walks from the item up through its parents and stops at the first name, category or
        /// label that carries a station number, converting it from one-based to zero-based; a
        /// number of 0 gives 0. With category "Station 03: [ABC]" the category test matches and
        /// returns 2. Returns -1 when nothing on the chain matches.
        /// </summary>
        private static int ExtractStationIndexForStationGrid(PropertyGridItemBase item)
        {
            for (var p = item; p != null; p = p.Parent)
            {
                // 1) match unique item name "S01_…"
                if (!string.IsNullOrEmpty(p.Name))
                {
                    var mName = Regex.Match(p.Name, @"^S(\d{1,3})\b", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                    if (mName.Success && int.TryParse(mName.Groups[1].Value, out int idxFromName))
                        return idxFromName <= 0 ? 0 : idxFromName - 1;
                }

                // 2) Any PropertyGridItem with Category (works on leaves even if their own label has no number)
                if (p is PropertyGridItem it && !string.IsNullOrEmpty(it.Category))
                {
                    // The \b after the digits needs a non-word character next, which the colon in
                    // the category title provides.
                    var mCat = Regex.Match(it.Category, @"\bStation\s*(\d{1,3})\b", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                    if (mCat.Success && int.TryParse(mCat.Groups[1].Value, out int idxFromCat))
                        return idxFromCat <= 0 ? 0 : idxFromCat - 1;
                }

                // 3) Fallback: group header like "Station NN"
                if (!string.IsNullOrEmpty(p.Label))
                {
                    // Anchored at the start, so it matches only labels that begin with "Station"
                    // and a number.
                    var mLabel = Regex.Match(p.Label, @"^\s*Station\s*(\d{1,3})\b", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                    if (mLabel.Success && int.TryParse(mLabel.Groups[1].Value, out int idxFromLabel))
                        return idxFromLabel <= 0 ? 0 : idxFromLabel - 1;
                }
            }
            return -1;
        }
        /// <summary>
        /// Reads a station's Combined flag. It defaults to true when there are no settings, no
        /// station list, an empty name or no matching entry.
        /// </summary>
        static bool GetCombined(BackupSettings.BackupData root, string stationName)
        {
            if (root == null || root.Stations == null) return true;
            if (string.IsNullOrEmpty(stationName)) return true;

            var s = root.Stations.Find(x =>
                string.Equals(x.StationName ?? "", stationName ?? "", StringComparison.OrdinalIgnoreCase));
            if (s == null) return true;

            return s.Combined;
        }

        /// <summary>
        /// Writes the flag, creating the station list or a new entry with an empty channel list
        /// when missing. An empty name is ignored.
        /// </summary>
        static void SetCombined(BackupSettings.BackupData root, string stationName, bool value)
        {
            if (root == null) return;
            if (string.IsNullOrEmpty(stationName)) return;

            if (root.Stations == null)
                root.Stations = new List<StationSettings>();

            var s = root.Stations.Find(x =>
                string.Equals(x.StationName ?? "", stationName ?? "", StringComparison.OrdinalIgnoreCase));

            if (s == null)
            {
                s = new StationSettings { StationName = stationName, Combined = value, Channels = new List<ChannelSettings>() };
                root.Stations.Add(s);
            }
            else
            {
                s.Combined = value;
            }
        }
        private void btnSave_Click(object sender, EventArgs e)
        {
            _dirty = true;
            // Write to disk
            if (_dirty)
            {
                // A successful save clears _dirty, so the Close below passes OnFormClosing without
                // the unsaved-changes prompt.
                try { SaveBackToFiles(); _dirty = false; }
                catch (Exception ex)
                {
                    // On failure the message is shown and the dialog stays open and still dirty,
                    // so the user can retry or cancel.
                    RadMessageBox.Show(this, "Failed to save configuration:\n" + ex.Message,
                        "Error", MessageBoxButtons.OK, RadMessageIcon.Error);
                    return;
                }
            }

            DialogResult = DialogResult.OK;
            Close();
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Close alone makes ShowDialog return Cancel; setting DialogResult first would raise
            // FormClosing, and so the unsaved-changes prompt, a second time under Mono.
            Close();
        }
        /// <summary>
        /// Supplies a folder picker for the BackupPath row only; every other row keeps its default
        /// editor.
        /// </summary>
        private void gridGeneral_EditorRequired(object sender, PropertyGridEditorRequiredEventArgs e)
        {
            var pgItem = e.Item as PropertyGridItem;
            if (pgItem == null) return;

            if (string.Equals(pgItem.Name, "BackupPath", StringComparison.OrdinalIgnoreCase))
                e.Editor = new FolderPathEditor();

        }
        #region Stations
        /// <summary>
        /// Opens FormAddStream in add mode, with no stream passed, on the live list. On OK the new
        /// stream gets palette colours, joins the list and gets a new recording entry with all its
        /// channels on, and then the grid is rebuilt.
        /// </summary>
        private void mnuAddStation_Click(object sender, EventArgs e)
        {
            using (var frm = new FormAddStream(_cfgStreams, null))
            {                
                frm._currentStreams = _cfgStreams;
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    _mainForm.SetColorsFromPalette(frm.NewStream, false);
                    _cfgStreams.Add(frm.NewStream);
                    this.reCreateBackupEntry(frm.NewStream.StationName, frm.NewStream.ChannelCount);
                    BindStreamsToPropertyGrid(gridStations, _helper);
                    _mainForm.StreamsChanged = true;
                    // Set after the rebind, because binding clears _dirty.
                    _dirty = true;
                }
            }
        }
        /// <summary>
        /// Edits a clone of the selected stream, so a cancelled dialog leaves the list untouched.
        /// </summary>
        private void mnuEditStation_Click(object sender, EventArgs e)
        {
            if (gSelectedStationIndex < 0 || gSelectedStationIndex >= _cfgStreams.Count)
            {
                RadMessageBox.Show("Select a stream to edit.", "Edit Stream", MessageBoxButtons.OK, RadMessageIcon.Info);
                return;
            }

            var stream = _cfgStreams[gSelectedStationIndex];            // <-- canonical original (used for cleanup)
            var workingClone = stream.Clone();                           // <-- sandbox for edits

            using (var frm = new FormAddStream(_cfgStreams, workingClone))
            {
                frm._currentStreams = _cfgStreams;
                frm.Text = "Edit Stream";
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    // Ordinal comparisons, so a change of letter case alone counts as a change.
                    bool nameChanged = !string.Equals(stream.StationName, workingClone.StationName, StringComparison.Ordinal);
                    bool ipChanged = !string.Equals(stream.IpAddress, workingClone.IpAddress, StringComparison.Ordinal);
                    bool chCountChanged = stream.ChannelCount != workingClone.ChannelCount;
                    bool metaPortChanged = !string.Equals(stream.MetaPort, workingClone.MetaPort, StringComparison.Ordinal);

                    // A change to name, IP or channel count is copied back here, and a change to
                    // the meta port alone below; otherwise the listed stream is left as it was.
                    if (nameChanged || ipChanged || chCountChanged)
                    {
                        // The edited stream gets palette colours again before it is copied into
                        // the list.
                        _mainForm.SetColorsFromPalette(workingClone, false);

                        // Remove backup entries under ORIGINAL name
                        _cfgBackUp.Stations.RemoveAll(s =>
                            string.Equals(s.StationName, stream.StationName, StringComparison.OrdinalIgnoreCase));

                        // Persist staged changes into the live item
                        _cfgStreams[gSelectedStationIndex].CopyFrom(workingClone);

                        // Recreate backup with NEW name/count
                        reCreateBackupEntry(workingClone.StationName, workingClone.ChannelCount);

                        // The rebuild is needed because the category title and the record view
                        // still hold the station name from the last bind. The old entry was
                        // removed first, so the recreated one starts with Combined true and every
                        // channel recording, whatever was set before.
                        BindStreamsToPropertyGrid(gridStations, _helper);
                        // Set after the rebind, because binding clears _dirty.
                        _dirty = true;
                        _mainForm.StreamsChanged = true;
                    }
                    else if (metaPortChanged)
                    {
                        // The recording entry is kept, since the station and its channels are the same.
                        _cfgStreams[gSelectedStationIndex].CopyFrom(workingClone);
                        // Rebinding shows the new port, and _dirty is set again afterwards because
                        // binding cleared it.
                        BindStreamsToPropertyGrid(gridStations, _helper);
                        _dirty = true;
                        _mainForm.StreamsChanged = true;
                    }
                }
            }
        }
        /// <summary>
        /// Deletes the selected station after confirmation. Every stream and recording entry with
        /// that name is removed, with case ignored.
        /// </summary>
        private void mnuDeleteStation_Click(object sender, EventArgs e)
        {
            if (gSelectedStationIndex < 0 || gSelectedStationIndex >= _cfgStreams.Count)
            {
                RadMessageBox.Show("Select a stream to delete.", "Delete Stream", MessageBoxButtons.OK, RadMessageIcon.Info);
                return;
            }
            var stream = _cfgStreams[gSelectedStationIndex];
            string station = stream.StationName;

            if (System.Windows.Forms.MessageBox.Show($"Are you sure you want to delete station “{station}”?", "Confirm Delete",
            System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
            {
                // remove station from Stations
                _cfgStreams.RemoveAll(s => string.Equals(s.StationName, station, StringComparison.OrdinalIgnoreCase));

                // remove channels
                this._cfgBackUp.Stations.RemoveAll(s => string.Equals(s.StationName, station, StringComparison.OrdinalIgnoreCase));

                // persist backup settings
                BackupSettings.Save();

                // Later stations move up one place and the rebind renumbers them.
                // gSelectedStationIndex keeps its old value, so it may now point at the next
                // station or past the end, which the range checks above catch.
                BindStreamsToPropertyGrid(gridStations, _helper);
                _dirty = true;
                _mainForm.StreamsChanged = true;
            }
        }
        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer components, including the context menu created with this
            // container.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panelFooter = new Telerik.WinControls.UI.RadPanel();
            this.btnCancel = new Telerik.WinControls.UI.RadButton();
            this.btnSave = new Telerik.WinControls.UI.RadButton();
            this.gridStations = new Telerik.WinControls.UI.RadPropertyGrid();
            this.nexusPages = new Telerik.WinControls.UI.RadPageView();
            this.pageGeneral = new Telerik.WinControls.UI.RadPageViewPage();
            this.gridGeneral = new Telerik.WinControls.UI.RadPropertyGrid();
            this.pageStations = new Telerik.WinControls.UI.RadPageViewPage();
            this.mnuStations = new Telerik.WinControls.UI.RadContextMenu(this.components);
            this.mnuAddStation = new Telerik.WinControls.UI.RadMenuItem();
            this.mnuEditStation = new Telerik.WinControls.UI.RadMenuItem();
            this.mnuStationsSep1 = new Telerik.WinControls.UI.RadMenuSeparatorItem();
            this.mnuDeleteStation = new Telerik.WinControls.UI.RadMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.panelFooter)).BeginInit();
            this.panelFooter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnCancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnSave)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridStations)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nexusPages)).BeginInit();
            this.nexusPages.SuspendLayout();
            this.pageGeneral.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridGeneral)).BeginInit();
            this.pageStations.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // panelFooter
            // 
            this.panelFooter.Controls.Add(this.btnCancel);
            this.panelFooter.Controls.Add(this.btnSave);
            this.panelFooter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelFooter.Location = new System.Drawing.Point(0, 627);
            this.panelFooter.Name = "panelFooter";
            this.panelFooter.Size = new System.Drawing.Size(500, 43);
            this.panelFooter.TabIndex = 9;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(375, 11);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(110, 24);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(245, 11);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(110, 24);
            this.btnSave.TabIndex = 0;
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // gridStations
            // 
            this.gridStations.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridStations.Location = new System.Drawing.Point(0, 0);
            this.gridStations.Name = "gridStations";
            this.gridStations.Size = new System.Drawing.Size(479, 579);
            this.gridStations.TabIndex = 10;
            // 
            // nexusPages
            // 
            this.nexusPages.Controls.Add(this.pageGeneral);
            this.nexusPages.Controls.Add(this.pageStations);
            this.nexusPages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.nexusPages.Location = new System.Drawing.Point(0, 0);
            this.nexusPages.Name = "nexusPages";
            this.nexusPages.SelectedPage = this.pageStations;
            this.nexusPages.Size = new System.Drawing.Size(500, 627);
            this.nexusPages.TabIndex = 11;
            // 
            // pageGeneral
            // 
            this.pageGeneral.Controls.Add(this.gridGeneral);
            this.pageGeneral.ItemSize = new System.Drawing.SizeF(98F, 28F);
            this.pageGeneral.Location = new System.Drawing.Point(10, 37);
            this.pageGeneral.Name = "pageGeneral";
            this.pageGeneral.Size = new System.Drawing.Size(479, 382);
            this.pageGeneral.Text = "General Settings";
            // 
            // gridGeneral
            // 
            this.gridGeneral.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridGeneral.Location = new System.Drawing.Point(0, 0);
            this.gridGeneral.Name = "gridGeneral";
            this.gridGeneral.Size = new System.Drawing.Size(479, 382);
            this.gridGeneral.TabIndex = 11;
            // 
            // pageStations
            // 
            this.pageStations.Controls.Add(this.gridStations);
            this.pageStations.ItemSize = new System.Drawing.SizeF(95F, 28F);
            this.pageStations.Location = new System.Drawing.Point(10, 37);
            this.pageStations.Name = "pageStations";
            this.pageStations.Size = new System.Drawing.Size(479, 579);
            this.pageStations.Text = "Station Settings";
            // 
            // mnuStations
            // 
            this.mnuStations.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.mnuAddStation,
            this.mnuEditStation,
            this.mnuStationsSep1,
            this.mnuDeleteStation});
            // 
            // mnuAddStation
            // 
            this.mnuAddStation.Name = "mnuAddStation";
            this.mnuAddStation.Text = "Add Station";
            this.mnuAddStation.Click += new System.EventHandler(this.mnuAddStation_Click);
            // 
            // mnuEditStation
            // 
            this.mnuEditStation.Name = "mnuEditStation";
            this.mnuEditStation.Text = "Edit Station";
            this.mnuEditStation.Click += new System.EventHandler(this.mnuEditStation_Click);
            // 
            // mnuStationsSep1
            // 
            this.mnuStationsSep1.Name = "mnuStationsSep1";
            this.mnuStationsSep1.Text = "radMenuSeparatorItem1";
            this.mnuStationsSep1.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mnuDeleteStation
            // 
            this.mnuDeleteStation.Name = "mnuDeleteStation";
            this.mnuDeleteStation.Text = "Delete Station";
            this.mnuDeleteStation.Click += new System.EventHandler(this.mnuDeleteStation_Click);
            // 
            // NexusConfig
            // 
            this.ClientSize = new System.Drawing.Size(500, 670);
            this.ControlBox = false;
            this.Controls.Add(this.nexusPages);
            this.Controls.Add(this.panelFooter);
            this.Name = "NexusConfig";
            // 
            // 
            // 
            this.RootElement.ApplyShapeToControl = true;
            this.Text = "Nexus Configuration";
            ((System.ComponentModel.ISupportInitialize)(this.panelFooter)).EndInit();
            this.panelFooter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.btnCancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnSave)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridStations)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nexusPages)).EndInit();
            this.nexusPages.ResumeLayout(false);
            this.pageGeneral.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridGeneral)).EndInit();
            this.pageStations.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
