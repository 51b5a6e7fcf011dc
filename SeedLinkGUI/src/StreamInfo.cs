/*
 * Holds one station's stream settings and a map from channel name to color, shown in property
 * grids as an expandable node and marked for Json.NET serialization. Clone and CopyFrom each build
 * a new case-insensitive color dictionary, so a copy never shares its map with the source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;


[JsonObject]
[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]

public class StreamInfo : ICloneable
{
    public string StationName { get; set; }
    public string IpAddress { get; set; }
    public string MetaPort { get; set; }
    public int ChannelCount { get; set; }

    public StreamInfo Clone()
    {
        return new StreamInfo
        {
            StationName = StationName,
            MetaPort = MetaPort,
            IpAddress = IpAddress,
            ChannelCount = ChannelCount,
            ChannelColors = ChannelColors != null
            ? new System.Collections.Generic.Dictionary<string, string>(ChannelColors, System.StringComparer.OrdinalIgnoreCase)
            : new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        };
    }

    object ICloneable.Clone() => this.Clone();

    /// <summary>
    /// other must not be null; if its ChannelColors is null, this object gets an empty map.
    /// </summary>
    public void CopyFrom(StreamInfo other)
    {
        StationName = other.StationName;
        MetaPort = other.MetaPort;
        IpAddress = other.IpAddress;
        ChannelCount = other.ChannelCount;
        ChannelColors = other.ChannelColors != null
        ? new System.Collections.Generic.Dictionary<string, string>(other.ChannelColors, System.StringComparer.OrdinalIgnoreCase)
        : new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
    }
    /// <summary>
    /// Hidden from the property grid; the initializer and both copy paths use a case-insensitive
    /// comparer, so "HHZ" and "hhz" name the same channel.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public System.Collections.Generic.Dictionary<string, string> ChannelColors { get; set; } = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
}
