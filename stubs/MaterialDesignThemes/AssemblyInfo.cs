// Stand-in for MaterialDesignThemes.Wpf's assembly attributes (MaterialDesignThemes, not served here): the XAML
// namespace the views use, and the default templates in Themes/Generic.xaml.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
