/*
 * Shows and edits the channel mapping stored by the device gate, with one list entry per mapped
 * section, each choosing a mode and a device from a shared device list. PopulateListView reads the
 * sections from the gate, builds the device choices and wraps each section in a ChannelMappingItem
 * whose property changes trigger Validate, which reports dirty and valid state to the main view
 * model. When that view model raises SavePreferences, changed entries are written back section by
 * section and the list is reloaded from the gate. Dispose unsubscribes, resets the dirty state and
 * drops the master, after which UpdateData does nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Generics.Utils;

using VCIConfig.ViewModel;

using VocomDevices;
using VocomDevices.LocateDllApi.Constants;
using VocomDevices.LocateDllApi.Structures;

using LorreLor;
using LorreLor.Data;

namespace VCIConfig.UserControls
{
    public partial class ChannelMapping : UserControl, IDisposable
    {
        #region Fields
        /// <summary>
        /// Bound to the list view; each entry in it stays subscribed to OnModeOrDeviceChanged until
        /// ClearListView removes it.
        /// </summary>
        private readonly ObservableCollection<ChannelMappingItem> channelMappingItemList = new ObservableCollection<ChannelMappingItem>();
        private FrameworkMaster master;
        private readonly MainWindowViewModel m_mmvmViewModel;
        private bool disposed;
        #endregion

        #region Constructor
        /// <summary>
        /// The list view binds to the entry collection while the rest of the control binds to the
        /// main view model; loading waits for the Loaded event.
        /// </summary>
        public ChannelMapping(FrameworkMaster master, MainWindowViewModel mmvmViewModel)
        {
            this.master = master;
            m_mmvmViewModel = mmvmViewModel;
            InitializeComponent();

            Loaded += ChannelMapping_Loaded;

            lvwChannelMapping.DataContext = channelMappingItemList;
            DataContext = mmvmViewModel;
        }

        private void ChannelMapping_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateData();

            if (m_mmvmViewModel != null)
            {
                // Subscribed once however often Loaded runs, so Dispose removes it.
                m_mmvmViewModel.SavePreferences -= SavePreferences;
                m_mmvmViewModel.SavePreferences += SavePreferences;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Rebuilds the entries from the gate and refreshes the dirty and valid state; returns
        /// without effect once disposed or when no master is set.
        /// </summary>
        public void UpdateData()
        {
            if (disposed)
            {
                return;
            }

            if (master == null)
            {
                return;
            }

            PopulateListView();
            Validate();
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls no-ops; the dirty state the entries reported is
        /// reset before they are cleared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (m_mmvmViewModel != null)
                    {
                        m_mmvmViewModel.SavePreferences -= SavePreferences;
                        m_mmvmViewModel.ResetPreferencesDirty();
                    }

                    DataContext = null;
                    ClearListView();
                    master = null;
                }

                disposed = true;
            }
        }
        #endregion

        #region Handler
        private void ChannelMappingViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Does nothing unless the application's main window is a Vocom2.
        /// </summary>
        private void GoBackClick(object sender, RoutedEventArgs e)
        {
            (Application.Current?.MainWindow as Vocom2)?.DefaultMenuClick(null, null);
        }

        /// <summary>
        /// Handles the save request for this page. e.Success is only narrowed by AND or set false
        /// here, so its starting value comes from the raiser. If the section numbers can't be read,
        /// nothing is written and the gate's result code is passed back.
        /// </summary>
        private void SavePreferences(object sender, SaveConfigurationEventArgs e)
        {
            if (master == null)
            {
                return;
            }

            e.Handled = true;
            Mouse.OverrideCursor = Cursors.Wait;

            LocateApiResult locateApiResult = master.mVocom2DeviceGate.GetDeviceNumbers(out List<uint> deviceIds); // this function is referenced by GetDevices();

            if (locateApiResult != LocateApiResult.Ok)
            {
                e.Success = false;
                e.Message = LangResources.Resources.MsgSetPreferencesFailed;
                e.Result = locateApiResult;
                Mouse.OverrideCursor = null;
                return;
            }

            // go through devices and write configuration device by device
            foreach (uint sectionID in deviceIds)
            {
                // A section the list leaves out (no device reference) is not shown, so there is
                // nothing to write. An invalid entry fails the save but the remaining devices are
                // still written.
                ChannelMappingItem item = channelMappingItemList.FirstOrDefault(curItem => curItem.SectionID == sectionID);

                if (item == null)
                {
                    continue;
                }

                if (!item.IsValid)
                {
                    e.Success = false;
                    continue;
                }

                // Only entries with a pending change are written; the section keeps its ID and
                // gets the chosen mode, device parameters and name.
                if (item.IsChanged)
                {
                    InitInformationItem device = new InitInformationItem()
                    {
                        SectionID = sectionID,
                        Mode = item.SelectedMode.ApiMode.ToString(),
                        Object = item.SelectedDevice.ApiDeviceParams,
                        Name = item.ApiDeviceName
                    };

                    LocateApiResult result = master.mVocom2DeviceGate.SetDeviceMappingItem(device);
                    e.Success &= (result == LocateApiResult.Ok);
                }
            }

            // Reloading rebuilds the entries from what the gate now holds and updates the dirty
            // state through Validate.
            UpdateData();

            // After the reload, any entry that still reports a change counts as a failed save.
            e.Success &= channelMappingItemList.All((item) => !item.IsChanged);

            if (!e.Success)
            {
                e.Message = LangResources.Resources.MsgSetPreferencesFailed;
            }

            Mouse.OverrideCursor = null;
        }
        #endregion

        #region Handling of Controls
        /// <summary>
        /// Unsubscribing before removal stops discarded entries from calling Validate on later
        /// property changes.
        /// </summary>
        private void ClearListView()
        { 
            while (channelMappingItemList.Count > 0) // Count must be evaluated in each loop because list is changing
            {
                ChannelMappingItem i = channelMappingItemList.Last();
                i.PropertyChanged -= OnModeOrDeviceChanged;
                channelMappingItemList.Remove(i);
            }
        }

        /// <summary>
        /// The device list is built from the loaded sections, and every entry receives that same
        /// list.
        /// </summary>
        private void PopulateListView()
        {
            ClearListView();

            List<InitInformationItem> apiItemList = LoadItemsFromApi();
            List<ChannelMappingDevice> deviceList = BuildDeviceList(apiItemList);

            foreach (InitInformationItem apiItem in apiItemList)
            {
                // add item to the dialog:
                ChannelMappingItem item = new ChannelMappingItem(apiItem, deviceList);
                item.PropertyChanged += OnModeOrDeviceChanged;
                channelMappingItemList.Add(item);
            }
        }

        /// <summary>
        /// Sections whose mapping can't be read or has an empty device parameter string are left
        /// out and get no entry; if the section numbers can't be read, the result is empty.
        /// </summary>
        private List<InitInformationItem> LoadItemsFromApi()
        {
            // load all items from setting xml as stored in the dll
            List<InitInformationItem> apiItemList = new List<InitInformationItem>();

            if (master.mVocom2DeviceGate.GetDeviceNumbers(out List<uint> deviceIds) == LocateApiResult.Ok)
            {
                foreach (uint deviceId in deviceIds)
                {
                    if (master.mVocom2DeviceGate.GetDeviceMappingItem(deviceId, out InitInformationItem item) == LocateApiResult.Ok && !string.IsNullOrEmpty(item.Object))
                    {
                        apiItemList.Add(item);
                    }
                }
            }

            return apiItemList;
        }

        /// <summary>
        /// Builds the device choices in three groups: connected devices keyed by their normalized
        /// serial number, then devices the mapping refers to, then every special device with no
        /// name.
        /// </summary>
        private List<ChannelMappingDevice> BuildDeviceList(List<InitInformationItem> apiItemList)
        {
            // create the necessary device entries:
            List<ChannelMappingDevice> deviceList = new List<ChannelMappingDevice>();

            // Add all connected devices:
            foreach (Device device in master.mVocom2DeviceGate.GetDevices())
            {
                deviceList.Add(new ChannelMappingDevice(VocomDefines.NormalizeSerialNumber(device.SerialNumber), device.Name));
            }

            // Add all special devices (IP3/IP5 and "with bluetooth"), but only if the channel mapping contained a reference to these special devices
            foreach (InitInformationItem apiItem in apiItemList.Where(
                    apiItem => !string.IsNullOrEmpty(apiItem.Object) &&
                    !ChannelMappingDefines.IsSpecialDeviceParams(apiItem.Object) &&
                    !deviceList.Any(entry => entry.ApiDeviceParams == apiItem.Object)))
            {
                // Only non-empty, non-special parameters not already listed get here, so a
                // connected device named in the mapping appears once and special devices come only
                // from the last loop.
                deviceList.Add(new ChannelMappingDevice(apiItem.Object, apiItem.Name));
            }

            // These special devices are always available:
            foreach (string apiDeviceParams in ChannelMappingDefines.SpecialDeviceParams.Keys)
            {
                deviceList.Add(new ChannelMappingDevice(apiDeviceParams, null));
            }

            return deviceList;
        }

        private void OnModeOrDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            Validate();
        }

        /// <summary>
        /// Reports whether any entry has a change and whether all are valid; with no entries that
        /// means not changed and valid.
        /// </summary>
        private void Validate()
        {
            if (m_mmvmViewModel != null)
            {
                m_mmvmViewModel.SetPreferencesDirty(channelMappingItemList.Any((item) => item.IsChanged), channelMappingItemList.All((item) => item.IsValid));
            }
        }
        #endregion
    }
}
