/*
 * Code-behind for the home page. It forwards load and unload to HomeViewModel. It also republishes
 * ModernWpf theme changes over the MvvmCross messenger as a ThemeChangedMessage that other
 * components can subscribe to.
 */
using System.Windows;
using MvvmCross;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.ViewModels;
using PrivoDor.Core.Events;
using PrivoDor.Core.ViewModels;

namespace PrivoDor.Views
{
    [MvxViewFor(typeof(HomeViewModel))]
    [MvxContentPresentation(WindowIdentifier = nameof(MainNavigationView),
       StackNavigation = false)]
    public partial class HomeView : MvxWpfView
    {
        public HomeView()
        {
            InitializeComponent();
            // Registered on this element, so the handler fires whenever the actual theme applied
            // to it changes.
            ModernWpf.ThemeManager.AddActualThemeChangedHandler(this, ThemeChangedHandler);
        }
        private void ThemeChangedHandler(object sender, RoutedEventArgs e)
        {
            MvvmCross.Plugin.Messenger.IMvxMessenger messenger = Mvx.IoCProvider.Resolve<MvvmCross.Plugin.Messenger.IMvxMessenger>();
            var currentTheme = ModernWpf.ThemeManager.Current.ActualApplicationTheme;
            // Light is the default, so any theme other than Dark is published as Light.
            ThemeChangedMessage.CurrentTheme theme = ThemeChangedMessage.CurrentTheme.Light;
            if (currentTheme == ModernWpf.ApplicationTheme.Dark)
            {
                theme = ThemeChangedMessage.CurrentTheme.Dark;
            }
            var _ = new ThemeChangedMessage(this, theme: theme);
            messenger.Publish(_);
        }

        private void MvxWpfView_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is HomeViewModel _viewModel)
                _viewModel.OnViewLoaded();
        }

        private void MvxWpfView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is HomeViewModel _viewModel)
                _viewModel.OnViewClosing();
        }


    }
}
