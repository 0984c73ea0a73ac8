/*
 * Code-behind for this dialog content; constructing it loads the XAML markup, where all layout and
 * bindings are defined.
 */
using System.Windows;
using System.Windows.Controls;
using ModernWpf;

namespace PrivoDor.CustomControls
{
    /// <summary>
    /// Interaction logic for ErrorDuringFidoOrDs100ManageDialog.xaml
    /// </summary>
    public partial class ErrorDuringFidoOrDs100ManageDialog : UserControl
    {
        public ErrorDuringFidoOrDs100ManageDialog()
        {
            InitializeComponent();
        }
    }
}
