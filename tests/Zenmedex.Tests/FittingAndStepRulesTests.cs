/*
 * Checks rules of the fitting and show-step classes. A fitting written to XML and read back keeps
 * its name, maker, footprint, channel configuration and channel names, including names with XML's
 * special characters. Changing the footprint trims or pads the channel list. A copied fitting gets
 * its own channel objects. Step hold and fade times are counted in 25 ms ticks and capped at 1500
 * seconds.
 */
using System.Linq;
using System.Xml;
using Xunit;
using Zenmedex.objects_classes;

namespace Zenmedex.Tests
{
    public class FittingAndStepRulesTests
    {
        [Fact]
        public void Fitting_SavedToTheLibraryAndLoadedBack_KeepsItsDetails()
        {
            FittingDetails fitting = new FittingDetails(3) { Name = "Par 64", Manufacturer = "Acme", ChConfig = "RGB" };
            fitting.DMXFootprint = 3;
            fitting.ChannelNameList[0].Name = "Red";
            fitting.ChannelNameList[1].Name = "Green";
            fitting.ChannelNameList[2].Name = "Blue";

            XmlDocument saved = new XmlDocument();
            // Reloading from the markup text, rather than passing the document object along, makes
            // the names pass through serialization and parsing before the constructor reads them.
            saved.LoadXml(fitting.FittingToXMLDoc().OuterXml);   // as the .512Fit file is read back
            FittingDetails loaded = new FittingDetails(saved, 7);

            Assert.Equal("Par 64", loaded.Name);
            Assert.Equal("Acme", loaded.Manufacturer);
            Assert.Equal(3, loaded.DMXFootprint);
            Assert.Equal("RGB", loaded.ChConfig);
            Assert.Equal(new[] { "Red", "Green", "Blue" }, loaded.ChannelNameList.Select(ch => ch.Name));

            // An ampersand and angle brackets must be escaped when written and come back unchanged
            // when read.
            fitting.Manufacturer = "Smith & Co";   // XML's own characters in the names
            fitting.ChannelNameList[0].Name = "Red <1>";
            // This second round trip hands the generated document straight to the constructor,
            // with no reload from text.
            loaded = new FittingDetails(fitting.FittingToXMLDoc(), 7);
            Assert.Equal(("Smith & Co", "Red <1>"), (loaded.Manufacturer, loaded.ChannelNameList[0].Name));
        }

        [Fact]
        public void ChangingDMXFootprint_TrimsOrExtendsChannelNameList()
        {
            FittingDetails fitting = new FittingDetails(1);
            // Growing the footprint from 1 to 4 keeps the existing channel and names each new one
            // "CH:n", counted from 1.
            fitting.DMXFootprint = 4;
            fitting.ChannelNameList[0].Name = "Dimmer";
            Assert.Equal(new[] { "Dimmer", "CH:2", "CH:3", "CH:4" }, fitting.ChannelNameList.Select(ch => ch.Name));

            // Shrinking the footprint drops channels from the end, so the renamed first channel
            // survives.
            fitting.DMXFootprint = 2;
            Assert.Equal(new[] { "Dimmer", "CH:2" }, fitting.ChannelNameList.Select(ch => ch.Name));
        }

        // FittingConfig.menu_Copy_Click
        [Fact]
        public void RenamingACopiedFittingsChannel_LeavesTheOriginalsName()
        {
            FittingDetails fitting = new FittingDetails(1);
            fitting.ChannelNameList[0].Name = "Dimmer";
            // The copy must hold separate channel objects that share the original's IDs, so
            // renaming one leaves the other as it was.
            FittingDetails copy = new FittingDetails(fitting, 2);
            copy.ChannelNameList[0].Name = "Red";
            Assert.Equal("Dimmer", fitting.ChannelNameList[0].Name);
            Assert.Equal(fitting.ChannelNameList[0].ID, copy.ChannelNameList[0].ID);
        }

        [Fact]
        public void ShowStep_HoldAndFade_StopAt1500s_AndCountIn25msTicks()
        {
            ShowStep step = new ShowStep(1, 0);
            // At 25 ms a tick, 2.5 s gives 2.5 / 0.025 = 100 ticks and 0.5 s gives 20 ticks.
            step.setWait(2.5);
            step.setFade(0.5);
            Assert.Equal(100, step.RawWaitTime);
            Assert.Equal(20, step.RawFadeTime);
            // In double arithmetic 0.3 / 0.025 comes out just under 12, so truncating it would
            // give 11.
            step.setWait(0.3);   // the nearest tick, as numberFadeWaitInputCheck rounds: 12, not 11
            step.setFade(0.3);
            Assert.Equal(12, step.RawWaitTime);
            Assert.Equal(12, step.RawFadeTime);

            // Both values are above the limit, so both clamp to 1500 s, which is 1500 / 0.025 =
            // 60000 ticks.
            step.setWait(2000);
            step.setFade(1501);
            Assert.Equal(1500, step.getWait_seconds());
            Assert.Equal(1500, step.getFade_seconds());
            Assert.Equal(60000, step.RawWaitTime);
            Assert.Equal(60000, step.RawFadeTime);
        }
    }
}
