/*
 * Checks ChannelMappingItem, one row of the channel mapping page built from a stored
 * InitInformationItem and a device list. The tests read the stored mode and device into the row's
 * selections, change them, and watch IsValid, IsChanged and the PropertyChanged events. Row builds
 * each row over a fresh list from Devices, so a row's selection can only match entries of that
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using VCIConfig.ViewModel;
using VocomDevices.LocateDllApi.Constants;
using VocomDevices.LocateDllApi.Structures;
using Xunit;

namespace VCIConfig.Tests
{
    // A row of the channel mapping page starts on the stored section; only a row with a mode and
    // a device is saved, and only a changed one is written.
    public class ChannelMappingTests
    {
        /// <summary>
        /// Three devices: one with a name, and two without a name whose ApiDeviceParams are "NO"
        /// and "ANY". A stored device outside this list leaves the row invalid, as the last test
        /// shows.
        /// </summary>
        private static List<ChannelMappingDevice> Devices() => new List<ChannelMappingDevice>
        {
            new ChannelMappingDevice("7150001", "Truck bay"),
            new ChannelMappingDevice("NO", null),
            new ChannelMappingDevice("ANY", null),
        };

        /// <summary>
        /// Every row is stored under section 2 with the name "Truck bay", so only the mode and the
        /// device differ between tests.
        /// </summary>
        private static ChannelMappingItem Row(string mode, string device) =>
            new ChannelMappingItem(new InitInformationItem { SectionID = 2, Mode = mode, Object = device, Name = "Truck bay" }, Devices());

        [Fact]
        public void StoredSectionIsShownAndAChangeIsTracked()
        {
            ChannelMappingItem row = Row("WIRELESS", "7150001");
            var changed = new List<string>();
            // Collects the names of raised properties so the later asserts can check that each
            // change is announced.
            row.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            Assert.Equal(2u, row.SectionID);
            Assert.Equal(DeviceInformationModeEnum.WIRELESS, row.SelectedMode.ApiMode);
            Assert.Equal("Truck bay", row.ApiDeviceName);
            Assert.True(row.IsValid);
            Assert.False(row.IsChanged);

            // Picking "ANY", whose name is null, makes ApiDeviceName an empty string and marks the
            // row changed.
            row.SelectedDevice = row.Devices.Single(device => device.ApiDeviceParams == "ANY");
            Assert.True(row.IsChanged);
            Assert.Equal("", row.ApiDeviceName);
            Assert.Contains(nameof(row.IsChanged), changed);
            Assert.Contains(nameof(row.ApiDeviceName), changed);

            // Going back to the stored device, then away from the stored mode and back to it,
            // shows that IsChanged compares against the stored values; it is not a flag that any
            // edit sets for good.
            row.SelectedDevice = row.Devices[0];
            row.SelectedMode = row.Modes.Single(mode => mode.ApiMode == DeviceInformationModeEnum.USB);
            Assert.True(row.IsChanged);
            row.SelectedMode = row.Modes.Single(mode => mode.ApiMode == DeviceInformationModeEnum.WIRELESS);
            Assert.False(row.IsChanged);
        }

        // A mode the page does not know leaves the row without one: invalid until one is chosen.
        [Theory]
        [InlineData("BLUETOOTH")]
        [InlineData("7")]
        public void UnknownModeMakesTheRowInvalid(string mode)
        {
            // Neither "BLUETOOTH" nor the number text "7" maps to a mode, so SelectedMode stays
            // null.
            ChannelMappingItem row = Row(mode, "NO");

            Assert.Null(row.SelectedMode);
            Assert.False(row.IsValid);

            // With no stored mode to match, picking any mode counts as a change.
            row.SelectedMode = row.Modes[0];
            Assert.True(row.IsValid);
            Assert.True(row.IsChanged);
        }

        [Fact]
        public void ModeIsReadInAnyCase()
        {
            // Lowercase "auto" maps to AUTO and the row counts as unchanged, so the comparison
            // with the stored mode ignores case as well.
            ChannelMappingItem row = Row("auto", "ANY");

            Assert.Equal(DeviceInformationModeEnum.AUTO, row.SelectedMode.ApiMode);
            Assert.True(row.IsValid);
            Assert.False(row.IsChanged);
        }

        [Fact]
        public void DeviceMissingFromTheListMakesTheRowInvalid()
        {
            // "7150009" is not in Devices, so the row is invalid even though USB is a known mode.
            Assert.False(Row("USB", "7150009").IsValid);
        }
    }
}
