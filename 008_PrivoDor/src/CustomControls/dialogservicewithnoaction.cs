/*
 * A WPF message dialog with no buttons or commands: it has a title, primary and secondary text,
 * and a visibility flag, all bindable dependency properties. Only a change to DialogPrimaryContent
 * resizes it. The callback measures the primary text, title and secondary text together and sets
 * Height. The title and secondary text therefore need to be set before the primary text for them
 * to be counted.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PrivoDor.CustomControls
{
    public class DialogServiceWithNoAction : UserControl
    {
        public static readonly DependencyProperty DialogTitleProperty = DependencyProperty.Register(nameof(DialogTitle), typeof(string), 
            typeof(DialogServiceWithNoAction), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Carries the sizing callback; the secondary content property has none.
        /// </summary>
        public static readonly DependencyProperty DialogPrimaryContentProperty = DependencyProperty.Register(nameof(DialogPrimaryContent), typeof(string), 
            typeof(DialogServiceWithNoAction), new PropertyMetadata(string.Empty, DialogPrimaryContentChanged));

        public static readonly DependencyProperty DialogSecondaryContentProperty = DependencyProperty.Register(nameof(DialogSecondaryContent), typeof(string), 
            typeof(DialogServiceWithNoAction), new PropertyMetadata(string.Empty));
        
        /// <summary>
        /// Starts Collapsed, so the dialog is hidden until it is shown.
        /// </summary>
        public static readonly DependencyProperty DialogServiceWithNoActionVisibleProperty = DependencyProperty.Register(nameof(DialogServiceWithNoActionVisible), typeof(Visibility),
           typeof(DialogServiceWithNoAction), new PropertyMetadata(Visibility.Collapsed));


        static DialogServiceWithNoAction()
        {
            // Makes WPF apply the theme style keyed by this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogServiceWithNoAction), 
                new FrameworkPropertyMetadata(typeof(DialogServiceWithNoAction)));
        }

        public string DialogTitle
        {
            get => (string)GetValue(DialogTitleProperty);
            set => SetValue(DialogTitleProperty, value);
        }

        public string DialogPrimaryContent
        {
            get => (string)GetValue(DialogPrimaryContentProperty);
            set => SetValue(DialogPrimaryContentProperty, value);
        }

        static void DialogPrimaryContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Null or empty primary text returns early, leaving Height unchanged even if the title
            // or secondary text is set.
            if (string.IsNullOrEmpty(((string)e.NewValue)))
            {
                return;
            }

            DialogServiceWithNoAction DialogServiceWithNoAction = d as DialogServiceWithNoAction;

            // All three strings are joined without separators into one measured string; empty
            // parts add nothing.
            string contentText = ((string)e.NewValue) + 
                (string.IsNullOrEmpty(DialogServiceWithNoAction.DialogTitle) ? string.Empty : DialogServiceWithNoAction.DialogTitle) +
                (string.IsNullOrEmpty(DialogServiceWithNoAction.DialogSecondaryContent) ? string.Empty : DialogServiceWithNoAction.DialogSecondaryContent);
            Typeface typeface = new(DialogServiceWithNoAction.FontFamily, DialogServiceWithNoAction.FontStyle, DialogServiceWithNoAction.FontWeight, DialogServiceWithNoAction.FontStretch);
            FormattedText formattedText = new(
                contentText,
                Thread.CurrentThread.CurrentCulture,
                DialogServiceWithNoAction.FlowDirection,
                typeface,
                DialogServiceWithNoAction.FontSize,
                DialogServiceWithNoAction.Foreground,
                VisualTreeHelper.GetDpi(DialogServiceWithNoAction).PixelsPerDip);
            // Width of the longest line, trailing spaces included.
            var textHeight = formattedText.WidthIncludingTrailingWhitespace;
            // Height is ten percent of the width over a base of 115; for example, a combined width
            // of 1000 gives 100 + 115 = 215.
            DialogServiceWithNoAction.Height = textHeight / 100 * 10 + 115;
        }

        public string DialogSecondaryContent
        {
            get => (string)GetValue(DialogSecondaryContentProperty);
            set => SetValue(DialogSecondaryContentProperty, value);
        } 

        public Visibility DialogServiceWithNoActionVisible
        {
            get => (Visibility)GetValue(DialogServiceWithNoActionVisibleProperty);
            set => SetValue(DialogServiceWithNoActionVisibleProperty, value);
        }


    }
}
