// Stand-in for the HandyControl library, written for this project (not the library itself).
using System.Windows.Markup;

// Lets XAML use xmlns:hc="https://handyorg.github.io/handycontrol".
[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]
