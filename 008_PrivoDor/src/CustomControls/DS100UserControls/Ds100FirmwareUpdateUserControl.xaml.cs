/*
 * Code-behind for a WPF user control whose content lives in its XAML; the constructor only builds
 * that markup with InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrivoDor.CustomControls.DS100UserControls
{
    /// <summary>
    /// Interaction logic for Ds100FirmwareUpdateUserControl.xaml
    /// </summary>
    public partial class Ds100FirmwareUpdateUserControl : UserControl
    {
        public Ds100FirmwareUpdateUserControl()
        {
            InitializeComponent();
        }
    }
}
