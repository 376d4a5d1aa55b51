/*
 * Holds the auto-connect and push-notification preferences read from Vocom2Registry and keeps the
 * values last loaded, so IsDirty can compare the user's edits against them. LoadPreferences copies
 * the stored flags into the editable properties and the live flag, then resolves the preferred
 * Wi-Fi adapter. SavePreferences writes the edits back, reloads, and raises a change notification
 * for every property. RefreshWiFiAdapter can also be called from outside with values read by the
 * caller, which updates the adapter and the live flag but leaves the edited flags alone. The
 * remaining properties turn those flags and the adapter's friendly name into message texts and
 * visibilities for the view.
 */
using System;
using System.Windows;
using VCIConfig.LangResources;
using LorreLor.Settings;
using VocomViewModel;
using VocomNetworks.AccessPoints;

namespace VCIConfig.ViewModel
{
    public class AutoConnectViewModel : INotifyPropertyChangedDictionaryImpl
    {
        /// <summary>
        /// When true, the two adapter-message visibilities ignore the edited AutoConnectEnabled and
        /// depend only on LiveAutoConnectEnabled and adapter availability.
        /// </summary>
        private readonly bool adapterInfoOnly;

        // original values
        private bool origAutoConnectEnabled;
        /// <summary>
        /// Stored values as of the last LoadPreferences; IsDirty compares the edited flags against
        /// these, so they change only on load or after a successful save.
        /// </summary>
        private bool origNotificationEnabled;

        public AutoConnectViewModel(bool adapterInfoOnly = false)
            : base(true, false)
        {
            // Set before LoadPreferences runs, so the registry is read while the object is being
            // constructed.
            this.adapterInfoOnly = adapterInfoOnly;

            LoadPreferences();
        }

        public void LoadPreferences()
        {
            origAutoConnectEnabled = Vocom2Registry.IsAutoConnectEnabled;
            origNotificationEnabled = Vocom2Registry.IsPushNotificationEnabled;

            // LiveAutoConnectEnabled mirrors the stored setting, while AutoConnectEnabled is the
            // copy the user edits; after a load they are equal.
            LiveAutoConnectEnabled = origAutoConnectEnabled;
            AutoConnectEnabled = origAutoConnectEnabled;
            NotificationEnabled = origNotificationEnabled;

            RefreshWiFiAdapter();
        }

        /// <summary>
        /// A null adapter falls back to the registry value, and a null flag leaves
        /// LiveAutoConnectEnabled unchanged; LoadPreferences passes neither, so it reads the
        /// adapter from the registry and keeps the live flag it has just set.
        /// </summary>
        public void RefreshWiFiAdapter(Guid? preferredWiFiAdapter = default, bool? isAutoConnectEnabled = default)
        {
            PreferredWiFiAdapterId = preferredWiFiAdapter ?? Vocom2Registry.PreferredWiFiAdapter;
            if (isAutoConnectEnabled != null)
                LiveAutoConnectEnabled = isAutoConnectEnabled.Value;
        }

        public bool SavePreferences()
        {
            try
            {
                // If either write throws, the exception is logged and false is returned without
                // reloading; the auto-connect write may already have gone through while the
                // original values stay as they were.
                Vocom2Registry.IsAutoConnectEnabled = AutoConnectEnabled;
                Vocom2Registry.IsPushNotificationEnabled = NotificationEnabled;

                // Reloading makes the originals equal to what was just saved, so IsDirty becomes
                // false after a successful save.
                LoadPreferences();
                NotifyPropertyChanged(""); // Needed due to RefreshWiFiAdapter in LoadPreferences

                return true;
            }
            catch (Exception ex)
            {
                Logger.Exception("AutoConnectViewModel::SavePreferences failed!", ex);
                return false;
            }
        }

        public Guid PreferredWiFiAdapterId
        {
            get => GetValue<Guid>();
            set
            {
                // The friendly name is looked up only when SetValue reports a change, so setting
                // the same Guid again keeps the current name.
                if (SetValue(value))
                    PreferredWiFiAdapterFriendlyName = VocomAccessPointHelper.GetWiFiAdapterFriendlyName(value);
            }
        }

