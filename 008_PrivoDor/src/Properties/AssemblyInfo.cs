using System.Windows;

// No theme-specific dictionaries; the default styles of the templated controls are in
// Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
