/*
 * Code-behind for a WPF message dialog that gives keyboard focus to its OK button whenever it
 * becomes visible. The constructor subscribes to IsVisibleChanged itself, and the handler defers
 * the focus call through the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PrivoDor.Core.Singleton_Instances;

namespace PrivoDor.CustomControls.DialogServices
{
    /// <summary>
    /// Interaction logic for DialogServiceForMessageShowInMain.xaml
    /// </summary>
    public partial class DialogServiceForMessageShowInMain : UserControl
    {
        public DialogServiceForMessageShowInMain()
        {
            InitializeComponent();
            // Subscribing here keeps the handler attached for the control's whole lifetime, so
            // focus is reset on every show, not just the first.
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.DialogServiceForMessageShowInMain_IsVisibleChanged);
        }

        private void DialogServiceForMessageShowInMain_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;

            // Set Default Focus of Control.
            if (isVisible == true)
            {                
                // ContextIdle runs the focus call after layout and rendering, when the newly shown
                // button can accept focus.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (Action)(() =>
                {
                    SuccessOKBtn.Focus();
                }) );
                
            }
        }
    }
}
