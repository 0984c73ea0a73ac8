/*
 * Code-behind for a WPF user control whose content lives in its XAML; the constructor only builds
 * that markup with InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrivoDor.CustomControls.AuthenticatorControls.FidoUserControls
{
    /// <summary>
    /// Interaction logic for FidoInformationGridControl.xaml
    /// </summary>
    public partial class FidoInformationGridControl : UserControl
    {
        public FidoInformationGridControl()
        {
            InitializeComponent();
        }
    }
}
