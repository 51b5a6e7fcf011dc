/*
 * Keeps the backup settings as static state shared by the whole process, and stores them as
 * indented JSON in backup.json in the app data folder. Load reads the file into a BackupData and
 * passes it to ApplySnapshot; Save goes the other way through CreateSnapshot. Both snapshot
 * methods copy the scalars and deep-clone the station list under one lock, so a snapshot and the
 * live settings never share StationSettings objects.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace SeedLinkGUI
{
    public static class BackupSettings
    {
        public static bool Enabled { get; set; } = false;
        /// <summary>
        /// This initializer runs before the class is first used, and calling it creates the
        /// recording folder on disk.
        /// </summary>
        public static string BackupPath { get; set; } = dxHelper.Dir_NexusRecording();
        public static int SplitIntervalSeconds { get; set; } = 10;
        public static int WindowTimeSize { get; set; } = 20;
        public static int ChannelsInView { get; set; } = 10;
        public static bool EnableLogging { get; set; } = true;

        /// <summary>
        /// The scheme is stored as an enum name string, and the attribute and converter make a
        /// property grid offer only the AppSchemeEnum names. The default is the name of the field
        /// marked DefaultEnumValue, or null if no field has that mark.
        /// </summary>
        [StringEnumValues(typeof(AppSchemeEnum))]
        [System.ComponentModel.TypeConverter(typeof(EnumStringConverter))]
        public static string AppScheme { get; set; } = ListBoxHelper<AppSchemeEnum>.GetDefaultStringValue();



        public static List<StationSettings> Stations { get; set; } = new List<StationSettings>();

        /// <summary>
        /// Resolving this path creates the app data folder if it is missing, so Save can write
        /// without checking for the folder.
        /// </summary>
        private static readonly string SettingsFile =
            Path.Combine(dxHelper.Dir_NexusApp(), "backup.json");

        /// <summary>
        /// Only CreateSnapshot and ApplySnapshot take this lock, and the property accessors do not.
        /// The lock keeps a whole snapshot consistent, not single reads.
        /// </summary>
        private static readonly object _sync = new object();

        public static void Load()
        {
            // If there is no file yet, the in-code defaults stay in place.
            if (!File.Exists(SettingsFile))
                return;

            string json = File.ReadAllText(SettingsFile);
            var data = JsonConvert.DeserializeObject<BackupData>(json);

            // A file that holds JSON null deserializes to null, and the current values are kept.
            // Keys missing from the JSON keep the BackupData defaults, for example
            // SplitIntervalSeconds 10.
            if (data == null)
                return;

            ApplySnapshot(data);
        }

        public static void Save()
        {
            // The snapshot is built under the lock, and serializing and writing then run outside
            // it; the file is overwritten whole.
            BackupData data = CreateSnapshot();
            string json = JsonConvert.SerializeObject(data, Formatting.Indented);
            File.WriteAllText(SettingsFile, json);
        }

        public static BackupData CreateSnapshot()
        {
            lock (_sync)
            {
                BackupData snapshot = new BackupData
                {
                    Enabled = Enabled,
                    BackupPath = BackupPath ?? "",
                    SplitIntervalSeconds = SplitIntervalSeconds,
                    WindowTimeSize = WindowTimeSize,
                    ChannelsInView = ChannelsInView,
                    EnableLogging = EnableLogging,
                    AppScheme = AppScheme,
                    Stations = new List<StationSettings>()
                };

                if (Stations != null)
                {
                    for (int i = 0; i < Stations.Count; i++)
                    {
                        StationSettings s = Stations[i];
                        // Null entries stay null, so the copy keeps the list's count and
                        // positions.
                        snapshot.Stations.Add(s != null ? s.Clone() : null);
                    }
                }

                return snapshot;
            }
        }

        public static void ApplySnapshot(BackupData snapshot)
        {
            if (snapshot == null)
                return;

            lock (_sync)
            {
                Enabled = snapshot.Enabled;
                // A null path becomes an empty string, as it does in CreateSnapshot.
                BackupPath = snapshot.BackupPath ?? "";
                SplitIntervalSeconds = snapshot.SplitIntervalSeconds;
                WindowTimeSize = snapshot.WindowTimeSize;
                ChannelsInView = snapshot.ChannelsInView;
                EnableLogging = snapshot.EnableLogging;
                AppScheme = snapshot.AppScheme;

                // The list is filled locally and assigned in one step, so Stations is never seen
                // half-filled. Later changes to the caller's snapshot do not reach the live
                // settings.
                List<StationSettings> clonedStations = new List<StationSettings>();

                if (snapshot.Stations != null)
                {
                    for (int i = 0; i < snapshot.Stations.Count; i++)
                    {
                        StationSettings s = snapshot.Stations[i];
                        clonedStations.Add(s != null ? s.Clone() : null);
                    }
                }

                Stations = clonedStations;
            }
        }

        public class BackupData
        {
            public bool Enabled { get; set; }
            public string BackupPath { get; set; } = dxHelper.Dir_NexusRecording();
            public int SplitIntervalSeconds { get; set; } = 10;
            public int WindowTimeSize { get; set; } = 20;
            public int ChannelsInView { get; set; } = 10;
            public bool EnableLogging { get; set; } = true;
            public string AppScheme { get; set; } = ListBoxHelper<AppSchemeEnum>.GetDefaultStringValue();



            public List<StationSettings> Stations { get; set; } = new List<StationSettings>();

            /// <summary>
            /// This is a deep copy like CreateSnapshot, except that a null BackupPath stays null.
            /// </summary>
            public BackupData Clone()
            {
                BackupData copy = new BackupData();

                copy.Enabled = Enabled;
                copy.BackupPath = BackupPath;
                copy.SplitIntervalSeconds = SplitIntervalSeconds;
                copy.WindowTimeSize = WindowTimeSize;
                copy.ChannelsInView = ChannelsInView;
                copy.EnableLogging = EnableLogging;
                copy.AppScheme = AppScheme;
                copy.Stations = new List<StationSettings>();

                if (Stations != null)
                {
                    for (int i = 0; i < Stations.Count; i++)
                    {
                        StationSettings s = Stations[i];
                        copy.Stations.Add(s != null ? s.Clone() : null);
                    }
                }

                return copy;
            }

            /// <summary>
            /// Overwrites this instance in place with other's values and cloned stations; a null
            /// other changes nothing.
            /// </summary>
            public void CopyFrom(BackupData other)
            {
                if (other == null)
                    return;

                Enabled = other.Enabled;
                BackupPath = other.BackupPath;
                SplitIntervalSeconds = other.SplitIntervalSeconds;
                WindowTimeSize = other.WindowTimeSize;
                ChannelsInView = other.ChannelsInView;
                EnableLogging = other.EnableLogging;
                AppScheme = other.AppScheme;
                Stations = new List<StationSettings>();

                if (other.Stations != null)
                {
                    for (int i = 0; i < other.Stations.Count; i++)
                    {
                        StationSettings s = other.Stations[i];
                        Stations.Add(s != null ? s.Clone() : null);
                    }
                }
            }
        }
    }
}
