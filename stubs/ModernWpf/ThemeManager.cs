// Stand-in for the ModernWpfUI package (not served here): only the members PrivoDor calls.
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;

namespace ModernWpf
{
    public enum ApplicationTheme
    {
        Light,
        Dark
    }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    /// <summary>
    /// Follows the Windows app theme (AppsUseLightTheme of the current user) and raises
    /// ActualThemeChanged on the registered elements when it changes.
    /// </summary>
    public class ThemeManager
    {
        private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        private static readonly RoutedEvent ActualThemeChangedEvent = EventManager.RegisterRoutedEvent(
            "ActualThemeChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ThemeManager));

        private static readonly Lazy<ThemeManager> _current = new Lazy<ThemeManager>(() => new ThemeManager());

        private readonly List<WeakReference<FrameworkElement>> _elements = new List<WeakReference<FrameworkElement>>();

        private ThemeManager()
        {
            ActualApplicationTheme = ReadWindowsTheme();
            SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
        }

        public static ThemeManager Current => _current.Value;

        public ApplicationTheme ActualApplicationTheme { get; private set; }

        public static void AddActualThemeChangedHandler(FrameworkElement element, RoutedEventHandler handler)
        {
            element.AddHandler(ActualThemeChangedEvent, handler);
            lock (Current._elements)
            {
                Current._elements.Add(new WeakReference<FrameworkElement>(element));
            }
        }

        private static ApplicationTheme ReadWindowsTheme()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PersonalizeKey))
            {
                return key?.GetValue("AppsUseLightTheme") is int useLight && useLight == 0
                    ? ApplicationTheme.Dark
                    : ApplicationTheme.Light;
            }
        }

        private void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            ApplicationTheme theme = ReadWindowsTheme();
            if (theme == ActualApplicationTheme)
                return;
            ActualApplicationTheme = theme;

            List<FrameworkElement> elements = new List<FrameworkElement>();
            lock (_elements)
            {
                _elements.RemoveAll(w => !w.TryGetTarget(out _));
                foreach (WeakReference<FrameworkElement> reference in _elements)
                {
                    if (reference.TryGetTarget(out FrameworkElement element))
                        elements.Add(element);
                }
            }
            foreach (FrameworkElement element in elements)
            {
                element.Dispatcher.BeginInvoke(new Action(() => element.RaiseEvent(new RoutedEventArgs(ActualThemeChangedEvent, element))));
            }
        }
    }
}
