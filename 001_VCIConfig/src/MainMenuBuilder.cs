/*
 * Maps menu identifiers to WPF pages and converts between localized menu captions and those
 * identifiers. MainMenuBuilder's static methods build a UserControl for a MenuId, passing the
 * FrameworkMaster and main window view model to the pages whose constructors take them. Its other
 * static methods sort ids into menu functions, pages with views, and a parent id.
 * MenuName2MenuIDConverter turns a caption string into a MenuId for data binding, and back into
 * the resource caption. The only instance state is the current menu id and one shared converter
 * instance.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace VCIConfig
{
    public class MainMenuBuilder
    {
        /// <summary>
        /// A single converter instance created with the builder, so bindings can reach it through
        /// this property rather than creating their own.
        /// </summary>
        public MenuName2MenuIDConverter MenuName2IDConverter { get; } = new MenuName2MenuIDConverter();

        public MenuId CurrentMenuID { get; set; }

        public MainMenuBuilder()
        {
            // Starts on the Device page, the same id that GetDefaultID returns; change both
            // together to keep them consistent.
            CurrentMenuID = MenuId.Device;
        }

        /// <summary>
        /// Returns a new view on each call, so callers that switch pages get fresh controls rather
        /// than reused ones.
        /// </summary>
        public static UserControl CreateView(MenuId menuId, FrameworkMaster frameworkMaster, ViewModel.MainWindowViewModel mainWindowViewModel)
        {
            UserControl view = null;

            switch (menuId) 
            {
                case MenuId.AutoConnect:
                    view = new UserControls.AutoConnect(frameworkMaster, mainWindowViewModel);
                    break;
                case MenuId.Device:
                    view = new UserControls.DeviceInformation(frameworkMaster);
                    break;
                case MenuId.Connection:
                    view = new UserControls.WLANConfiguration(frameworkMaster, mainWindowViewModel);
                    break;
                case MenuId.FirmwareUpload:
                    view = new UserControls.DeviceUpdate(frameworkMaster, mainWindowViewModel);
                    break;
                case MenuId.AdvancedDeviceDiagnostics:
                    view = new UserControls.TestTools(frameworkMaster, mainWindowViewModel);
                    break;
                case MenuId.ConnectionTest:
                    view = new UserControls.TestConnection(frameworkMaster);
                    break;
                case MenuId.Status:
                    view = new UserControls.ErrorMemory(frameworkMaster, mainWindowViewModel);
                    break;
                case MenuId.ConnectivityCheck:
                    // This page is built without the framework master or view model, unlike most
                    // others.
                    view = new UserControls.ConnectivityCheck();
                    break;
                case MenuId.LogConfiguration:
                    view = new UserControls.LoggingPreferences(frameworkMaster, mainWindowViewModel);
                    break;
                case MenuId.ChannelsMapping:
                    view = new UserControls.ChannelMapping(frameworkMaster, mainWindowViewModel);
                    break;
                default:
                    // Any id without its own case, such as MenuId.Unknown, falls back to a
                    // placeholder page instead of returning null.
                    view = new UserControls.DummyOperation();
                    break;
            }

            // Only the placeholder gets a message; the enum name is formatted into it, so Unknown
            // yields "Page Unknown is under construction ...".
            if (view is UserControls.DummyOperation dummy)
            {
                dummy.Information = "Page " + menuId + " is under construction ...";
            }

            return view;
        }

        /// <summary>
        /// Lists the same ten ids that CreateView handles; an id added to CreateView must also be
        /// added here to count as a menu function.
        /// </summary>
        public static bool IsMenuFunction(MenuId menuId)
        {
            switch (menuId)
            {
                case MenuId.AutoConnect:
                case MenuId.Device:
                case MenuId.Connection:
                case MenuId.FirmwareUpload:
                case MenuId.AdvancedDeviceDiagnostics:
                case MenuId.ConnectionTest:
                case MenuId.Status:
                case MenuId.ConnectivityCheck:
                case MenuId.LogConfiguration:
                case MenuId.ChannelsMapping:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Currently identical to IsMenuFunction, case for case, so both return true for exactly
        /// the ten ids CreateView builds a real page for.
        /// </summary>
        public static bool HasView(MenuId menuId)
        {
            switch (menuId)
            {
                case MenuId.AutoConnect:
                case MenuId.Device:
                case MenuId.Connection:
                case MenuId.FirmwareUpload:
                case MenuId.AdvancedDeviceDiagnostics:
                case MenuId.ConnectionTest:
                case MenuId.Status:
                case MenuId.ConnectivityCheck:
                case MenuId.LogConfiguration:
                case MenuId.ChannelsMapping:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Every handled id, including Device itself, reports Device as its parent; anything else
        /// reports Unknown.
        /// </summary>
        public static MenuId GetParentID(MenuId menuId)
        {
            switch (menuId)
            {
                case MenuId.AutoConnect:
                case MenuId.Device:
                case MenuId.Connection:
                case MenuId.FirmwareUpload:
                case MenuId.AdvancedDeviceDiagnostics:
                case MenuId.ConnectionTest:
                case MenuId.Status:
                case MenuId.ConnectivityCheck:
                case MenuId.LogConfiguration:
                case MenuId.ChannelsMapping:
                    return MenuId.Device;
                default:
                    return MenuId.Unknown;
            }
        }

        public static MenuId GetDefaultID()
        {
            return MenuId.Device;
        }
    }
    /// <summary>
    /// Declares the string to MenuId direction for WPF tooling; the converter's logic does not
    /// depend on it.
    /// </summary>
    [ValueConversion(typeof(string), typeof(MenuId))]
    public class MenuName2MenuIDConverter : IValueConverter
    {
        /// <summary>
        /// Compares the caption against each localized resource string in turn with ordinal,
        /// case-sensitive equality, and the first match wins. Culture and parameter are ignored.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or non-string input skips all checks and yields Unknown through the final
            // return.
            if (value is string menuString)
            {
                // Empty text is handled here so it cannot match a resource string that happens to
                // be empty.
                if (string.IsNullOrEmpty(menuString))
                {
                    return MenuId.Unknown;
                }

                if (menuString == (string)LangResources.Resources.MenuAppAutoConnect)
                    return MenuId.AutoConnect;
                if (menuString == (string)LangResources.Resources.MenuDevice)
                    return MenuId.Device;
                if (menuString == (string)LangResources.Resources.MenuConnection)
                    return MenuId.Connection;
                if (menuString == (string)LangResources.Resources.MenuSoftware)
                    return MenuId.FirmwareUpload;
                if (menuString == (string)LangResources.Resources.MenuAdvancedTest)
                    return MenuId.AdvancedDeviceDiagnostics;
                if (menuString == (string)LangResources.Resources.MenuAdvancedConnectionTest)
                    return MenuId.ConnectionTest;
                if (menuString == (string)LangResources.Resources.MenuAdvancedErrorMemory)
                    return MenuId.Status;
                if (menuString == (string)LangResources.Resources.MenuAppConnectivityCheck)
                    return MenuId.ConnectivityCheck;
                if (menuString == (string)LangResources.Resources.MenuAppMapping)
                    return MenuId.ChannelsMapping;
                if (menuString == (string)LangResources.Resources.MenuAppLogging)
                    return MenuId.LogConfiguration;

                // A caption that matches none of the resources, for example text from another
                // language, maps to Unknown.
                return MenuId.Unknown;
            }

            return MenuId.Unknown;
        }

        /// <summary>
        /// Expects value to be a boxed MenuId; the unboxing cast throws on null or on any other
        /// type.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            MenuId menuId = (MenuId)value;

            switch (menuId)
            {
                case MenuId.AutoConnect:
                    return LangResources.Resources.MenuAppAutoConnect;

                case MenuId.Connection:
                    return LangResources.Resources.MenuConnection;

                case MenuId.FirmwareUpload:
                    return LangResources.Resources.MenuSoftware;

                case MenuId.AdvancedDeviceDiagnostics:
                    return LangResources.Resources.MenuAdvancedTest;

                case MenuId.ConnectionTest:
                    return LangResources.Resources.MenuAdvancedConnectionTest;

                case MenuId.Status:
                    return LangResources.Resources.MenuAdvancedErrorMemory;

                case MenuId.ConnectivityCheck:
                    return LangResources.Resources.MenuAppConnectivityCheck;

                case MenuId.Device:
                    return LangResources.Resources.MenuDevice;

                case MenuId.LogConfiguration:
                    return LangResources.Resources.MenuAppLogging;
 
                case MenuId.ChannelsMapping:
                    return LangResources.Resources.MenuAppMapping;
                
                // Unhandled ids such as Unknown become an empty string, which Convert maps back to
                // Unknown, so that round trip stays stable.
                default:
                    return String.Empty;
            }
        }
    }
}
