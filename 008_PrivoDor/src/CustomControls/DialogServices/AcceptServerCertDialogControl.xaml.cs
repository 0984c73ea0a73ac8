/*
 * A user control that only loads its XAML-defined content and adds no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;
using PrivoDor.Core.Constants;

namespace PrivoDor.CustomControls.DialogServices
{
    /// <summary>
    /// Interaction logic for AcceptServerCertDialogControl.xaml
    /// </summary>
    public partial class AcceptServerCertDialogControl : UserControl
    {
        public AcceptServerCertDialogControl()
        {
            InitializeComponent();
        }

    }
}
