/*
 * Code-behind for a WPF user control whose constructor only builds the content declared in XAML.
 */
using System.Windows.Controls;

namespace PrivoDor.CustomControls
{
    /// <summary>
    /// Interaction logic for Ds100NotDetectedDialog.xaml
    /// </summary>
    public partial class Ds100NotDetectedDialog : UserControl
    {
        public Ds100NotDetectedDialog()
        {
            InitializeComponent();
        }
    }
}
