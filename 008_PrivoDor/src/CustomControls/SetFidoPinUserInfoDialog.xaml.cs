/*
 * Code-behind for this dialog content; the constructor only loads the XAML that defines it.
 */
using System.Windows;
using System.Windows.Controls;
using ModernWpf;

namespace PrivoDor.CustomControls
{
    /// <summary>
    /// Interaction logic for SetFidoPinUserInfoDialog.xaml
    /// </summary>
    public partial class SetFidoPinUserInfoDialog : UserControl
    {
        public SetFidoPinUserInfoDialog()
        {
            InitializeComponent();
        }
    }
}
