// Stand-in for the ModernWpfUI package (not served here): only the members PrivoDor calls.
using System.Windows;

namespace ModernWpf
{
    /// <summary>
    /// The theme dictionary App.xaml merges first. PrivoDor reads no key of it; its own brushes
    /// are in Styles/ColorBrushes(.Dark).xaml, which sits after it at index 2.
    /// </summary>
    public class ThemeResources : ResourceDictionary
    {
    }
}

namespace ModernWpf.Controls
{
    /// <summary>
    /// The control styles dictionary App.xaml merges second. The default looks of the stand-in
    /// controls are in this assembly's Themes/Generic.xaml, so it holds no keys.
    /// </summary>
    public class XamlControlsResources : ResourceDictionary
    {
    }
}
