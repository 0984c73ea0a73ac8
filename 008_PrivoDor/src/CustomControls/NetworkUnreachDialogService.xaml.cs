/*
 * Code-behind for this dialog content; the constructor loads the XAML markup and adds no behavior
 * of its own.
 */
using System.Windows;
using System.Windows.Controls;
using ModernWpf;

namespace PrivoDor.CustomControls
{
    /// <summary>
    /// Interaction logic for NetworkUnreachDialogService.xaml
    /// </summary>
    public partial class NetworkUnreachDialogService : UserControl
    {
        public NetworkUnreachDialogService()
        {
            this.InitializeComponent();
        }
    }
}
