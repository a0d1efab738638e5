using System.Windows;

// Die Vorlagen von SearchBox und RollenControl stehen in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
