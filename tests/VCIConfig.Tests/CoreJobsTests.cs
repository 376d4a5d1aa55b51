/*
 * Exercises main window rules that run without WPF. MenuIdArrayTypeConverter turns comma-separated
 * page names into MenuId arrays. PreferredDeviceViewModel keeps its bar items ordered and drops an
 * absent device only after a number of update cycles. TemperatureUnitController persists the
 * chosen unit to the settings. FrameworkMaster's private serial number check is reached by
 * reflection. The bar tests call TestEnvironment.Init before they build the bar.
 */
using System;
using System.Linq;
using System.Reflection;
using LorreLor.Data;
using LorreLor.Settings;
using Tests.Common;
using VCIConfig.Convertor;
using VCIConfig.ViewModel;
using Xunit;
using ItemType = VCIConfig.ViewModel.PreferredDeviceItemViewModel.ViewType;

namespace VCIConfig.Tests
{
    /// <summary>
    /// The WPF-free rules under the main window's jobs: the save buttons' page lists, the
    /// preferred-device bar's list and its serial number entry.
    /// </summary>
    public class CoreJobsTests
    {
        [Fact]
        public void SaveButtonPageListsNameTheirPages()
        {
            // as Vocom2.xaml writes the ShowOn lists of its save buttons
            var converter = new MenuIdArrayTypeConverter();
            // Names are split at the commas, spaces around them are dropped, and the written order
            // is kept.
            Assert.Equal(new[] { MenuId.AutoConnect, MenuId.ChannelsMapping, MenuId.LogConfiguration },
                (MenuId[])converter.ConvertFrom(null, null, "AutoConnect, ChannelsMapping, LogConfiguration"));
            Assert.Equal(new[] { MenuId.Connection }, (MenuId[])converter.ConvertFrom(null, null, "Connection"));

            // One unknown name ("Settings") makes the whole list fail rather than being skipped. A
            // list of only separators and spaces fails too, so no empty array comes back.
            Assert.Throws<ArgumentException>(() => converter.ConvertFrom(null, null, "Connection, Settings"));
            Assert.Throws<ArgumentException>(() => converter.ConvertFrom(null, null, " , "));
        }

        [Fact]
        public void PreferredDeviceBarListsDevicesBySerialBeforeTheAddButton()
        {
            TestEnvironment.Init();
            // A new bar holds only the placeholder message and the add button.
            var bar = new PreferredDeviceViewModel();
            Assert.Equal("NoDeviceMessage AddDeviceButton", string.Join(" ", bar.Items.Select(item => item.ItemType)));

            // Devices are added out of serial order; the bar sorts them ascending and keeps them
            // ahead of the add button.
            bar.AddOrUpdateDevice(7300200, WlanQuality.Good);
            bar.AddOrUpdateDevice(7100100, WlanQuality.Weak);
            // seen again: updated in place
            bar.AddOrUpdateDevice(7300200, WlanQuality.Excellent, ConnectionType.AccessPoint);

            Assert.Equal<int>(new[] { 7100100, 7300200 },
                bar.Items.Where(item => item.ItemType == ItemType.RegularDevice).Select(item => item.SerialNumber));
            Assert.Equal(ItemType.AddDeviceButton, bar.Items.Last().ItemType);
            Assert.Equal(WlanQuality.Excellent, bar.GetDevice(7300200).WlanQuality);
            // Passing ConnectionType.AccessPoint in the update gives the device the Dongle
            // variant.
            Assert.Equal(Variant.Dongle, bar.GetDevice(7300200).Variant);

            Assert.True(bar.RemoveDevice(7100100));
            Assert.True(bar.RemoveDevice(7300200));
            // Removing a serial that is already gone returns false. Once every device is gone, the
            // placeholder message comes back.
            Assert.False(bar.RemoveDevice(7300200));
            Assert.Equal("NoDeviceMessage AddDeviceButton", string.Join(" ", bar.Items.Select(item => item.ItemType)));
        }

        [Fact]
        public void AbsentDeviceLeavesTheBarOnlyAfterItsHysteresis()
        {
            TestEnvironment.Init();
            var bar = new PreferredDeviceViewModel();
            bar.AddOrUpdateDevice(7100100, WlanQuality.Good);
            bar.AddOrUpdateDevice(7300200, WlanQuality.Good);

            // one call an update cycle, as the controller's refresh makes it
            int cycles = 0;
            // The cap of 100 ends the loop if the device never leaves; the count assert then
            // fails.
            while (bar.GetDevice(7100100) != null && cycles < 100)
            {
                bar.RemoveDevicesNotPresent(new[] { 7300200 });
                cycles++;
            }

            // Each call without 7100100 counts one miss, and the device disappears on call Max(3,
            // 5000 / DeviceListUpdateTime) + 1. If DeviceListUpdateTime were 1000, that is max(3,
            // 5) + 1 = 6 calls; if it were 2000, it is max(3, 2) + 1 = 4 calls.
            Assert.Equal(Math.Max(3, 5000 / Vocom2Registry.DeviceListUpdateTime) + 1, cycles);
            // The device that is still reported stays on the bar throughout.
            Assert.NotNull(bar.GetDevice(7300200));
        }

        [Fact]
        public void ChosenTemperatureUnitIsKeptForTheNextStart()
        {
            // the drawer's temperature unit list
            TemperatureUnitViewModel fahrenheit = TemperatureUnitController.SupportedTemperatureUnits.Single(unit => unit.Unit == 'F');
            // Reload re-reads the stored settings and drops unsaved values, so the assert sees the
            // persisted unit and not a cached one. GetCurrentTemperatureUnit hands back the same
            // instance from SupportedTemperatureUnits.
            TemperatureUnitController.SetCurrentTemperatureUnit(fahrenheit);

            VCIConfig.Properties.Settings.Default.Reload();
            Assert.Equal('F', Generics.Utils.PropertiesSettingsUtil.CurrentTemperatureUnit);
            Assert.Same(fahrenheit, TemperatureUnitController.GetCurrentTemperatureUnit());
        }

        [Fact]
        public void PreferredDeviceSerialEntryTakesWlanAdaptersOnly()
        {
            // the input check of the add dialog; 0 refuses the entry
            Func<string, int> serial = input => (int)typeof(FrameworkMaster)
                .GetMethod("ValidateConvertAPSerialNumber", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { input });
            Assert.Equal(7100100, serial("7100100"));
            Assert.Equal(7300200, serial("7300200"));
            // Seven digits alone are not enough: 7200300 is refused like the short "123", while
            // 7100100 and 7300200 pass.
            Assert.Equal(0, serial("7200300"));
            Assert.Equal(0, serial("123"));
        }
    }
}
