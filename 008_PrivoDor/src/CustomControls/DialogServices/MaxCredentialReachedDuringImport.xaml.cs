/*
 * Code-behind for a WPF dialog control that puts keyboard focus on its OK button each time the
 * control becomes visible.
 */
using PrivoDor.Core.Singleton_Instances;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PrivoDor.CustomControls.DialogServices
{
    /// <summary>
    /// Interaction logic for MaxCredentialReachedDuringImport.xaml
    /// </summary>
    public partial class MaxCredentialReachedDuringImport : UserControl
    {
        public MaxCredentialReachedDuringImport()
        {
            InitializeComponent();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;

            // Set Default Focus of Control.
            if (isVisible == true)
            {
                // Deferring to ContextIdle lets layout and rendering finish first, so the newly
                // shown button can take focus; hiding the control does nothing.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (Action)(() =>
                {
                    OKButton.Focus();
                }));
            }
        }
    }
}
