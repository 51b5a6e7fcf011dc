/*
 * Holds one channel's name and its record flag. Clone returns a new copy, and CopyFrom overwrites
 * this instance, leaving it unchanged when given null.
 */
namespace SeedLinkGUI
{
    public class ChannelSettings
    {
        public string ChannelName { get; set; }
        public bool Record { get; set; }
        public ChannelSettings Clone()
        {
            return new ChannelSettings
            {
                ChannelName = ChannelName,
                Record = Record
            };
        }

        public void CopyFrom(ChannelSettings other)
        {
            if (other == null)
                return;

            ChannelName = other.ChannelName;
            Record = other.Record;
        }
    }
}
