/*
 * Holds small helpers for WPF views and for the process environment. A __MessageView keeps message
 * text in a buffer while a WPF element is attached, then shows it on that element, scrolls it into
 * view, or hides it. WiFICountryCode reads an embedded "number;name" list once into
 * __CollectionBaseItem entries that list controls show by name. ListMenuItem pairs menu text with
 * an icon loaded from a pack URI. RegistryUtil reads settings from a machine-wide key and a
 * per-user key, using defaults when a value is missing, and writes only the per-user language
 * value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Generics.Utils
{
    /// <summary>
    /// Pairs a display name with a number and its text form; in WiFICountryCode both numeric fields
    /// come from the same first field of a line, so "12;Name" gives DataEnum 12 and DataString
    /// "12".
    /// </summary>
    public class __CollectionBaseItem
    {
        public int DataEnum { get; set; }
        /// <summary>
        /// Returning Name lets a list control without an item template display the name directly.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        public string Name { get; set; } = string.Empty;
        public string DataString { get; set; } = string.Empty;
    }
}

namespace Generics.Utils
{
    /// <summary>
    /// Collects message text for one attached WPF element; the buffer exists only between assigning
    /// a non-null Element and the next Release, so Append calls made before attaching or after
    /// releasing do nothing.
    /// </summary>
    public class __MessageView
    {
        private StringBuilder mMessage;
        private FrameworkElement mElement;

        public FrameworkElement Element
        {
            get
            {
                return mElement;
            }
            set
            {
                // Releasing first collapses and detaches any previous element and discards its
                // text, so switching elements never carries a message over; assigning null just
                // leaves the view detached.
                Release();

                if (value == null)
                    return;

                mElement = value;
                // A fresh empty buffer per attached element is what lets the Append methods take
                // effect.
                mMessage = new StringBuilder("");
            }
        }

        public string Conntent
        {
            get
            {
                if (mMessage != null)
                    return mMessage.ToString();
                return string.Empty;
            }
            private set { }
        }

        /// <summary>
        /// Looked up by child name and type on every get rather than cached; null when detached or
        /// when no matching child is found.
        /// </summary>
        public System.Windows.Controls.Primitives.ToggleButton CloseButton
        {
            get
            {
                if (mElement == null)
                    return null;
                return VocomViewModel.Wpf.Util.FindChild<System.Windows.Controls.Primitives.ToggleButton>(mElement, "xMsgCloseBtn");
            }
            private set { }
        }

        /// <summary>
        /// Same lookup as CloseButton, so it is null when detached or when the element has no child
        /// of that name.
        /// </summary>
        public Button FunctionButton
        {
            get
            {
                if (mElement == null)
                    return null;
                return VocomViewModel.Wpf.Util.FindChild<Button>(mElement, "xMsgFunctionBtn");
            }
            private set { }
        }

        /// <summary>
        /// Read only when showing: View and ViewIfConntent make the function button visible only
        /// while this is true, and Hide sets it back to false.
        /// </summary>
        public bool IsFunction { get; set; }

        public __MessageView() { }

        public __MessageView(FrameworkElement Element)
        {
            this.Element = Element;
        }

        public void Release()
        {
            if (mElement != null)
                mElement.Visibility = Visibility.Collapsed;

            if (mMessage != null)
                mMessage.Clear();

            mMessage = null;
            mElement = null;
        }

        /// <summary>
        /// Shows the element even when no text has been appended; ViewIfConntent is the variant
        /// that checks for text first.
        /// </summary>
        public void View()
        {
            if (mElement == null)
                return;

            Button functionBtn = FunctionButton;
            // The function button is only made visible here, never collapsed, so it stays visible
            // until Hide runs.
            if ((functionBtn != null) && IsFunction)
            {
                functionBtn.Visibility = Visibility.Visible;
            }

            // The text is written only when the element itself is a Button; for any other element
            // the text must be shown by other means, for example by reading Conntent.
            Button btn = mElement as Button;
            if (btn != null)
            {
                btn.Content = Conntent;
            }

            // Scrolling the enclosing ScrollViewer to its end brings a message placed at the
            // bottom of a scrolling panel into view.
            ScrollViewer sv = VocomViewModel.Wpf.Util.FindParentScrollViewer(mElement);
            if (sv != null)
            {
                sv.ScrollToBottom();
            }

            mElement.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs the same steps as View, but only when an element is attached and at least one
        /// character has been appended.
        /// </summary>
        public void ViewIfConntent()
        {
            if (mElement == null)
                return;
            if (mMessage == null)
                return;
            if (mMessage.Length <= 0)
                return;

            Button functionBtn = FunctionButton;
            if ((functionBtn != null) && IsFunction)
            {
                functionBtn.Visibility = Visibility.Visible;
            }

            Button btn = mElement as Button;
            if (btn != null)
            {
                btn.Content = Conntent;
            }

            ScrollViewer sv = VocomViewModel.Wpf.Util.FindParentScrollViewer(mElement);
            if (sv != null)
            {
                sv.ScrollToBottom();
            }

            mElement.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The element stays attached with an empty buffer, so text appended after hiding can be
        /// shown again.
        /// </summary>
        public void Hide()
        {
            if (mElement == null)
                return;

            ClearMessage();

            Button FunctionBtn = FunctionButton;
            if (FunctionBtn != null)
            {
                FunctionBtn.Visibility = Visibility.Collapsed;
            }
            IsFunction = false;

            mElement.Visibility = Visibility.Collapsed;

            Button btn = mElement as Button;
            if (btn != null)
            {
                // The buffer was just cleared, so a Button element gets empty content and shows no
                // stale text the next time it appears.
                btn.Content = Conntent;
            }
        }

        public void ClearMessage()
        {
            if (mMessage == null)
                return;
            mMessage.Clear();
        }

        /// <summary>
        /// Joins pieces with a single space, so appending "Disk" and then "full" gives "Disk full";
        /// no space goes before the first piece.
        /// </summary>
        public void AppendMessage(string Text)
        {
            if (mMessage == null)
                return;

            if (mMessage.Length > 0)
                mMessage.Append(' ');

            mMessage.Append(Text);
        }

        /// <summary>
        /// Adds the text and then a line break, with no leading space; a later AppendMessage sees a
        /// non-empty buffer and adds a space, so the next line starts with one.
        /// </summary>
        public void AppendMessageLine(string Text)
        {
            if (mMessage == null)
                return;

            mMessage.Append(Text);
            mMessage.AppendLine();
        }
    }

    /// <summary>
    /// The list is built once, on first use of this type. Each resource line is "number;name". A
    /// line without ';' or with a non-numeric first field throws inside the static constructor,
    /// which surfaces as TypeInitializationException and leaves the type unusable for the rest of
    /// the process. The resource is the list of <see cref="BRIVEFEN.Network.WiFiCountryCodes"/>,
    /// which the configuration pages use.
    /// </summary>
    public static class WiFICountryCode
    {
        /// <summary>
        /// Taken from the resource owner's constant, so the name here and the assembly searched
        /// below refer to the same resource.
        /// </summary>
        private const string ResourceName = BRIVEFEN.Network.WiFiCountryCodes.ResourceName;

        public static List<__CollectionBaseItem> WiFiCountryCodeList { get; private set; }


        static WiFICountryCode()
        {
            // The List constructor enumerates the iterator to its end, so the whole resource is
            // read and its stream closed before the constructor returns.
            WiFiCountryCodeList = new List<__CollectionBaseItem>(LoadWIFICountryCodes());
        }
        /// <summary>
        /// The iterator is lazy: the resource stream and reader open on the first MoveNext and are
        /// disposed once enumeration finishes. If no resource has this name,
        /// GetManifestResourceStream returns null and the StreamReader constructor throws, which
        /// also happens inside the static constructor.
        /// </summary>
        private static IEnumerable<__CollectionBaseItem> LoadWIFICountryCodes()
        {
            System.Reflection.Assembly _assembly = typeof(BRIVEFEN.Network.WiFiCountryCodes).Assembly;

            using (System.IO.Stream stream = _assembly.GetManifestResourceStream(ResourceName))
            {
                using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                {
                    while (!reader.EndOfStream)
                    {
                        // Fields after the second are ignored, and the name is kept untrimmed.
                        string[] parts = reader.ReadLine().Split(';');

                        yield return new __CollectionBaseItem()
                        {
                            Name = parts[1],
                            DataEnum = int.Parse(parts[0]),
                            DataString = parts[0]
                        };
                    }
                }
            }
        }

    }

    /// <summary>
    /// A menu entry with text, a description and an icon; none of the constructors sets Function,
    /// so the caller assigns the handler.
    /// </summary>
    class ListMenuItem
    {
        public string FunctionText { get; set; }
        public string FunctionDescription { get; set; }
        public System.Windows.Media.Imaging.BitmapImage FunctionIcon { get; set; }

        public FunctionToCall Function { get; set; }
        /// <summary>
        /// Has the same signature as RoutedEventHandler, so a click handler method can be assigned
        /// to Function.
        /// </summary>
        public delegate void FunctionToCall(object sender, RoutedEventArgs e);

        public ListMenuItem(string ft, string fd, System.Windows.Media.Imaging.BitmapImage image)
        {
            FunctionText = ft;
            FunctionDescription = fd;
            FunctionIcon = image;
        }
        /// <summary>
        /// With no assembly name the icon is resolved from the Resources folder of the application
        /// itself.
        /// </summary>
        public ListMenuItem(string ft, string fd, string name)
            : this(ft, fd, name, null)
        { }
        /// <summary>
        /// Any exception from building the URI or initialising the image is caught, and
        /// FunctionIcon then stays the BitmapImage created just above, with no source set.
        /// </summary>
        public ListMenuItem(string ft, string fd, string name, string AssemblyName)
        {
            FunctionText = ft;
            FunctionDescription = fd;
            FunctionIcon = new System.Windows.Media.Imaging.BitmapImage();
            try
            {
                string url = getUrl(AssemblyName) + name;

                FunctionIcon.BeginInit();
                FunctionIcon.UriSource = new Uri(url);
                FunctionIcon.EndInit();
            }
            catch { }
        }

        #region Old Version -> Dummy Code
        private System.Drawing.Bitmap dummy;
        private string menuAdvancedStatus;
        private string advancedStatusDescription;

        public ListMenuItem(string menuAdvancedStatus, string advancedStatusDescription, System.Drawing.Bitmap dummy)
        {
            this.menuAdvancedStatus = menuAdvancedStatus;
            this.advancedStatusDescription = advancedStatusDescription;
            this.dummy = dummy;
        }
        #endregion

        private string getUrl(string AssemblyName)
        {
            return "pack://application:,,,/" + (string.IsNullOrEmpty(AssemblyName) ? string.Empty : AssemblyName + ";component/") + "Resources/";
        }
    }

    /// <summary>
    /// Every setting is read from the machine-wide key except the language, which lives in the
    /// current user's key and is also the only value this class writes.
    /// </summary>
    public class RegistryUtil
    {
        #region Const String
        private const string registryVocom2 = @"HKEY_LOCAL_MACHINE\SOFTWARE\TALRIRIX I+ME GmbH\VOCOM II";
        private const string registryRoamingVocom2 = @"HKEY_CURRENT_USER\SOFTWARE\TALRIRIX I+ME GmbH\VOCOM II";

        private const string registryKeyLocateDll = "Locate Dll";
        private const string registryKeyConfigDll = "Config Dll";
        private const string registryKeyFirmwareFile = "Firmware File";
        private const string registryKeyFirmwareVersion = "Firmware Version";
        private const string registryKeyWLANResponseValidTime = "WLANResponseValidTime";
        private const string registryKeyUSBResponseValidTime = "USBResponseValidTime";
        private const string registryKeyIdleHysteresisTime = "IdleHysteresisTime";
        private const string registryKeyTimeAfterReboot = "TimeAfterReboot";
        private const string registryKeyDeviceListUpdateTime = "DeviceListUpdateTime";
        private const string registryKeyFirmwareUpdateCheck = "Firmware Update Check";
        private const string registryKeyModalFirmwareUpdateNotification = "Modal Firmware Update Notification";
        private const string registryKeyConfigDisableWlanSettings = "ConfigDisableWLANSettings";
        private const string registryKeyConfigDisableSelfTestMenu = "ConfigDisableSelfTestMenu";
        private const string registryTortaLinLanguage = "TortaLin Language";
        #endregion

        #region Const Default Value
        /// <summary>
        /// These defaults are used whenever a value is missing or its stored type is not the type
        /// requested.
        /// </summary>
        private const long defauDeviceListUpdateTime = 500;
        private const long defauWLANResponseValidTime = 0;
        private const long defaultUSBResponseValidTime = 0;
        private const long defaultIdleHysteresisTime = 5000;
        private const long defaultTimeAfterReboot = 30000;
        private const int defaultFirmwareUpdateCheck = 1;
        private const int defaultModalFirmwareUpdateNotification = 1;
        private const int defaultConfigDisableWlanSettings = 0;
        private const int defaultConfigDisableSelfTestMenu = 1;
        private const string defaultTortaLinLanguage = "en-US";
        #endregion

        #region Property
        public string LocateDll
        {
            get
            {
                return GetValue<string>(registryVocom2, registryKeyLocateDll);
            }
        }
        public string ConfigDll
        {
            get
            {
                return GetValue<string>(registryVocom2, registryKeyConfigDll);
            }
        }
        public string FirmwareFile
        {
            get
            {
                return GetValue<string>(registryVocom2, registryKeyFirmwareFile);
            }
        }
        public string FirmwareVersion
        {
            get
            {
                return GetValue<string>(registryVocom2, registryKeyFirmwareVersion);
            }
        }
        public long WLANResponseValidTime
        {
            get
            {
                return GetValue<long>(registryVocom2, registryKeyWLANResponseValidTime, defauWLANResponseValidTime);
            }
        }
        public long USBResponseValidTime
        {
            get
            {
                return GetValue<long>(registryVocom2, registryKeyUSBResponseValidTime, defaultUSBResponseValidTime);
            }
        }
        public long IdleHysteresisTime
        {
            get
            {
                return GetValue<long>(registryVocom2, registryKeyIdleHysteresisTime, defaultIdleHysteresisTime);
            }
        }
        public long TimeAfterReboot
        {
            get
            {
                return GetValue<long>(registryVocom2, registryKeyTimeAfterReboot, defaultTimeAfterReboot);
            }
        }
        public long DeviceListUpdateTime
        {
            get
            {
                return GetValue<long>(registryVocom2, registryKeyDeviceListUpdateTime, defauDeviceListUpdateTime);
            }
        }
        /// <summary>
        /// Any non-zero stored value counts as enabled.
        /// </summary>
        public bool IsFirmwareUpdateCheckEnabled
        {
            get
            {
                return GetValue<int>(registryVocom2, registryKeyFirmwareUpdateCheck, defaultFirmwareUpdateCheck) != 0;
            }
        }
        public bool IsModalFirmwareUpdateNotificationEnabled
        {
            get
            {
                return GetValue<int>(registryVocom2, registryKeyModalFirmwareUpdateNotification, defaultModalFirmwareUpdateNotification) != 0;
            }
        }
        /// <summary>
        /// The stored values are disable flags, so 0 means enabled; with the defaults, WLAN
        /// settings are enabled and the self-test menu stays disabled unless the registry holds 0.
        /// </summary>
        public bool IsConfigWlanSettingsEnabled
        {
            get
            {
                return GetValue<int>(registryVocom2, registryKeyConfigDisableWlanSettings, defaultConfigDisableWlanSettings) == 0;
            }
        }
        public bool IsConfigSelfTestMenuEnabled
        {
            get
            {
                return GetValue<int>(registryVocom2, registryKeyConfigDisableSelfTestMenu, defaultConfigDisableSelfTestMenu) == 0;
            }
        }

        public string TortaLinLanguage
        {
            get
            {
                return GetValue<string>(registryRoamingVocom2, registryTortaLinLanguage, defaultTortaLinLanguage);
            }
            // UpdateValue writes only when the value already exists; if it does not, the
            // assignment is dropped and the getter keeps returning "en-US".
            set
            {
                UpdateValue(registryRoamingVocom2, registryTortaLinLanguage, value);
            }
        }
        #endregion

        /// <summary>
        /// Compares numerically by component, so device "1.2.10" against a configured "1.2.9" is
        /// greater or equal, where a string comparison would say otherwise. A null or unparsable
        /// version on either side, including a missing registry value, gives false.
        /// </summary>
        public bool IsFirmwareVersionGE(string deviceFirmwareVersion)
        {
            bool isFWVersionGE = false;
            try
            {
                Version devFWVersion = Version.Parse(deviceFirmwareVersion);
                Version vcfFWVersion = Version.Parse(FirmwareVersion);
                isFWVersionGE = (devFWVersion.CompareTo(vcfFWVersion) >= 0);
            }
            catch { }

            return isFWVersionGE;
        }

        /// <summary>
        /// Registry.GetValue returns null when the key path does not exist and defaultValue when
        /// only the value is missing; in both cases, and whenever the boxed data is not exactly a
        /// T, the default is returned.
        /// </summary>
        public T GetValue<T>(string registryKeyPath, string value, T defaultValue = default(T))
        {
            T registryValue = defaultValue;
            object objData = Microsoft.Win32.Registry.GetValue(registryKeyPath, value, defaultValue);
            if (objData is T)
            {
                registryValue = (T)objData;
            }
            return registryValue;
        }

        void SetValue<T>(string registryKeyPath, string value, T data)
        {
            Microsoft.Win32.Registry.SetValue(registryKeyPath, value, data);
        }
        /// <summary>
        /// Null means either the key path or the value is missing; both count as not existing.
        /// </summary>
        bool CheckValueExists(string registryKeyPath, string value)
        {
            return Microsoft.Win32.Registry.GetValue(registryKeyPath, value, null) != null;
        }
        /// <summary>
        /// Writes only existing values, so this never creates a new value in the registry.
        /// </summary>
        void UpdateValue<T>(string registryKeyPath, string value, T data)
        {
            if (CheckValueExists(registryKeyPath, value))
            {
                SetValue(registryKeyPath, value, data);
            }
        }
    }

    /// <summary>
    /// Reports the application base directory, the folder of the process's executable, and the
    /// machine name.
    /// </summary>
    class LocationUtil
    {
        public string StartupPath
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        public string ModuleFileName
        {
            get
            {
                // Path.GetDirectoryName removes the file name, so this returns the folder that
                // holds the main module.
                return System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            }
        }

        public string MachineName
        {
            get
            {
                return System.Environment.MachineName;
            }
        }
    }
}
