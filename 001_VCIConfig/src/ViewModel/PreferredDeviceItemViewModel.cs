/*
 * Represents one row of the preferred-device list: a placeholder message, an add button, or a real
 * device. Icons and visibilities are derived from that row type and from the device's connection.
 * Device rows also carry a countdown. RestartHysteresis resets it, and each read of
 * HysteresisElapsed ticks it down, so a device's removal can be delayed until several checks have
 * passed.
 */
using System;
using System.Windows;
using LorreLor;
using LorreLor.Data;
using LorreLor.Settings;
using VocomViewModel;
using VocomViewModel.Wpf;

namespace VCIConfig.ViewModel
{
    internal class PreferredDeviceItemViewModel : INotifyPropertyChangedDictionaryImpl
    {
        public enum ViewType
        {
            NoDeviceMessage,
            AddDeviceButton,
            RegularDevice,
        }

        /// <summary>
        /// Number of reads before the countdown passes, never below 3. Uses integer division of
        /// 5000 by the update time: 1000 gives 5, while 2000 gives 2, which is raised to 3.
        /// </summary>
        private static readonly int HysteresisStartValue = Math.Max(3, 5000 / Vocom2Registry.DeviceListUpdateTime);

        private int hysteresisValue = HysteresisStartValue;

        public ViewType ItemType
        {
            get
            {
                return GetValue<ViewType>();
            }
            set
            {
                SetValue(value);
            }
        }

        public int SerialNumber
        {
            get
            {
                return GetValue<int>();
            }
            set
            {
                SetValue(value);
            }
        }

        [ControlledBy(nameof(SerialNumber))]
        public string DisplaySerialNumber => $"SN {SerialNumber}";
        
        public Variant Variant
        {
            get
            {
                return GetValue<Variant>();
            }
            set
            {
                SetValue(value);
            }
        }

        public ConnectionType ConnectionType
        {
            get
            {
                return GetValue<ConnectionType>();
            }
            set
            {
                SetValue(value);
            }
        }

        public WlanQuality WlanQuality
        {
            get
            {
                return GetValue<WlanQuality>();
            }
            set
            {
                SetValue(value);
            }
        }

        [ControlledBy(nameof(ConnectionType))]
        [ControlledBy(nameof(WlanQuality))]
        public string WlanQualitySource
        {
            get
            {
                // A USB connection always shows the USB icon, whatever the quality. Otherwise a
                // nonzero quality picks an icon file named after the lowercased enum member. Zero
                // yields null, so there is no icon path.
                if (ConnectionType == ConnectionType.Usb)
                {
                    return "/VCIConfig;component/Resources/USB.png";
                }
                if (WlanQuality != 0)
                {
                    return $"/VCIConfig;component/Resources/Signal_{WlanQuality.ToString().ToLower()}_icon.png";
                }
                return null;
            }
        }

        public SimpleCommand AddCommand
        {
            get
            {
                return GetValue<SimpleCommand>();
            }
            set
            {
                SetValue(value);
            }
        }

        [ControlledBy(nameof(ItemType))]
        public bool IsSelectable
        {
            get
            {
                // Only the placeholder message row is excluded; the add button row counts as
                // selectable.
                return ItemType != ViewType.NoDeviceMessage;
            }
        }

        [ControlledBy(nameof(ItemType))]
        public Visibility NoDeviceMessageVisibility
        {
            get
            {
                if (ItemType != ViewType.NoDeviceMessage)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        [ControlledBy(nameof(ItemType))]
        public Visibility AddDeviceButtonVisibility
        {
            get
            {
                if (ItemType != ViewType.AddDeviceButton)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        [ControlledBy(nameof(ItemType))]
        public Visibility RegularDeviceVisibility
        {
            get
            {
                if (ItemType != ViewType.RegularDevice)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        [ControlledBy(nameof(ItemType))]
        [ControlledBy(nameof(WlanQuality))]
        public Visibility WlanQualityVisibility
        {
            get
            {
                if (ItemType != ViewType.RegularDevice)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        public void RestartHysteresis()
        {
            hysteresisValue = HysteresisStartValue;
        }

        public void ElapseHysteresis()
        {
            // Zero makes the very next read of HysteresisElapsed return true.
            hysteresisValue = 0;
        }

        /// <summary>
        /// Every read decrements, so reading has a side effect. From a start of 5, the reads see 4,
        /// 3, 2, 1 and 0 (false), and only the sixth read sees -1 and returns true. The counter
        /// keeps going negative after that.
        /// </summary>
        public bool HysteresisElapsed => --hysteresisValue < 0;
    }
}
