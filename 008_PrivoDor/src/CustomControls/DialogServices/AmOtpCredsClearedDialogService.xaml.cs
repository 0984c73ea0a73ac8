/*
 * Code-behind for a WPF dialog control that moves keyboard focus to its OK button each time the
 * control becomes visible.
 */
using PrivoDor.Core.Singleton_Instances;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PrivoDor.CustomControls.DialogServices
{
    /// <summary>
    /// Interaction logic for AmOtpCredsClearedDialogService.xaml
    /// </summary>
    public partial class AmOtpCredsClearedDialogService : UserControl
    {
        public AmOtpCredsClearedDialogService()
        {
            InitializeComponent();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;

            // Set Default Focus of Control.
            if (isVisible == true)
            {                
                // Focus is queued at ContextIdle priority so that it runs after layout and
                // rendering have caught up; a button that is not yet shown cannot take focus.
                // Becoming hidden does nothing.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (Action)(() =>
                {
                    OtpClearSuccessOkBtn.Focus();
                }) );
            }
        }
    }
}
