/*
 * A user control that moves keyboard focus to its cancel button each time it becomes visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PrivoDor.Core.Models;

namespace PrivoDor.CustomControls.DialogServices
{
    /// <summary>
    /// Interaction logic for AllowOnlySoftTokenWarningDialogControl.xaml
    /// </summary>
    public partial class AllowOnlySoftTokenWarningDialogControl : UserControl
    {
        public AllowOnlySoftTokenWarningDialogControl()
        {
            InitializeComponent();
            IsVisibleChanged += AllowOnlySoftTokenWarningDialogControl_IsVisibleChanged;
        }

        private void AllowOnlySoftTokenWarningDialogControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {             
                    // Queued at ContextIdle so the focus call runs only after pending layout and
                    // render work for the newly shown control has been processed.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, () => cancelButton.Focus());                
            }
        }
    }
}
