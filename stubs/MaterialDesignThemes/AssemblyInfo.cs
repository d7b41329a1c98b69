// Stand-in for the MaterialDesignThemes.Wpf library, written for this project (not the library itself).
using System.Windows.Markup;

// Lets XAML use xmlns:materialDesign="http://materialdesigninxaml.net/winfx/xaml/themes".
[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