        [ControlledBy(nameof(AutoConnectEnabled))]
        [ControlledBy(nameof(NotificationEnabled))]
        [ControlledBy(nameof(PreferredWiFiAdapterId))]
        public bool IsDirty => origAutoConnectEnabled != AutoConnectEnabled || origNotificationEnabled != NotificationEnabled;

        public bool LiveAutoConnectEnabled
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool AutoConnectEnabled
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        [ControlledBy(nameof(AutoConnectEnabled))]
        public string AutoConnectEnabledMessage
        {
            get
            {
                return  AutoConnectEnabled 
                        ? Resources.AutoConnectEnable 
                        : Resources.AutoConnectDisable;
            }
        }

        public string AutoConnectDisabledMessage
        {
            get { return Resources.MsgAutoConnectDisabled; }
        }

        [ControlledBy(nameof(AutoConnectEnabled))]
        public Visibility AutoConnectDisabledMessageVisibility
        {
            // The disabled message is shown exactly when the edited flag is off, and collapsed
            // otherwise.
            get { return AutoConnectEnabled ? Visibility.Collapsed : Visibility.Visible; }
        }

        public bool NotificationEnabled
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        [ControlledBy(nameof(NotificationEnabled))]
        public string NotificationEnabledMessage
        {
            get { return NotificationEnabled ? Resources.AutoConnectNotificationEnable : Resources.AutoConnectNotificationDisable; }
        }

        [ControlledBy(nameof(AutoConnectEnabled))]
        public Visibility NotificationEnabledVisibility
        {
            // The notification setting is offered only while the edited auto-connect flag is on.
            get { return AutoConnectEnabled ? Visibility.Visible : Visibility.Collapsed; }
        }

        #region Adapter

        /// <summary>
        /// An adapter counts as available when a non-blank friendly name was resolved for the
        /// preferred adapter id.
        /// </summary>
        public bool IsWiFiAdapterAvailable => !string.IsNullOrWhiteSpace(PreferredWiFiAdapterFriendlyName);

        public string PreferredWiFiAdapterFriendlyName
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        [ControlledBy(nameof(PreferredWiFiAdapterFriendlyName))]
        public string WiFiAdapterAvailableMessage
        {
            get { return string.Format(Resources.MsgWiFiAdapterAvailable, PreferredWiFiAdapterFriendlyName); }
        }

        [ControlledBy(nameof(LiveAutoConnectEnabled))]
        [ControlledBy(nameof(AutoConnectEnabled))]
        [ControlledBy(nameof(PreferredWiFiAdapterFriendlyName))]
        public Visibility WiFiAdapterAvailableMessageVisibility
        {
            // Example: live flag on, adapterInfoOnly false, edited flag off gives Collapsed; the
            // same state with adapterInfoOnly true gives Visible as long as a friendly name is
            // known.
            get { return LiveAutoConnectEnabled && (adapterInfoOnly || AutoConnectEnabled) && IsWiFiAdapterAvailable ? Visibility.Visible : Visibility.Collapsed; }
        }


        public string NoWiFiAdapterAvailableMessage
        {
            get { return Resources.MsgNoWiFiAdapterAvailable; }
        }

        [ControlledBy(nameof(LiveAutoConnectEnabled))]
        [ControlledBy(nameof(AutoConnectEnabled))]
        [ControlledBy(nameof(PreferredWiFiAdapterFriendlyName))]
        public Visibility NoWiFiAdapterAvailableMessageVisibility
        {
            // Same condition as the available message except for the adapter test, so at most one
            // of the two adapter messages is visible at a time.
            get { return LiveAutoConnectEnabled && (adapterInfoOnly || AutoConnectEnabled) && !IsWiFiAdapterAvailable ? Visibility.Visible : Visibility.Collapsed; }
        }

        #endregion
    }
}
