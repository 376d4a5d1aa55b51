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
    /// ToString returns Name so that lists and combo boxes display the name.
    /// </summary>
    public class __CollectionBaseItem
    {
        public int DataEnum { get; set; }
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
    public static class __VisualFrameworkUtil
    {
        /// <summary>
        /// Depth-first search for the first descendant of type T. When childName is non-empty, its
        /// Name must also match. A T whose name differs is skipped along with its whole subtree.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
                return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is T)
                {
                    if (!string.IsNullOrEmpty(childName))
                    {
                        FrameworkElement frameworkElement = child as FrameworkElement;
                        if ((frameworkElement == null) || (frameworkElement.Name != childName)) continue;

                        foundChild = (T)child;
                        break;
                    }
                    foundChild = (T)child;
                    break;
                }
                else
                {
                    // Only children that are not T are descended into.
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild != null)
                        break;
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Yields every T in the visual subtree lazily, each parent before its descendants. The
        /// tree is read while enumerating.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }

        }

        public static T FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            return FindVisualChildren<T>(depObj).FirstOrDefault();
        }

        /// <summary>
        /// Tries the visual ancestor window first, then the single active window, then the first
        /// open window. SingleOrDefault throws if more than one window reports IsActive.
        /// </summary>
        public static Window FindParentOrActiveOrMainWindow(DependencyObject depObj)
        {
            Window win = FindParent<Window>(depObj);
            if (win == null)
            {
                win = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive) ?? Application.Current.Windows.OfType<Window>().FirstOrDefault();
            }
            return win;
        }

        public static ScrollViewer FindParentScrollViewer(DependencyObject depObj)
        {
            return FindParent<ScrollViewer>(depObj);
        }

        /// <summary>
        /// Starts from the visual parent, so depObj itself is never returned even when it is a T.
        /// </summary>
        public static T FindParent<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (null == depObj) return null;


            for (DependencyObject parent = VisualTreeHelper.GetParent(depObj); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent is T) return parent as T;
            }

            return null;
        }

        /// <summary>
        /// Adds items only to an empty combo box, so repeated initialisation does not duplicate
        /// entries.
        /// </summary>
        public static void InitTaggedComboBoxItems<T>(ComboBox comboBox, Func<T, string> converter, IEnumerable<T> values)
        {
            if (comboBox.Items.Count == 0)
            {
                AddTaggedComboBoxItems(comboBox, converter, values);
            }
        }

        public static void AddTaggedComboBoxItems<T>(ComboBox comboBox, Func<T, string> converter, IEnumerable<T> values)
        {
            foreach (var value in values)
            {
                comboBox.Items.Add(CreateTaggedComboBoxItem(converter, value));
            }
        }

        public static ComboBoxItem CreateTaggedComboBoxItem<T>(Func<T, string> converter, T value)
        {
            // Content is the display text; Tag keeps the original value so the selection can be
            // read back typed.
            return new ComboBoxItem() { Content = converter(value), Tag = value };
        }

        /// <summary>
        /// Returns true whenever the selected item has a non-null Tag, even one that is not a T;
        /// value is then default(T). For example, a string tag read as int gives true and 0.
        /// </summary>
        public static bool GetTaggedComboBoxSelectedItemTag<T>(object comboBox, out T value) where T : struct
        {
            object obj = GetTaggedComboBoxSelectedItemTag(comboBox);
            value = obj is T ? (T)obj : default(T);
            return obj != null;
        }

        public static object GetTaggedComboBoxSelectedItemTag(object comboBox)
        {
            return (comboBox as ComboBox)?.SelectedItem is ComboBoxItem cbi ? cbi.Tag : null;
        }

        /// <summary>
        /// Selects the first item whose Tag equals tag under tag.Equals, so boxed values match by
        /// value. Returns false and leaves the selection unchanged when comboBox or tag is null or
        /// nothing matches.
        /// </summary>
        public static bool SelectTaggedComboBoxItem<T>(ComboBox comboBox, T tag)
        {
            bool selected = false;

            if (comboBox != null && tag != null)

            {
                foreach (var item in comboBox.Items)
                {
                    object itemTag = (item as ComboBoxItem)?.Tag;
                    if (tag.Equals(itemTag))
                    {
                        comboBox.SelectedItem = item;

                        selected = true;
                        break;
                    }
                }
            }

            return selected;
        }
    }
    /// <summary>
    /// Shows an accumulated message in a UI element. The message buffer exists only while an
    /// element is attached, so appends made before that are dropped.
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
                // The previous element is collapsed and detached before the new one is taken.
                // Assigning null only detaches.
                Release();

                if (value == null)
                    return;

                mElement = value;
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

        public System.Windows.Controls.Primitives.ToggleButton CloseButton
        {
            get
            {
                if (mElement == null)
                    return null;
                // Looked up by name in the element's visual subtree on every access; null when no
                // such button is present.
                return __VisualFrameworkUtil.FindChild<System.Windows.Controls.Primitives.ToggleButton>(mElement, "xMsgCloseBtn");
            }
            private set { }
        }

        public Button FunctionButton
        {
            get
            {
                if (mElement == null)
                    return null;
                return __VisualFrameworkUtil.FindChild<Button>(mElement, "xMsgFunctionBtn");
            }
            private set { }
        }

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

        public void View()
        {
            if (mElement == null)
                return;

            Button functionBtn = FunctionButton;
            if ((functionBtn != null) && IsFunction)
            {
                functionBtn.Visibility = Visibility.Visible;
            }

            // The text is shown only when the element is itself a Button; for other elements only
            // visibility changes.
            Button btn = mElement as Button;
            if (btn != null)
            {
                btn.Content = Conntent;
            }

            // Scrolls the nearest enclosing ScrollViewer to its end so the message area at the
            // bottom is visible.
            ScrollViewer sv = __VisualFrameworkUtil.FindParentScrollViewer(mElement);
            if (sv != null)
            {
                sv.ScrollToBottom();
            }

            mElement.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same steps as View, but does nothing while the message is empty.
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

            ScrollViewer sv = __VisualFrameworkUtil.FindParentScrollViewer(mElement);
            if (sv != null)
            {
                sv.ScrollToBottom();
            }

            mElement.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Clears the text and resets IsFunction but keeps the element attached, so later appends
        /// still work.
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
                // Conntent is empty here because ClearMessage ran above, so the button shows no
                // text.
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
        /// Parts are joined with a single space, with none before the first. For example, "A" then
        /// "B" gives "A B". After AppendMessageLine the next part also starts with a space.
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
        /// Adds the text and a line break with no separating space.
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
    /// the process.
    /// </summary>
    public static class WiFICountryCode
    {
        private const string ResourceName = "VCIConfig.Resources.WIFICountryCodes.csv";

        public static List<__CollectionBaseItem> WiFiCountryCodeList { get; private set; }


        static WiFICountryCode()
        {
            // Copying into a List runs the lazy reader exactly once, so the resource is read a
            // single time.
            WiFiCountryCodeList = new List<__CollectionBaseItem>(LoadWIFICountryCodes());
        }
        private static IEnumerable<__CollectionBaseItem> LoadWIFICountryCodes()
        {
            System.Reflection.Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();

            using (System.IO.Stream stream = _assembly.GetManifestResourceStream(ResourceName))
            {
                using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                {
                    while (!reader.EndOfStream)
                    {
                        // parts[1] becomes the display name; parts[0] is kept both parsed and as
                        // text.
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

    class ListMenuItem
    {
        public string FunctionText { get; set; }
        public string FunctionDescription { get; set; }
        public System.Windows.Media.Imaging.BitmapImage FunctionIcon { get; set; }

        public FunctionToCall Function { get; set; }
        public delegate void FunctionToCall(object sender, RoutedEventArgs e);

        public ListMenuItem(string ft, string fd, System.Windows.Media.Imaging.BitmapImage image)
        {
            FunctionText = ft;
            FunctionDescription = fd;
            FunctionIcon = image;
        }
        /// <summary>
        /// name is a file under Resources/ in the application's own assembly.
        /// </summary>
        public ListMenuItem(string ft, string fd, string name)
            : this(ft, fd, name, null)
        { }
        public ListMenuItem(string ft, string fd, string name, string AssemblyName)
        {
            FunctionText = ft;
            FunctionDescription = fd;
            FunctionIcon = new System.Windows.Media.Imaging.BitmapImage();
            // Any failure while building the image is swallowed, leaving the icon as the
            // uninitialised BitmapImage created above.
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
    /// Device settings are read from the machine-wide key. Only the tray language lives under the
    /// current user, and only it can be written.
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
        public bool IsFirmwareUpdateCheckEnabled
        {
            get
            {
                // Any nonzero value enables the check; a missing value counts as enabled through
                // the default of 1.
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
        public bool IsConfigWlanSettingsEnabled
        {
            get
            {
                // The stored value is a disable flag, so zero means enabled. The default of 0
                // leaves WLAN settings enabled.
                return GetValue<int>(registryVocom2, registryKeyConfigDisableWlanSettings, defaultConfigDisableWlanSettings) == 0;
            }
        }
        public bool IsConfigSelfTestMenuEnabled
        {
            get
            {
                // Also an inverted disable flag; the default of 1 keeps the self-test menu
                // disabled when the value is missing.
                return GetValue<int>(registryVocom2, registryKeyConfigDisableSelfTestMenu, defaultConfigDisableSelfTestMenu) == 0;
            }
        }

        public string TortaLinLanguage
        {
            get
            {
                return GetValue<string>(registryRoamingVocom2, registryTortaLinLanguage, defaultTortaLinLanguage);
            }
            set
            {
                UpdateValue(registryRoamingVocom2, registryTortaLinLanguage, value);
            }
        }
        #endregion

        /// <summary>
        /// True when the device version is equal to or newer than the registry FirmwareVersion; for
        /// example, "2.1.0" against "2.0.5" gives true. A null, missing or unparsable version on
        /// either side gives false, and so does a one-part version such as "2".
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
        /// Registry.GetValue returns null for a missing key and defaultValue for a missing value. A
        /// stored value is used only when its runtime type is exactly T. A DWORD comes back as int,
        /// so reading it as long yields the default, and only a QWORD is read as long.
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
        bool CheckValueExists(string registryKeyPath, string value)
        {
            // A missing key also yields null, so it counts as absent.
            return Microsoft.Win32.Registry.GetValue(registryKeyPath, value, null) != null;
        }
        /// <summary>
        /// Writes only when the value already exists; it is never created here.
        /// </summary>
        void UpdateValue<T>(string registryKeyPath, string value, T data)
        {
            if (CheckValueExists(registryKeyPath, value))
            {
                SetValue(registryKeyPath, value, data);
            }
        }
    }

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
            // Returns the folder containing the main module's executable, not a file name.
            get
            {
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
    /// <summary>
    /// When a property value changes result some other controlling property to change as well. e.g. a property called Count of class
    /// MyClass changed this will cause the Average() member to change as well. This attribute lets you define the connection
    /// so that applications know there is some connection.
    /// 
    /// [ControlledBy("Count"), ControlledBy("Sum")]
    /// public double Average
    /// {
    ///    get { return sum / count; }
    /// }
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    class ControlledByAttribute : System.Attribute
    {
        /// <summary>
        /// controlledBy names the property whose change also changes the attributed one. It must
        /// exist on the class, or building the table throws.
        /// </summary>
        public ControlledByAttribute(string controlledBy)
        {
            ControlledBy = controlledBy;
        }

        public string ControlledBy { get; private set; }
    }
}


namespace Generics.Utils
{


    /// <summary>
    /// Raises PropertyChanged for a property and for every property that depends on it, directly or
    /// transitively, through ControlledByAttribute.
    /// </summary>
    [Serializable]
    public class INotifyPropertyChangedImpl : INotifyPropertyChanged
    {
        #region Static Part

        /// <summary>
        /// Shared cache holding one dependency table per concrete type, built once under a lock.
        /// Each table maps a property name to every property that must be re-notified with it.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, List<string>>> ctrlTables = new Dictionary<Type, Dictionary<string, List<string>>>();

        #endregion


        #region Member Variables

        private readonly Dictionary<string, List<string>> ctrlTable;
        private readonly bool fireAsync;
        private readonly Queue<PropertyChangedEventArgs> eventQueue;

        #endregion


        #region Constructors

        /// <summary>
        /// Creates an instance of the class
        /// </summary>
        public INotifyPropertyChangedImpl()
            : this(false)
        {
        }

        /// <summary>
        /// Creates an instance of the class
        /// </summary>
        /// <param name="fireAsync">true to invoke the PropertyChanged event unsing the dispatcher in an asynchronous way, false to do it synchronously</param>
        public INotifyPropertyChangedImpl(bool fireAsync)
        {
            this.fireAsync = fireAsync;

            if (fireAsync)
                eventQueue = new Queue<PropertyChangedEventArgs>();

            // GetType() is the runtime derived type, so attributes on subclass properties are
            // included.
            ctrlTable = GetCtrlTable(GetType());
        }

        #endregion


        #region INotifyPropertyChanged Implementation

        /// <summary>
        /// Excluded from serialization so that subscribers are not serialized along with the
        /// object.
        /// </summary>
        [field: NonSerialized] public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies a property change to property changed listeners (also notifies controlled properties)
        /// </summary>
        /// <param name="propName">the name of the property that has changed</param>
        protected virtual void NotifyPropertyChanged([CallerMemberName]string propName = null)
        {
            NotifyPropertyChanged(new PropertyChangedEventArgs(propName));

            // Lists already hold transitive dependents, so one pass is enough. With Average
            // controlled by Count, a change to Count also raises Average.
            foreach (string ctrlPropName in EnumCtrlList(ctrlTable, propName))
            {
                NotifyPropertyChanged(new PropertyChangedEventArgs(ctrlPropName));
            }
        }

        /// <summary>
        /// Notifies a property change to property changed listeners (also notifies controlled properties)
        /// </summary>
        /// <param name="args">contains the name of the property that has changed</param>
        protected virtual void NotifyPropertyChanged(PropertyChangedEventArgs args)
        {
            if (fireAsync)
            {

                // Events are dropped when there is no subscriber. Only the event that finds the
                // queue empty schedules a dispatcher drain; later ones wait in the queue and go
                // out in order in that drain. Requires Application.Current.
                if ((PropertyChanged != null) && Enqueue(args))
                {
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(
                            () =>
                            {
                                // Drains until empty, including events queued while draining. An
                                // event queued after the drain ends finds the queue empty and
                                // schedules a new drain.
                                while (Dequeue(out args))
                                    PropertyChanged?.Invoke(this, args);
                            }
                        )
                    );
                }
            }
            else
            {
                PropertyChanged?.Invoke(this, args);
            }
        }

        #endregion


        #region Private Methods

        #region Event Queue Synchronization

        /// <summary>
        /// Enqueues an event in the event queue in a thread-safe manner
        /// </summary>
        /// <param name="args">the event args</param>
        /// <returns>true if the queue was empty before we inserted the event, false otherwise</returns>
        bool Enqueue(PropertyChangedEventArgs args)
        {
            if (!fireAsync)
                throw new InvalidOperationException("Enqueue() must not be called if fireAsync is not activated");

            bool isEmpty = false;

            lock (eventQueue)
            {
                // True only for the first event into an empty queue, the one that must start a
                // drain.
                isEmpty = (eventQueue.Count == 0);
                eventQueue.Enqueue(args);
            }

            return isEmpty;
        }

        /// <summary>
        /// Dequeues an event in a thread-safe manner
        /// </summary>
        /// <param name="args">the dequeued event</param>
        /// <returns>true if args contains a valid output, false if the queue was empty before we tried to dequeue the event</returns>
        bool Dequeue(out PropertyChangedEventArgs args)
        {
            if (!fireAsync)
                throw new InvalidOperationException("Dequeue() must not be called if fireAsync is not activated");

            lock (eventQueue)
            {
                args = (eventQueue.Count == 0) ? null : eventQueue.Dequeue();
            }

            return (args != null);
        }

        #endregion

        #region Lookup/Insert/Find entry in ctrlTable

        static Dictionary<string, List<string>> GetCtrlTable(Type key)
        {
            Dictionary<string, List<string>> ctrlTable;

            lock (ctrlTables)
            {
                if (!ctrlTables.TryGetValue(key, out ctrlTable))
                {
                    ctrlTable = new Dictionary<string, List<string>>();

                    // Only public properties are scanned, so attributes on non-public properties
                    // have no effect. An unknown name throws InvalidProgramException from the
                    // constructor of the first instance.
                    foreach (PropertyInfo pi in key.GetProperties())
                    {
                        foreach (ControlledByAttribute attr in pi.GetCustomAttributes(typeof(ControlledByAttribute), true))
                        {
                            PropertyInfo ctrlByPropInfo = key.GetProperty(attr.ControlledBy);
                            if (ctrlByPropInfo == null)
                                throw new InvalidProgramException(
                                    string.Format(
                                        "Property '{0}' refers to non-existing property '{1}' (Source: ControlledByAttribute in class '{2}')",
                                        pi.Name, attr.ControlledBy, pi.DeclaringType
                                    )
                                );

                            // The table is keyed by the controlling property and lists the
                            // properties it controls.
                            GetCtrlList(ctrlTable, ctrlByPropInfo.Name).Add(pi.Name);
                        }
                    }

                    // The closure is completed before the table is cached, so no instance ever
                    // receives a partial table.
                    DeepLookupCtrlTable(ctrlTable);

                    ctrlTables.Add(key, ctrlTable);
                }
            }

            return ctrlTable;
        }

        static List<string> GetCtrlList(Dictionary<string, List<string>> ctrlTable, string key)
        {
            List<string> ctrlList;

            if (!ctrlTable.TryGetValue(key, out ctrlList))
            {
                ctrlList = new List<string>();
                ctrlTable.Add(key, ctrlList);
            }

            return ctrlList;
        }
        static IEnumerable<string> EnumCtrlList(Dictionary<string, List<string>> ctrlTable, string key)
        {
            List<string> ctrlList;

            if (ctrlTable.TryGetValue(key, out ctrlList))
            {
                foreach (string propName in ctrlList)
                {
                    yield return propName;
                }
            }

            yield break;
        }

        /// <summary>
        /// Repeats until no list grows, turning each list into its transitive closure. For example,
        /// if A controls B and B controls C, A's list becomes B, C.
        /// </summary>
        static void DeepLookupCtrlTable(Dictionary<string, List<string>> ctrlTable)
        {
            bool wasAlteredSinceLastIteration;

            do
            {
                wasAlteredSinceLastIteration = false;

                foreach (string propName in ctrlTable.Keys)
                {
                    List<string> ctrlList;

                    if (ctrlTable.TryGetValue(propName, out ctrlList))
                    {
                        foreach (string ctrlName in DeepEnumCtrlList(ctrlTable, propName))
                        {
                            if (!ctrlList.Contains(ctrlName))
                            {
                                ctrlList.Add(ctrlName);
                                wasAlteredSinceLastIteration = true;
                            }
                        }
                    }
                }
            } while (wasAlteredSinceLastIteration);
        }

        static IEnumerable<string> DeepEnumCtrlList(Dictionary<string, List<string>> ctrlTable, string key)
        {
            List<string> ctrlList;

            if (ctrlTable.TryGetValue(key, out ctrlList))
            {
                // Snapshot, because DeepLookupCtrlTable adds to this same list while the
                // enumeration is still running.
                foreach (string keyAlias in ctrlList.ToArray())
                {
                    yield return keyAlias;

                    foreach (var keyAliasAlias in DeepEnumCtrlList(ctrlTable, keyAlias))
                    {
                        yield return keyAliasAlias;
                    }
                }
            }
        }

        #endregion

        #endregion
    }
}
