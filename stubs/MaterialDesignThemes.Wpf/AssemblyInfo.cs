// Stand-in for the MaterialDesignThemes.Wpf library (Material Design in XAML), which NuGet does not
// serve here. It holds only the types, properties and XAML tags the configurator uses, drawn plainly
// by Themes/Generic.xaml: DialogHost, DrawerHost, Card, Snackbar, SnackbarMessage,
// SnackbarMessageQueue, PackIcon.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
