// Stand-in for the MvvmCross.Platforms.Wpf package (not served here): only the members PrivoDor calls.
using System;
using System.Windows;
using System.Windows.Controls;
using MvvmCross.Core;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Wpf.Views
{
    /// <summary>
    /// The WPF application: its constructor registers the setup type; the first MvxWindow that
    /// initialises runs the setup and starts the app with the hint from GetAppStartHint.
    /// </summary>
    public class MvxApplication : Application
    {
        private bool _isStarted;

        public MvxApplication()
        {
            RegisterSetup();
        }

        protected virtual void RegisterSetup()
        {
        }

        protected virtual object GetAppStartHint(object hint = null)
        {
            return hint;
        }

        internal void ApplicationInitialized()
        {
            if (_isStarted)
                return;
            _isStarted = true;
            MvxSetup.Instance.EnsureInitialized();
            RunAppStart(GetAppStartHint());
        }

        // async void: a fault of the app start reaches the dispatcher's unhandled-exception path.
        private async void RunAppStart(object hint)
        {
            await MvxSetup.Instance.StartAppAsync(hint);
        }
    }

    /// <summary>
    /// A window whose DataContext is its view model. Loaded raises ViewAppearing and Closed raises
    /// ViewDisappearing.
    /// </summary>
    public class MvxWindow : Window
    {
        public MvxWindow()
        {
            Loaded += (sender, e) => (DataContext as IMvxViewModel)?.ViewAppearing();
            Closed += (sender, e) => (DataContext as IMvxViewModel)?.ViewDisappearing();
        }

        /// <summary>
        /// The name content views give as WindowIdentifier; the presenter sets it to the view's
        /// type name.
        /// </summary>
        internal string Identifier { get; set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            (Application.Current as MvxApplication)?.ApplicationInitialized();
        }
    }

    /// <summary>
    /// A content view whose DataContext is its view model. Loaded raises ViewAppearing and Unloaded
    /// raises ViewDisappearing.
    /// </summary>
    public class MvxWpfView : UserControl
    {
        public MvxWpfView()
        {
            Loaded += (sender, e) => (DataContext as IMvxViewModel)?.ViewAppearing();
            Unloaded += (sender, e) => (DataContext as IMvxViewModel)?.ViewDisappearing();
        }
    }
}

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// Names the view model a view is for (MvvmCross keeps it in MvvmCross.ViewModels).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxViewForAttribute : Attribute
    {
        public MvxViewForAttribute(Type viewModel)
        {
            ViewModel = viewModel;
        }

        public Type ViewModel { get; }
    }
}

namespace MvvmCross.Platforms.Wpf.Presenters.Attributes
{
    /// <summary>
    /// Puts the view into the window whose Identifier is WindowIdentifier. With StackNavigation
    /// false, no back entries are kept.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxContentPresentationAttribute : Attribute
    {
        public string WindowIdentifier { get; set; }

        public bool StackNavigation { get; set; } = true;
    }
}
