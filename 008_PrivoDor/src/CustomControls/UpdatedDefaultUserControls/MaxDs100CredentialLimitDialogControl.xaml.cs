/*
 * Code-behind for a WPF dialog control whose content lives in its XAML; the constructor only
 * builds that markup with InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrivoDor.CustomControls.UpdatedDefaultUserControls
{
    /// <summary>
    /// Interaction logic for MaxDs100CredentialLimitDialogControl.xaml
    /// </summary>
    public partial class MaxDs100CredentialLimitDialogControl : UserControl
    {
        public MaxDs100CredentialLimitDialogControl()
        {
            InitializeComponent();
        }
    }
}
