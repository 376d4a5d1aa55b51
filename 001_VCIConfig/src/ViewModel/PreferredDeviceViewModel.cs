/*
 * Keeps the observable list behind the preferred-device picker and the view state around it. Items
 * holds an optional no-device placeholder first, regular devices in ascending serial order, and
 * the add-device button last; Reset, AddDevice and RemoveDevice each restore that layout.
 * AddOrUpdateDevice restarts a device's countdown each time it is called for that serial.
 * RemoveDevicesNotPresent drops only devices that are both missing from the given serial numbers
 * and past that countdown. User actions come out as events: selecting a different device raises
 * PreferredDeviceSelected, and the add and remove commands raise their button events.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using VCIConfig.LangResources;
using LorreLor.Data;
using LorreLor.Settings;
using VocomViewModel;
using VocomViewModel.Wpf;

namespace VCIConfig.ViewModel
{
    internal class PreferredDeviceViewModel : INotifyPropertyChangedDictionaryImpl
    {
        public enum ViewType 
        { 
            Disabled, 
            PreferredDevice, 
            DeviceList,
            // the controller's names for the two views
            PreferredDeviceOnly = PreferredDevice,
            NoPreferredDeviceDefined = DeviceList
        }

        public event EventHandler AddButtonClicked;

        public event EventHandler RemoveButtonClicked;

        public event Action<PreferredDeviceItemViewModel> PreferredDeviceSelected;

        public event EventHandler DeviceListOpened;

        public event EventHandler DeviceListClosed;

        /// <summary>
        /// The flag is set before the event is raised, so handlers already see IsDeviceListOpen as
        /// true.
        /// </summary>
        public void OnDeviceListOpened()
        {
            IsDeviceListOpen = true;
            DeviceListOpened?.Invoke(this, EventArgs.Empty);
        }

        public void OnDeviceListClosed()
        {
            IsDeviceListOpen = false;
            DeviceListClosed?.Invoke(this, EventArgs.Empty);
        }
        
        private readonly PreferredDeviceItemViewModel noDeviceMessage;

        private readonly PreferredDeviceItemViewModel addDeviceButton;
        
        public ObservableCollection<PreferredDeviceItemViewModel> Items { get; } = new ObservableCollection<PreferredDeviceItemViewModel>();

        public PreferredDeviceViewModel() : base(true, false)
        {
            noDeviceMessage = new PreferredDeviceItemViewModel()
            {
                ItemType = PreferredDeviceItemViewModel.ViewType.NoDeviceMessage,
            };
            // The add command's lambda reads the field when it runs, after construction, and
            // passes the button row as sender.
            addDeviceButton = new PreferredDeviceItemViewModel()
            {
                ItemType = PreferredDeviceItemViewModel.ViewType.AddDeviceButton,
                AddCommand = new SimpleCommand(() => { AddButtonClicked?.Invoke(addDeviceButton, EventArgs.Empty); }),
            };
            // The sender is whatever PreferredDevice holds when the command runs, which may be
            // null.
            RemoveCommand = new SimpleCommand(() => { RemoveButtonClicked?.Invoke(PreferredDevice, EventArgs.Empty); });
            // HintText depends on the contents of Items, so every collection change re-announces
            // it.
            Items.CollectionChanged += (sender, e) => NotifyPropertyChanged(nameof(HintText));
            Reset();
        }

        public ViewType ActiveViewType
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

        public PreferredDeviceItemViewModel PreferredDevice
        {
            get
            {
                return GetValue<PreferredDeviceItemViewModel>();
            }
            set
            {
                SetValue(value);
            }
        }

        public PreferredDeviceItemViewModel SelectedItem
        {
            get
            {
                return GetValue<PreferredDeviceItemViewModel>();
            }
            set
            {
                // Selection acts as a one-shot click. A regular device whose serial differs from
                // the current PreferredDevice raises PreferredDeviceSelected; with no
                // PreferredDevice, any device qualifies. Placeholder and add-button rows raise
                // nothing. The selection is then cleared later on the GUI dispatcher through
                // SetValue directly, which bypasses this setter so its logic does not run for
                // null.
                if (SetValue(value) && value != null)
                {
                    if (value.ItemType == PreferredDeviceItemViewModel.ViewType.RegularDevice && value.SerialNumber != PreferredDevice?.SerialNumber)
                    {
                        PreferredDeviceSelected?.Invoke(value);
                    }
                    
                    GuiDispatcher.Dispatcher.BeginInvoke(new Action(() => { SetValue<PreferredDeviceItemViewModel>(null); }));
                }
            }
        }

        [ControlledBy(nameof(ActiveViewType))]
        public Visibility AutoConnectVisibility
        {
            get
            {
                if (ActiveViewType == ViewType.Disabled)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        [ControlledBy(nameof(ActiveViewType))]
        public Visibility NoAutoConnectVisibility
        {
            get
            {
                if (ActiveViewType != ViewType.Disabled)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        [ControlledBy(nameof(ActiveViewType))]
        public Visibility PreferredDeviceVisibility
        {
            get
            {
                if (ActiveViewType != ViewType.PreferredDevice)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        public Visibility LegacyNoDeviceFoundVisibility
        {
            get
            {
                return GetValue<Visibility>();
            }
            set
            {
                SetValue(value);
            }
        }

        public bool IsDeviceListOpen
        {
            get { return GetValue<bool>(); }
            private set { SetValue(value); }
        }

        [ControlledBy(nameof(ActiveViewType))]
        public string HintText
        {
            get
            {
                // Empty in the preferred-device view; elsewhere the hint depends on whether at
                // least one regular device row exists.
                if (ActiveViewType == ViewType.PreferredDevice)
                {
                    return String.Empty;
                }
                if (Items.Any(item => item.ItemType == PreferredDeviceItemViewModel.ViewType.RegularDevice))
                {
                    return Resources.PreferredDeviceSelectHint;
                }
                return Resources.PreferredDeviceNoDevices;
            }
        }

        public SimpleCommand RemoveCommand { get; }

        public Visibility RemoveButtonVisibility
        {
            get
            {
                return GetValue<Visibility>();
            }
            set
            {
                SetValue(value);
            }
        }

        [ControlledBy(nameof(RemoveButtonVisibility))]
        public bool HitTestEnabled
        {
            get
            {
                return RemoveButtonVisibility == Visibility.Visible;
            }
        }

        public void Reset()
        {
            SafeInvoke(() =>
            {
                // Walks backwards so RemoveAt does not shift indexes not yet visited; only the two
                // fixed rows survive.
                for (int i = Items.Count - 1; i >= 0; i--)
                {
                    if (Items[i] != noDeviceMessage && Items[i] != addDeviceButton)
                    {
                        Items.RemoveAt(i);
                    }
                }

                // Restores the empty layout: placeholder first, add button last.
                if (!Items.Contains(noDeviceMessage))
                {
                    Items.Insert(0, noDeviceMessage);
                }
                if (!Items.Contains(addDeviceButton))
                {
                    Items.Add(addDeviceButton);
                }

                SelectedItem = null;
            });
        }

        /// <summary>
        /// Variant is derived from the serial number, and for the USBStick variant the connection
        /// is forced to Wireless whatever is passed. A null quality becomes the enum's default of
        /// zero, which shows no signal icon.
        /// </summary>
        public PreferredDeviceItemViewModel CreateDevice(int serialNumber, WlanQuality? wlanQuality = null, ConnectionType connectionType = ConnectionType.Unknown)
        {
            return new PreferredDeviceItemViewModel
            {
                ItemType = PreferredDeviceItemViewModel.ViewType.RegularDevice,
                SerialNumber = serialNumber,
                Variant = (Variant)Vocom2Helper.GetVariantBySN(serialNumber),
                ConnectionType = ((Variant)Vocom2Helper.GetVariantBySN(serialNumber) == Variant.USBStick) ? ConnectionType.Wireless : connectionType,
                WlanQuality = wlanQuality.GetValueOrDefault(),
            };
        }
        /// <summary>
        /// CreateDevice always yields a regular row, so this returns the new row rather than null.
        /// </summary>
        public PreferredDeviceItemViewModel AddDevice(int serialNumber, WlanQuality wlanQuality, ConnectionType connectionType = ConnectionType.Unknown)
        {
            PreferredDeviceItemViewModel device = CreateDevice(serialNumber, wlanQuality, connectionType);
            return AddDevice(device) ? device : null;
        }

        public bool AddDevice(PreferredDeviceItemViewModel device)
        {
            if (device?.ItemType != PreferredDeviceItemViewModel.ViewType.RegularDevice)
            {
                return false;
            }

            SafeInvoke(() =>
            {
                // If the same item is already listed, nothing changes, yet the method still
                // returns true because this return only leaves the lambda.
                if (Items.Contains(device))
                {
                    return;
                }

                // A real device replaces the placeholder. The add button is re-added if missing so
                // that it is last, which the loop below relies on.
                Items.Remove(noDeviceMessage);
                if (!Items.Contains(addDeviceButton))
                {
                    Items.Add(addDeviceButton);
                }

                // Stops before the last item, the add button, and inserts before the first device
                // with a larger serial. Example: for [10, 30, Add], adding 20 inserts at index 1;
                // adding 40 finds no larger serial and falls through to index Count - 1, just
                // before Add.
                for (int i = 0; i < Items.Count - 1; i++)
                {
                    if (device.SerialNumber < Items[i].SerialNumber)
                    {
                        Items.Insert(i, device);
                        return;
                    }
                }

                Items.Insert(Items.Count - 1, device);
            });

            return true;
        }

        public PreferredDeviceItemViewModel GetDevice(int serialNumber)
        {
            return Items.FirstOrDefault(item => item.ItemType == PreferredDeviceItemViewModel.ViewType.RegularDevice && item.SerialNumber == serialNumber);
        }

        public PreferredDeviceItemViewModel AddOrUpdateDevice(int serialNumber, WlanQuality wlanQuality, ConnectionType connectionType = ConnectionType.Unknown)
        {
            // An existing row is updated in place; its serial does not change, so the sort order
            // stays valid. Either way the countdown restarts.
            PreferredDeviceItemViewModel device = GetDevice(serialNumber);
            if (device == null)
            {
                device = AddDevice(serialNumber, wlanQuality, connectionType);
            }
            else
            {
                device.WlanQuality = wlanQuality;
                device.ConnectionType = ((Variant)Vocom2Helper.GetVariantBySN(serialNumber) == Variant.USBStick) ? ConnectionType.Wireless : connectionType;
            }
            device.RestartHysteresis();
            return device;
        }

        public bool RemoveDevice(int serialNumber)
        {
            return RemoveDevice(GetDevice(serialNumber));
        }

        public bool RemoveDevice(PreferredDeviceItemViewModel device)
        {
            if (device == null)
            {
                return false;
            }
            bool success = false;
            SafeInvoke(() =>
            {
                if (Items.Remove(device))
                {
                    // After a removal, an empty list or the add button at index 0 means no regular
                    // device remains, so the placeholder goes back in front.
                    if (Items.Count == 0 || Items[0] == addDeviceButton)
                    {
                        Items.Insert(0, noDeviceMessage);
                    }
                    success = true;
                }
            });
            return success;
        }

        public void RemoveDevicesNotPresent(IEnumerable<int> presentDevicesSerialNumbers)
        {
            SafeInvoke(() =>
            {
                // The first filter reads HysteresisElapsed on every regular row, so each call
                // ticks down all device counters, present or not. The presence test runs only for
                // rows whose countdown has passed. ToArray materialises the result before any
                // removal, because changing Items while the query still enumerates it would throw.
                PreferredDeviceItemViewModel[] missingDevices = Items
                    .Where(item => item.ItemType == PreferredDeviceItemViewModel.ViewType.RegularDevice && item.HysteresisElapsed)
                    .Where(item => presentDevicesSerialNumbers.All(sn => sn != item.SerialNumber)).ToArray();
                foreach (PreferredDeviceItemViewModel device in missingDevices)
                {
                    RemoveDevice(device);
                }
            });
        }
    }
}
