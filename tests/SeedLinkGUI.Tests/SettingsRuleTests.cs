using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Telerik.WinControls.UI;
using Xunit;

namespace SeedLinkGUI.Tests
{
    /// <summary>The rules the settings dialogs rest on.</summary>
    public class SettingsRuleTests
    {
        /// <summary>Calls one of NexusConfig's private static rules.</summary>
        private static object Rule(string name, params object[] args)
        {
            // Invoke wraps anything the rule throws in a TargetInvocationException. Rethrowing the
            // inner exception lets a test see the rule's own exception type.
            try { return typeof(NexusConfig).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        /// <summary>
        /// Single throws when no item, or more than one item, carries the name. A renamed or
        /// duplicated row therefore fails the test here.
        /// </summary>
        private static PropertyGridItem Item(RadPropertyGrid grid, string name) => grid.Items.Single(i => i.Name == name);

        [Fact]
        public void RangeChecksAreInclusiveAndRefuseNonNumbers()
        {
            Assert.Equal((true, ""), DxPropertyGridHelper.IsValidIntegerInRange("ChannelsInView", "1", 1, 20));
            Assert.Equal((true, ""), DxPropertyGridHelper.IsValidIntegerInRange("ChannelsInView", "20", 1, 20));
            // The message keeps each bound inside braces, as in "{1} and {20}", so the expected
            // text includes the literal braces.
            Assert.Equal((false, "The value of ChannelsInView must be between {1} and {20}."), DxPropertyGridHelper.IsValidIntegerInRange("ChannelsInView", "21", 1, 20));
            Assert.Equal((false, "The value of WindowTimeSize must be between {1} and {600}."), DxPropertyGridHelper.IsValidIntegerInRange("WindowTimeSize", "0", 1, 600));
            // "2.5" lies between 1 and 60, so this message shows that a parse failure is reported
            // before any range check.
            Assert.Equal((false, "The input is not a valid integer value."), DxPropertyGridHelper.IsValidIntegerInRange("SplitIntervalSeconds", "2.5", 1, 60));
        }

        [Fact]
        public void StationIndexIsTakenFromTheSelectedRow()
        {
            Gui.Run(() =>
            {
                Gui.TwoStations(1);
                using (var cfg = new NexusConfig(null))
                {
                    var grid = cfg.gridStations;
                    // "S02" maps to index 1. A nested row, such as a channel under S01_Record,
                    // resolves to its station, and a row from the general grid gives -1.
                    Assert.Equal(1, Rule("ExtractStationIndexForStationGrid", Item(grid, "S02_MetaPort")));
                    Assert.Equal(0, Rule("ExtractStationIndexForStationGrid", Item(grid, "S01_Record").GridItems[2]));
                    Assert.Equal(-1, Rule("ExtractStationIndexForStationGrid", Item(cfg.gridGeneral, "WindowTimeSize")));

                    cfg.Show();
                    // Nothing is selected right after Show, so the index stays -1 until a row is
                    // picked.
                    Assert.Equal(-1, cfg.gSelectedStationIndex);
                    grid.SelectedGridItem = Item(grid, "S02_Colors");
                    Assert.Equal(1, cfg.gSelectedStationIndex);
                }
            });
        }

        [Fact]
        public void PruningRemovesColoursAndRecordsAboveTheNewCount()
        {
            var stream = new StreamInfo { StationName = "ST01", ChannelCount = 2 };
            // ChannelCount is 2, so C03 and C12 go. The lower-case "c02" and "Cx", which has no
            // number, are both kept.
            foreach (var key in new[] { "C01", "c02", "C03", "C12", "Cx" })
                stream.ChannelColors[key] = "Red";
            Rule("PruneColorsAboveCount", stream);
            Assert.Equal(new[] { "C01", "c02", "Cx" }, stream.ChannelColors.Keys);

            StationSettings Station(string name) => new StationSettings
            {
                StationName = name,
                Channels = new[] { "C01", "C02", "C03" }.Select(c => new ChannelSettings { ChannelName = c }).ToList()
            };
            var root = new BackupSettings.BackupData { Stations = new List<StationSettings> { Station("st01"), Station("ST02") } };
            // The name match ignores case, so "ST01" prunes "st01" down to C01 while ST02 keeps
            // all three channels.
            Rule("PruneRecordsAboveCount", root, "ST01", 1);
            Assert.Equal(new[] { 1, 3 }, root.Stations.Select(s => s.Channels.Count));
        }

        [Fact]
        public void CombinedDefaultsToTrueAndIsSetPerStation()
        {
            var root = new BackupSettings.BackupData();
            // A null root, or a root with no entry for the station, reads as true.
            Assert.True((bool)Rule("GetCombined", null, "ST01"));
            Assert.True((bool)Rule("GetCombined", root, "ST01"));
            // An empty station name creates no entry.
            Rule("SetCombined", root, "", false);
            Assert.Empty(root.Stations);
            Assert.True((bool)Rule("GetCombined", root, ""));

            Rule("SetCombined", root, "ST01", false);
            // Two differently cased names update one entry rather than adding a second.
            Rule("SetCombined", root, "st01", false);
            Assert.False((bool)Rule("GetCombined", root, "ST01"));
            Assert.Single(root.Stations);
        }

        [Fact]
        public void EditsStayInTheDialogsCopiesUntilSave()
        {
            Gui.Run(() =>
            {
                Gui.TwoStations(1);
                using (var cfg = new NexusConfig(null))
                {
                    cfg.Show();
                    cfg.gridStations.PerformEdit(Item(cfg.gridStations, "S01_Combined"), "False");
                    cfg.gridStations.PerformEdit(Item(cfg.gridStations, "S01_Colors").GridItems[0], "Red");
                    cfg.gridGeneral.PerformEdit(Item(cfg.gridGeneral, "WindowTimeSize"), "30");
                    // Grid edits leave BackupSettings and StreamManager untouched until Save is
                    // clicked.
                    Assert.True(BackupSettings.Stations[0].Combined);
                    Assert.Empty(StreamManager.Streams[0].ChannelColors);
                    Assert.Equal(20, BackupSettings.WindowTimeSize);

                    Gui.Get<RadButton>(cfg, "btnSave").PerformClick();
                    Assert.False(BackupSettings.Stations[0].Combined);
                    Assert.Equal("Red", StreamManager.Streams[0].ChannelColors["C01"]);
                    Assert.Equal(30, BackupSettings.WindowTimeSize);
                }
            });
        }
    }
}
