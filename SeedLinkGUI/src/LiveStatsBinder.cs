/*
 * Shows live per-channel statistics in a Telerik property grid, with one category of nine rows for
 * each station and channel pair. The constructor clears the helper's store and groups the grid by
 * category. UpdateChannel creates a channel's rows the first time it sees that channel, then
 * writes the formatted values into them. FocusChannel selects the SPS row of a channel's category.
 * Both public methods move their work onto the grid's UI thread, so they can be called from any
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace SeedLinkGUI
{
    public sealed class LiveStatsBinder
    {
        private readonly RadPropertyGrid _grid;
        private readonly DxPropertyGridHelper _helper;
        /// <summary>
        /// Keys come from Key, so station "ST1" with channel "BHZ" gives "ST1|BHZ"; lookups ignore
        /// case, so "st1|bhz" finds the same rows.
        /// </summary>
        private readonly Dictionary<string, MetricItems> _map =
            new Dictionary<string, MetricItems>(StringComparer.OrdinalIgnoreCase);

        public LiveStatsBinder(RadPropertyGrid grid, DxPropertyGridHelper helper)
        {
            _grid = grid ?? throw new ArgumentNullException(nameof(grid));
            _helper = helper ?? throw new ArgumentNullException(nameof(helper));

            // Clean start for stats grid
            _helper.ResetStore();
            // The store is cleared and then pushed to the grid, so the grid starts with no rows
            // from earlier use.
            _helper.ApplyStoreToGrid();

            _grid.PropertySort = PropertySort.Categorized;
            _grid.ExpandAllGridItems();
        }

        private static string Key(string station, string channel) => $"{station}|{channel}";
        private static string Category(string station, string channel) => $"Station: {station} | Channel: {channel}";

        private void EnsureOnUI(Action action)
        {
            if (_grid.IsDisposed) return;
            // Off the UI thread, the action is posted with BeginInvoke and the caller returns
            // before it runs. Disposal is checked again inside the delegate because the grid may
            // be disposed before the posted call runs.
            if (_grid.InvokeRequired)
            {
                _grid.BeginInvoke(new MethodInvoker(() => { if (!_grid.IsDisposed) action(); }));
                return;
            }
            action();
        }

        // Create items once per channel (append-only)
        private MetricItems EnsureItems(string station, string channel)
        {
            string k = Key(station, channel);
            // A channel already in the map reuses its rows, so repeated updates never add
            // duplicates.
            if (_map.TryGetValue(k, out var items)) return items;

            string cat = Category(station, channel);

            // Append rows without reordering existing ones
            _grid.SuspendLayout();
            try
            {
                items = new MetricItems
                {
                    SPS = _helper.AddToStore(k + ".SPS", "SPS", cat, "Samples per second", true,
                                    () => "—", _ => { }),
                    Buffer = _helper.AddToStore(k + ".Buffer", "Buffer", cat, "Points currently buffered", true,
                                    () => "—", _ => { }),
                    Window = _helper.AddToStore(k + ".Window", "Window", cat, "Seconds in current window", true,
                                    () => "—", _ => { }),
                    Scale = _helper.AddToStore(k + ".Scale", "Scale", cat, "Y scale factor", true,
                                    () => "—", _ => { }),
                    Offset = _helper.AddToStore(k + ".Offset", "Offset", cat, "Y offset", true,
                                    () => "—", _ => { }),
                    Min = _helper.AddToStore(k + ".Min", "MIN", cat, "Minimum value in window", true,
                                    () => "—", _ => { }),
                    Max = _helper.AddToStore(k + ".Max", "MAX", cat, "Maximum value in window", true,
                                    () => "—", _ => { }),
                    Mean = _helper.AddToStore(k + ".Mean", "Mean", cat, "Mean value in window", true,
                                    () => "—", _ => { }),
                    Last = _helper.AddToStore(k + ".Last", "Last rec received", cat, "Timestamp of last sample received", true,
                                    () => "—", _ => { }),
                };

                // The map entry is written only after all nine rows are added. If an AddToStore
                // call throws, the channel stays unmapped, and the finally block still restores
                // layout.
                _map[k] = items;
            }
            finally
            {
                // Layout resumes without an immediate layout pass, and Refresh then repaints the
                // grid once with the new rows.
                _grid.ResumeLayout(false);
                _grid.Refresh();
            }

            return items;
        }

        public void UpdateChannel(string station, string channel, LiveChannelStats s)
        {
            EnsureOnUI(() =>
            {
                var m = EnsureItems(station, channel);

                // Counts are given a unit suffix, for example an SPS of 100 shows as "100 pts".
                m.SPS.Value = $"{s.SPS} pts";
                m.Buffer.Value = $"{s.Buffer} pts";
                m.Window.Value = $"{s.WindowSeconds} sec";
                // Scale and offset are shown with 11 decimal places, so 0.5 shows as
                // "0.50000000000"; min, max and mean use 8.
                m.Scale.Value = s.Scale.ToString("F11");
                m.Offset.Value = s.Offset.ToString("F11");
                m.Min.Value = s.Min.ToString("F8");
                m.Max.Value = s.Max.ToString("F8");
                m.Mean.Value = s.Mean.ToString("F8");
                // Uses the 24-hour "HH" pattern, so 3 pm shows as 15.
                m.Last.Value = s.LastReceived.ToString("yyyy-MM-dd HH:mm:ss");
            });
        }

        // Select the first row of a channel's category
        public void FocusChannel(string station, string channel)
        {
            EnsureOnUI(() =>
            {
                var cat = Category(station, channel);
                // The match is on the category text and the "SPS" label, so both must stay in step
                // with Category and the label passed to AddToStore. The category ignores case, as
                // the map's keys do.
                var first = _grid.Items.OfType<PropertyGridItem>().FirstOrDefault(i =>
                    string.Equals(i.Category, cat, StringComparison.OrdinalIgnoreCase) && i.Label == "SPS");
                // When no row matches, the current selection is left unchanged.
                if (first != null) _grid.SelectedGridItem = first;
            });
        }

        /// <summary>
        /// Holds the nine store items of one channel, so updates set values directly without
        /// searching the grid.
        /// </summary>
        private sealed class MetricItems
        {
            public PropertyStoreItem SPS;
            public PropertyStoreItem Buffer;
            public PropertyStoreItem Window;
            public PropertyStoreItem Scale;
            public PropertyStoreItem Offset;
            public PropertyStoreItem Min;
            public PropertyStoreItem Max;
            public PropertyStoreItem Mean;
            public PropertyStoreItem Last;
        }
    }
}
