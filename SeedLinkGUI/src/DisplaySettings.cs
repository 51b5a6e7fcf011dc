using System;
using System.Collections.Generic;
using System.Drawing;

namespace SeedLinkGUI
{
    /// <summary>
    /// Centralized color settings.
    /// </summary>
    public static class DisplaySettings
    {
        /// <summary>
        /// Used in rotation: channel index 17 wraps back to the first entry.
        /// </summary>
        public static readonly Color[] _palette = new Color[]
        {
            Color.FromArgb(255, 178, 34, 34),
            Color.FromArgb(255, 0, 100, 0),
            Color.FromArgb(255, 0, 0, 139),
            Color.FromArgb(255, 255, 140, 0),
            Color.FromArgb(255, 199, 21, 133),
            Color.FromArgb(255, 148, 0, 211),
            Color.FromArgb(255, 205, 92, 92),
            Color.FromArgb(255, 0, 128, 128),
            Color.FromArgb(255, 184, 134, 11),
            Color.FromArgb(255, 219, 112, 147),
            Color.FromArgb(255, 46, 139, 87),
            Color.FromArgb(255, 128, 128, 128),
            Color.FromArgb(255, 189, 183, 107),
            Color.FromArgb(255, 70, 130, 180),
            Color.FromArgb(255, 106, 90, 205),
            Color.FromArgb(255, 205, 133, 63),
            Color.FromArgb(255, 105, 105, 105),
        };

        private static readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public static IReadOnlyDictionary<string, Color> AllColors => _colors;

        /// <summary>
        /// Unknown keys give blue and do not add an entry.
        /// </summary>
        public static Color GetColor(string key)
        {
            return _colors.TryGetValue(key, out var color) ? color : Color.Blue;
        }

        public static void SetColor(string key, Color c)
        {
            _colors[key] = c;
        }

        /// <summary>
        /// Ensures every channel on every stream has a color entry — either
        /// the stream's own color or a default palette color.
        /// </summary>
        public static void UpdateColors(IEnumerable<StreamInfo> streams)
        {
            if (streams == null) return;
            foreach (var stream in streams)
                UpdateColorsForStation(stream);
        }

        /// <summary>
        /// Keys are "&lt;station&gt;_Cnn". Entries for channels beyond the current count are
        /// dropped, so a station that shrinks loses its extra colours.
        /// </summary>
        public static void UpdateColorsForStation(StreamInfo stream)
        {
            if (stream == null) return;

            string station = stream.StationName ?? string.Empty;
            var kept = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // A negative count is treated as zero, which prunes every key for this station.
            int count = Math.Max(0, stream.ChannelCount);

            for (int i = 0; i < count; i++)
            {
                string channelId = "C" + (i + 1).ToString("D2");
                string key = station + "_" + channelId;
                Color defaultColor = _palette[i % _palette.Length];

                // If the stream already has a color for this channel,
                // prefer that over the palette default.
                Color? streamColor = null;
                if (stream.ChannelColors != null
                    && stream.ChannelColors.TryGetValue(channelId, out string htmlColor)
                    && !string.IsNullOrEmpty(htmlColor))
                {
                    // A colour string that cannot be parsed falls back to the palette instead of
                    // aborting the update.
                    try { streamColor = ColorTranslator.FromHtml(htmlColor); }
                    catch { /* fall through to default */ }
                }

                _colors[key] = streamColor ?? defaultColor;
                kept.Add(key);
            }

            PruneStationKeysNotIn(station, kept);
        }

        private static void PruneStationKeysNotIn(string station, HashSet<string> keep)
        {
            // With an empty station name the prefix would be just "_", so pruning is skipped.
            if (string.IsNullOrEmpty(station)) return;

            var toRemove = new List<string>();
            // Only keys with no further "_" after the prefix are this station's, so "AB" leaves the
            // colours of station "AB_X" ("AB_X_C01") alone.
            string prefix = station + "_";
            foreach (var kv in _colors)
            {
                if (kv.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                    && kv.Key.IndexOf('_', prefix.Length) < 0
                    && !keep.Contains(kv.Key))
                {
                    toRemove.Add(kv.Key);
                }
            }
            // Keys are removed after the loop, because changing the dictionary while enumerating
            // it throws.
            for (int i = 0; i < toRemove.Count; i++)
                _colors.Remove(toRemove[i]);
        }

        /// <summary>
        /// Drops all color entries for a given station.
        /// </summary>
        public static void ClearStation(string station)
        {
            PruneStationKeysNotIn(station, new HashSet<string>());
        }
    }
}
