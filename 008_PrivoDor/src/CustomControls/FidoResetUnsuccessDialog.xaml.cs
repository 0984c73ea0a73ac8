/*
 * Code-behind for this dialog content; the constructor just loads the XAML that defines its
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using ModernWpf;

namespace PrivoDor.CustomControls
{
    /// <summary>
    /// Interaction logic for FidoResetUnsuccessDialog.xaml
    /// </summary>
    public partial class FidoResetUnsuccessDialog : UserControl
    {
        public FidoResetUnsuccessDialog()
        {
            InitializeComponent();
        }
    }
}
