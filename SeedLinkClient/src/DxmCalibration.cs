/*
 * Plain data shapes that Newtonsoft.Json fills from a station's DXM calibration JSON, with each
 * property bound to the JSON name given in its attribute.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SeedLinkClient
{
    public class DxmMeta
    {
        [JsonProperty("Id")] public string Id { get; set; }
        [JsonProperty("TotalChannels")] public int TotalChannels { get; set; }
        [JsonProperty("DataStatus")] public string DataStatus { get; set; }
        [JsonProperty("DateCreated")] public long DateCreated { get; set; }
        /// <summary>
        /// Keyed by channel number as text; the session looks up the keys "1" through TotalChannels
        /// and skips any that are absent.
        /// </summary>
        [JsonProperty("Calibration")] public Dictionary<string, ChannelCalibration> Calibration { get; set; }
    }

    public class ChannelCalibration
    {
        [JsonProperty("SPS")] public int SamplesPerSecond { get; set; }
        [JsonProperty("Type")] public string Type { get; set; }
        [JsonProperty("Scale")] public double Scale { get; set; }
        [JsonProperty("Offset")] public double Offset { get; set; }
        [JsonProperty("Name")] public string Name { get; set; }
    }
}
