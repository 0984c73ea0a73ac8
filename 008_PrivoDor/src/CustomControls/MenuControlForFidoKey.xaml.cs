/*
 * Code-behind for this menu control; its XAML defines everything and the constructor just loads
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using ModernWpf;

namespace PrivoDor.CustomControls
{
    /// <summary>
    /// Interaction logic for MenuControlForFidoKey.xaml
    /// </summary>
    public partial class MenuControlForFidoKey : UserControl
    {
        public MenuControlForFidoKey()
        {
            InitializeComponent();
        }
    }
}
