// Stand-in for the MvvmCross.Platforms.Wpf package (not served here): only the members PrivoDor calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Wpf.Presenters
{
    /// <summary>
    /// Shows the view of a view model. The view is the class marked [MvxViewFor(typeof(vm))], else
    /// the class named like the view model with "ViewModel" replaced by "View". A window view is
    /// opened as a window with Identifier = its type name. A content view
    /// ([MvxContentPresentation]) goes into the window whose Identifier is WindowIdentifier: into
    /// the first Frame in that window's visual tree (MainNavigationView's contentFrame), so the
    /// window's menu stays.
    /// </summary>
    internal class MvxWpfViewPresenter : IMvxViewPresenter
    {
        private readonly Dictionary<Type, Type> _viewTypes = new Dictionary<Type, Type>();

        public Task<bool> Show(IMvxViewModel viewModel)
        {
            Type viewType = FindViewType(viewModel.GetType());
            var view = (FrameworkElement)Activator.CreateInstance(viewType);
            view.DataContext = viewModel;

            if (view is Window window)
            {
                if (window is MvxWindow mvxWindow)
                    mvxWindow.Identifier = viewType.Name;
                window.Show();
                return Task.FromResult(true);
            }

            var presentation = viewType.GetCustomAttribute<MvxContentPresentationAttribute>();
            Window host = FindWindow(presentation?.WindowIdentifier);
            if (host == null)
                return Task.FromResult(false);

            bool keepBackEntries = presentation?.StackNavigation ?? true;
            if (host.IsLoaded)
                return Task.FromResult(PutIntoFrame(host, view, keepBackEntries));

            // The frame sits in the window's data template and exists only once the window is loaded.
            RoutedEventHandler onLoaded = null;
            onLoaded = (sender, e) =>
            {
                host.Loaded -= onLoaded;
                PutIntoFrame(host, view, keepBackEntries);
            };
            host.Loaded += onLoaded;
            return Task.FromResult(true);
        }

        private static bool PutIntoFrame(Window host, FrameworkElement view, bool keepBackEntries)
        {
            Frame frame = FindChild<Frame>(host);
            if (frame == null)
            {
                host.UpdateLayout();
                frame = FindChild<Frame>(host);
            }
            if (frame == null)
                return false;

            if (!keepBackEntries)
            {
                System.Windows.Navigation.NavigatedEventHandler onNavigated = null;
                onNavigated = (sender, e) =>
                {
                    frame.Navigated -= onNavigated;
                    while (frame.CanGoBack)
                        frame.RemoveBackEntry();
                };
                frame.Navigated += onNavigated;
            }
            frame.Navigate(view);
            return true;
        }

        private static Window FindWindow(string identifier)
        {
            IEnumerable<Window> windows = Application.Current.Windows.OfType<Window>().Where(w => w.IsVisible || w.IsLoaded);
            if (string.IsNullOrEmpty(identifier))
                return windows.LastOrDefault();
            return windows.OfType<MvxWindow>().LastOrDefault(w => w.Identifier == identifier);
        }

        private static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    return found;
                T deeper = FindChild<T>(child);
                if (deeper != null)
                    return deeper;
            }
            return null;
        }

        private Type FindViewType(Type viewModelType)
        {
            lock (_viewTypes)
            {
                if (_viewTypes.TryGetValue(viewModelType, out Type known))
                    return known;
            }

            List<Type> candidates = Application.Current.GetType().Assembly.GetTypes()
                .Where(t => typeof(FrameworkElement).IsAssignableFrom(t) && !t.IsAbstract)
                .ToList();
            Type viewType = candidates.FirstOrDefault(t => t.GetCustomAttribute<MvxViewForAttribute>()?.ViewModel == viewModelType);
            if (viewType == null)
            {
                // MainNavigationViewModel -> MainNavigationView
                string viewName = viewModelType.Name.Substring(0, viewModelType.Name.Length - "Model".Length);
                viewType = candidates.FirstOrDefault(t => t.Name == viewName);
            }
            if (viewType == null)
                throw new InvalidOperationException($"No view found for {viewModelType.FullName}");

            lock (_viewTypes)
            {
                _viewTypes[viewModelType] = viewType;
            }
            return viewType;
        }
    }
}
