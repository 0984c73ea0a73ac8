/*
 * Code-behind for the activation code page; it puts keyboard focus in the activation code box each
 * time its panel becomes visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.ViewModels;
using PrivoDor.Core.ViewModels;

namespace PrivoDor.Views
{
    [MvxViewFor(typeof(AmActivationCodeViewModel))]
    [MvxContentPresentation(WindowIdentifier = nameof(MainNavigationView),
        StackNavigation = false)]
    public partial class AmActivationCodeView : MvxWpfView
    {
        public AmActivationCodeView()
        {
            InitializeComponent();
        }
        private void StackPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is the new IsVisible value, so focus is requested only when the panel
            // appears, not when it hides.
            if ((bool)e.NewValue)
            {
                // Focus is queued at ContextIdle so it runs after pending layout and rendering
                // work, when the box can accept it.
                Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.ContextIdle,
                    new Action(() => ActivationCodeBox.Focus()));
            }
        }

    }
}
