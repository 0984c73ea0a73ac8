/*
 * Code-behind with no logic beyond loading its XAML in the constructor; the markup defines
 * everything this dialog shows.
 */
using System.Windows;
using System.Windows.Controls;
using ModernWpf;

namespace PrivoDor.CustomControls
{
    /// <summary>
    /// Interaction logic for FidoPinAuthPinBlockedDialog.xaml
    /// </summary>
    public partial class FidoPinAuthPinBlockedDialog : UserControl
    {
        public FidoPinAuthPinBlockedDialog()
        {
            InitializeComponent();
        }
    }
}
