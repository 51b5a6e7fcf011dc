/*
 * Holds a station's name, its Combined flag and its channel list. Clone and CopyFrom both copy the
 * channels one by one, so no ChannelSettings object is shared between instances.
 */
using System.Collections.Generic;

namespace SeedLinkGUI
{
    public class StationSettings
    {
        public string StationName { get; set; }
        public bool Combined { get; set; } = true;
        public List<ChannelSettings> Channels { get; set; } = new List<ChannelSettings>();
        public StationSettings Clone()
        {
            StationSettings clone = new StationSettings
            {
                StationName = StationName,
                Combined = Combined,
                Channels = new List<ChannelSettings>()
            };
            // A null Channels list clones to an empty one, and null entries are copied as null to
            // keep positions.
            if (Channels != null)
            {
                for (int i = 0; i < Channels.Count; i++)
                {
                    ChannelSettings c = Channels[i];
                    clone.Channels.Add(c != null ? c.Clone() : null);
                }
            }
            return clone;
        }

        public void CopyFrom(StationSettings other)
        {
            if (other == null)
                return;

            StationName = other.StationName;
            Combined = other.Combined;
            // The list is replaced rather than cleared, so a list object held elsewhere is not
            // emptied.
            Channels = new List<ChannelSettings>();

            if (other.Channels != null)
            {
                for (int i = 0; i < other.Channels.Count; i++)
                {
                    ChannelSettings c = other.Channels[i];
                    Channels.Add(c != null ? c.Clone() : null);
                }
            }
        }
    }
}
