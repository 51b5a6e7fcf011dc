/*
 * Rebuilds the station list from the current streams and drops earlier entries. Each stream gets
 * one combined station with channels named C01, C02 and so on, none set to record.
 */
using System.Collections.Generic;

namespace SeedLinkGUI
{
    public class BackupSettingsManager
    {
        public List<StationSettings> Stations { get; set; } = new List<StationSettings>();

        public void LoadFromCurrentStreams(IEnumerable<StreamInfo> streams)
        {
            Stations.Clear();

            foreach (var stream in streams)
            {
                var station = new StationSettings
                {
                    StationName = stream.StationName,
                    Combined = true 
                };

                for (int i = 0; i < stream.ChannelCount; i++)
                {
                    // D2 pads to two digits: index 0 gives C01 and index 9 gives C10, while the
                    // hundredth channel gives C100.
                    string channelName = $"C{(i + 1):D2}";
                    station.Channels.Add(new ChannelSettings
                    {
                        ChannelName = channelName,
                        Record = false
                    });
                }

                Stations.Add(station);
            }
        }
    }
}
