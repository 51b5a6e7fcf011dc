/*
 * Drives FormAddStream on the shared UI thread through Gui. Fill writes the name and address text
 * boxes through their private fields. PressOk clicks OK while a timer answers any message box and
 * returns its text. The test covers refusals of empty fields and taken names, a new stream
 * returned in NewStream, and an edit written into the instance passed in.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Xunit;

namespace SeedLinkGUI.Tests
{
    /// <summary>FormAddStream's refusals, and what OK gives back for a new and an edited stream.</summary>
    public class FormAddStreamTests
    {
        private static void Fill(FormAddStream form, string name, string ip)
        {
            Gui.Get<RadTextBox>(form, "txtName").Text = name;
            Gui.Get<RadTextBox>(form, "txtIp").Text = ip;
        }

        /// <summary>Presses OK and returns the message shown, or null when none was.</summary>
        private static string PressOk(FormAddStream form)
        {
            // The timer must start before the click, since a modal message box blocks PerformClick
            // until the timer answers it. Stopping it afterwards keeps it from answering a later
            // dialog.
            var answer = Gui.Answer("OK", form);
            Gui.Get<RadButton>(form, "btnOk").PerformClick();
            Gui.Pump(0.5);
            answer.Timer.Stop();
            return answer.Seen;
        }

        [Fact]
        public void RefusesEmptyFieldsAndUsedNames()
        {
            Gui.Run(() =>
            {
                var st01 = new StreamInfo { StationName = "ST01", IpAddress = "127.0.0.1", MetaPort = "80", ChannelCount = 3 };
                var streams = new List<StreamInfo> { st01, new StreamInfo { StationName = "ST02", IpAddress = "127.0.0.1" } };
                using (var form = new FormAddStream(streams, null))
                {
                    form.Show();
                    Gui.Pump(0.3);
                    Fill(form, "", "127.0.0.1");
                    Assert.Contains("must be entered", PressOk(form));
                    // An address of a single space is refused as empty, so blank text counts as
                    // missing.
                    Fill(form, "ST03", " ");
                    Assert.Contains("must be entered", PressOk(form));
                    // st02 matches ST02 only when case is ignored, so the taken-name check is
                    // case-insensitive.
                    Fill(form, "st02", "127.0.0.1");
                    Assert.Contains("already exists", PressOk(form));
                    // None of the three refusals sets NewStream.
                    Assert.Null(form.NewStream);

                    Fill(form, "ST03", "127.0.0.2");
                    // A new name with any filled address is accepted: no message box and
                    // DialogResult OK.
                    Assert.Null(PressOk(form));
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                    Assert.Equal("ST03", form.NewStream.StationName);
                    // The form returns the new stream but does not add it to the list it was
                    // given.
                    Assert.DoesNotContain(form.NewStream, streams);
                }

                // Editing keeps its own name and writes into the instance it was given.
                var copy = st01.Clone();
                using (var form = new FormAddStream(streams, copy))
                {
                    form.Show();
                    Gui.Pump(0.3);
                    // The edit form opens with the values of the copy passed in.
                    Assert.Equal("ST01", Gui.Get<RadTextBox>(form, "txtName").Text);
                    Gui.Get<NumericUpDown>(form, "numChannels").Value = 5;
                    Assert.Null(PressOk(form));
                    Assert.Same(copy, form.NewStream);
                    Assert.Equal(5, copy.ChannelCount);
                    // Clone gives a separate object, so the stream in the list keeps its three
                    // channels.
                    Assert.Equal(3, st01.ChannelCount);
                }
            });
        }
    }
}
