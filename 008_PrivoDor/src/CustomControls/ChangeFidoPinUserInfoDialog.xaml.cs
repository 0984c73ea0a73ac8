/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace PrivoDor.CustomControls
{
    /// <summary>
    /// Interaction logic for ChangeFidoPinUserInfoDialog.xaml
    /// </summary>
    public partial class ChangeFidoPinUserInfoDialog : UserControl
    {
        public ChangeFidoPinUserInfoDialog()
        {
            InitializeComponent();
        }
    }
}
