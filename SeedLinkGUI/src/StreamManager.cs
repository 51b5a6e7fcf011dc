/*
 * Keeps the application's streams in one shared static list guarded by a lock, and moves them to
 * and from a streams.json file in the application directory. Readers get deep copies through
 * GetSnapshot. CopyFrom clones incoming items first and then swaps the list contents under the
 * lock, so the lock is never held during cloning or file work. Load also turns each stream's
 * stored channel colours into display colours.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Collections.Generic;
namespace SeedLinkGUI
{
    public static class StreamManager
      {
            public static List<StreamInfo> Streams = new List<StreamInfo>();
            private static readonly object _sync = new object();

            public static List<StreamInfo> DeepCloneStreams(List<StreamInfo> source)
            {
                var clone = new List<StreamInfo>();
                // A null source yields an empty list, and null entries are carried over as nulls
                // rather than dropped.
                if (source == null) return clone;
                for (int i = 0; i < source.Count; i++)
                {
                    var s = source[i];
                    clone.Add(s == null ? null : s.Clone());
                }
                return clone;
            }

            public static List<StreamInfo> GetSnapshot()
            {
                lock (_sync) return DeepCloneStreams(Streams);
            }

            public static void CopyFrom(IEnumerable<StreamInfo> other)
            {
                var local = new List<StreamInfo>();
                if (other != null)
                {
                    foreach (var s in other) local.Add(s == null ? null : s.Clone());
                }
                lock (_sync)
                {
                    // Clear and AddRange refill the existing list instead of replacing it, so code
                    // holding the Streams reference still sees the new contents.
                    Streams.Clear();
                    Streams.AddRange(local);
                }
            }

            public static void Load()
            {
                string appDir = dxHelper.Dir_NexusApp();
                string filePath = System.IO.Path.Combine(appDir, "streams.json");
                // When there is no file, the current streams are left as they are.
                if (!File.Exists(filePath)) return;

                string json = File.ReadAllText(filePath);
                // A file holding JSON null deserializes to null and is treated as an empty list.
                var loaded = JsonConvert.DeserializeObject<List<StreamInfo>>(json) ?? new List<StreamInfo>();
                CopyFrom(loaded);
            
                foreach (var stream in Streams)
                {
                    if (stream.ChannelColors != null)
                    {
                        foreach (var kvp in stream.ChannelColors)
                        {
                            var shortChannelName = kvp.Key;             // e.g. "SLZ"
                            var colorString = kvp.Value ?? "";  // preserve hex/name
                            // For station "ST01" and channel key "SLZ", the display name is
                            // "ST01_SLZ".
                            var seismogramName = $"{stream.StationName}_{shortChannelName}";

                            try
                            {
                                System.Drawing.Color color;

                                if (colorString.StartsWith("#"))
                                {
                                    color = System.Drawing.ColorTranslator.FromHtml(colorString);
                                }
                                else
                                {
                                    // An unknown name gives a colour whose four components are all
                                    // zero, which the check below replaces with blue. An empty
                                    // string takes this path too.
                                    color = System.Drawing.Color.FromName(colorString);
                                    // treat unknown / default as invalid -> fallback
                                    if (color.A == 0 && color.R == 0 && color.G == 0 && color.B == 0
                                        && !string.Equals(colorString, "Black", StringComparison.OrdinalIgnoreCase))
                                    {
                                        color = System.Drawing.Color.Blue;
                                    }
                                }

                                DisplaySettings.SetColor(seismogramName, color);
                            }
                            catch
                            {
                                // A malformed hex string makes FromHtml throw, and the channel
                                // still gets blue.
                                DisplaySettings.SetColor(seismogramName, System.Drawing.Color.Blue);
                            }
                        }
                    }
                }
            }

            public static void Save()
            {
                // Serializes a cloned snapshot so the lock is released before the JSON and file
                // work. The file is overwritten in full.
                var snapshot = GetSnapshot();
                string json = JsonConvert.SerializeObject(snapshot, Newtonsoft.Json.Formatting.Indented);
                string appDir = dxHelper.Dir_NexusApp();
                string filePath = System.IO.Path.Combine(appDir, "streams.json");
                File.WriteAllText(filePath, json);
            }

        }
}
