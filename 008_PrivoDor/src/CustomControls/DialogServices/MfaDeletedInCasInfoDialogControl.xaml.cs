/*
 * Code-behind for a WPF user control whose content lives in its XAML; the constructor only builds
 * that markup with InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrivoDor.CustomControls.DialogServices
{
    /// <summary>
    /// Interaction logic for MfaDeletedInCasInfoDialogControl.xaml
    /// </summary>
    public partial class MfaDeletedInCasInfoDialogControl : UserControl
    {
        public MfaDeletedInCasInfoDialogControl()
        {
            InitializeComponent();
        }
    }
}
