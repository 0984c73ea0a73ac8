// Stand-in for the ModernWpfUI package (not served here): only the members PrivoDor calls.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ModernWpf.Controls
{
    /// <summary>
    /// A left pane (toggle button and menu items) beside the content. The pane is
    /// OpenPaneLength wide when open and 40 wide when closed; the toggle button opens and closes
    /// it and raises PaneOpening and PaneClosing. Clicking a menu item raises ItemInvoked.
    /// </summary>
    [TemplatePart(Name = "PART_TogglePaneButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_Pane", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_MenuItemsHost", Type = typeof(ItemsControl))]
    public class NavigationView : ContentControl
    {
        public static readonly DependencyProperty OpenPaneLengthProperty = DependencyProperty.Register(
            nameof(OpenPaneLength), typeof(double), typeof(NavigationView), new PropertyMetadata(320.0, OnPaneLengthChanged));

        public static readonly DependencyProperty IsPaneVisibleProperty = DependencyProperty.Register(
            nameof(IsPaneVisible), typeof(bool), typeof(NavigationView), new PropertyMetadata(true, OnPaneLengthChanged));

        private const double CompactPaneLength = 40;

        private bool _isPaneOpen;
        private ButtonBase _toggleButton;
        private FrameworkElement _pane;
        private ItemsControl _menuItemsHost;

        static NavigationView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationView), new FrameworkPropertyMetadata(typeof(NavigationView)));
        }

        public NavigationView()
        {
            MenuItems = new ObservableCollection<object>();
        }

        public event TypedEventHandler<NavigationView, object> PaneOpening;
        public event TypedEventHandler<NavigationView, NavigationViewPaneClosingEventArgs> PaneClosing;
        public event TypedEventHandler<NavigationView, NavigationViewItemInvokedEventArgs> ItemInvoked;

        public ObservableCollection<object> MenuItems { get; }

        public double OpenPaneLength
        {
            get => (double)GetValue(OpenPaneLengthProperty);
            set => SetValue(OpenPaneLengthProperty, value);
        }

        public bool IsPaneVisible
        {
            get => (bool)GetValue(IsPaneVisibleProperty);
            set => SetValue(IsPaneVisibleProperty, value);
        }

        public override void OnApplyTemplate()
        {
            if (_toggleButton != null)
                _toggleButton.Click -= OnToggleButtonClick;
            if (_menuItemsHost != null)
                _menuItemsHost.PreviewMouseLeftButtonUp -= OnMenuItemsHostMouseUp;

            base.OnApplyTemplate();

            _toggleButton = GetTemplateChild("PART_TogglePaneButton") as ButtonBase;
            _pane = GetTemplateChild("PART_Pane") as FrameworkElement;
            _menuItemsHost = GetTemplateChild("PART_MenuItemsHost") as ItemsControl;

            if (_toggleButton != null)
                _toggleButton.Click += OnToggleButtonClick;
            if (_menuItemsHost != null)
            {
                _menuItemsHost.ItemsSource = MenuItems;
                _menuItemsHost.PreviewMouseLeftButtonUp += OnMenuItemsHostMouseUp;
            }
            UpdatePane();
        }

        private void OnToggleButtonClick(object sender, RoutedEventArgs e)
        {
            _isPaneOpen = !_isPaneOpen;
            if (_isPaneOpen)
                PaneOpening?.Invoke(this, null);
            else
                PaneClosing?.Invoke(this, new NavigationViewPaneClosingEventArgs());
            UpdatePane();
        }

        private void OnMenuItemsHostMouseUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject current = e.OriginalSource as DependencyObject;
            while (current != null && current is not ListBoxItem)
                current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);

            if (current is ListBoxItem container && container.IsEnabled)
                ItemInvoked?.Invoke(this, new NavigationViewItemInvokedEventArgs(container.Content));
        }

        private static void OnPaneLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NavigationView)d).UpdatePane();
        }

        private void UpdatePane()
        {
            if (_pane == null)
                return;
            _pane.Visibility = IsPaneVisible ? Visibility.Visible : Visibility.Collapsed;
            _pane.Width = _isPaneOpen ? OpenPaneLength : CompactPaneLength;
        }
    }

    /// <summary>
    /// A menu item of NavigationView: an icon and its content.
    /// </summary>
    public class NavigationViewItem : ListBoxItem
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(object), typeof(NavigationViewItem), new PropertyMetadata(null));

        static NavigationViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationViewItem), new FrameworkPropertyMetadata(typeof(NavigationViewItem)));
        }

        public object Icon
        {
            get => GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }
    }

    public class NavigationViewItemInvokedEventArgs : EventArgs
    {
        public NavigationViewItemInvokedEventArgs(object invokedItem)
        {
            InvokedItem = invokedItem;
        }

        /// <summary>The content of the invoked menu item.</summary>
        public object InvokedItem { get; }
    }

    public class NavigationViewPaneClosingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A WPF Frame without the navigation bar.
    /// </summary>
    public class Frame : System.Windows.Controls.Frame
    {
        public Frame()
        {
            NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden;
        }
    }

    public enum Symbol
    {
        Add,
        Help,
        Home
    }

    /// <summary>
    /// A glyph of the Segoe MDL2 Assets font.
    /// </summary>
    public class FontIcon : TextBlock
    {
        public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(
            nameof(Glyph), typeof(string), typeof(FontIcon), new PropertyMetadata(null, (d, e) => ((FontIcon)d).Text = (string)e.NewValue));

        public FontIcon()
        {
            FontFamily = new FontFamily("Segoe MDL2 Assets");
        }

        public string Glyph
        {
            get => (string)GetValue(GlyphProperty);
            set => SetValue(GlyphProperty, value);
        }
    }

    /// <summary>
    /// A named glyph of the Segoe MDL2 Assets font.
    /// </summary>
    public class SymbolIcon : FontIcon
    {
        public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register(
            nameof(Symbol), typeof(Symbol), typeof(SymbolIcon), new PropertyMetadata(Symbol.Home, OnSymbolChanged));

        public SymbolIcon()
        {
            Glyph = GlyphOf(Symbol);
        }

        public Symbol Symbol
        {
            get => (Symbol)GetValue(SymbolProperty);
            set => SetValue(SymbolProperty, value);
        }

        private static void OnSymbolChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SymbolIcon)d).Glyph = GlyphOf((Symbol)e.NewValue);
        }

        private static string GlyphOf(Symbol symbol)
        {
            switch (symbol)
            {
                case Symbol.Add: return "\uE710";
                case Symbol.Help: return "\uE897";
                default: return "\uE80F";
            }
        }
    }
}
