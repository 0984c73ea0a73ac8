/*
 * Code-behind for this menu control; the constructor only loads its XAML, which holds all of its
 * content.
 */
using System.Windows;
using System.Windows.Controls;
using ModernWpf;

namespace PrivoDor.CustomControls
{
    /// <summary>
    /// Interaction logic for MenuControlForDs100Key.xaml
    /// </summary>
    public partial class MenuControlForDs100Key : UserControl
    {
        public MenuControlForDs100Key()
        {
            InitializeComponent();
        }
    }
}
