/*
 * Code-behind for a WPF dialog control whose content lives in its XAML; the constructor only
 * builds that markup with InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrivoDor.CustomControls.UpdatedDefaultUserControls
{
    /// <summary>
    /// Interaction logic for MultipleDs100DisplayDialogControl.xaml
    /// </summary>
    public partial class MultipleDs100DisplayDialogControl : UserControl
    {
        public MultipleDs100DisplayDialogControl()
        {
            InitializeComponent();
        }
    }
}
