/*
 * Code-behind for this panel control; the constructor only loads the XAML-defined content and adds
 * no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using ModernWpf;

namespace PrivoDor.CustomControls
{
    /// <summary>
    /// Interaction logic for Ds100RegSuccessPanelControl.xaml
    /// </summary>
    public partial class Ds100RegSuccessPanelControl : UserControl
    {
        public Ds100RegSuccessPanelControl()
        {
            InitializeComponent();
        }
    }
}
