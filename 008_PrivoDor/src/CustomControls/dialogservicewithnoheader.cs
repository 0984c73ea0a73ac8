/*
 * A WPF dialog with body text, an optional title, and main and cancel buttons with bindable labels
 * and commands, shown or hidden through a Visibility property. Setting DialogContent measures the
 * body plus any title and sets Height, choosing a smaller base when there is no title. The title
 * must be assigned before the content, both for its width to count and for the right base to be
 * picked. A title set afterwards changes neither.
 */
using MvvmCross.Commands;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PrivoDor.CustomControls
{
    public class DialogServiceWithNoHeader : UserControl
    {
        /// <summary>
        /// The sizing callback hangs off this property. The empty default means no sizing happens
        /// until text arrives.
        /// </summary>
        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(nameof(DialogContent), typeof(string), 
            typeof(DialogServiceWithNoHeader), new PropertyMetadata(string.Empty, DialogContentChanged));

        public static readonly DependencyProperty DialogBtnTextProperty = DependencyProperty.Register(nameof(DialogBtnText), typeof(string), 
            typeof(DialogServiceWithNoHeader), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Main button command, null until bound. Nothing in this class invokes it.
        /// </summary>
        public static readonly DependencyProperty DialogBtnCommandProperty = DependencyProperty.Register(nameof(DialogBtnCommand), typeof(IMvxCommand), 
            typeof(DialogServiceWithNoHeader), new PropertyMetadata(null));
        
        /// <summary>
        /// Collapsed by default, which keeps the dialog hidden until it is set to Visible.
        /// </summary>
        public static readonly DependencyProperty IsDialogWithNoHeaderVisibleProperty = DependencyProperty.Register(nameof(IsDialogWithNoHeaderVisible), typeof(Visibility),
           typeof(DialogServiceWithNoHeader), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Read by the content callback, so its value at the moment DialogContent changes decides
        /// both the measured text and the base height.
        /// </summary>
        public static readonly DependencyProperty DialogTitleProperty = DependencyProperty.Register(nameof(DialogTitle), typeof(string), 
            typeof(DialogServiceWithNoHeader), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The property and its CLR wrapper share the name DialogCanceBtnText, which bindings must
        /// use exactly.
        /// </summary>
        public static readonly DependencyProperty DialogCanceBtnTextProperty = DependencyProperty.Register(nameof(DialogCanceBtnText), typeof(string), 
            typeof(DialogServiceWithNoHeader), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DialogCancelBtnCommandProperty = DependencyProperty.Register(nameof(DialogCancelBtnCommand), typeof(IMvxCommand),
           typeof(DialogServiceWithNoHeader), new PropertyMetadata(null));
        


        static DialogServiceWithNoHeader()
        {
            // Makes WPF apply the theme style keyed by this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogServiceWithNoHeader), 
                new FrameworkPropertyMetadata(typeof(DialogServiceWithNoHeader)));
        }

        public string DialogContent
        {
            get => (string)GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        static void DialogContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Null or empty content returns early, keeping the previous Height.
            if (string.IsNullOrEmpty(((string)e.NewValue)))
            {
                return;
            }

            DialogServiceWithNoHeader DialogServiceWithNoHeader = d as DialogServiceWithNoHeader;

            string contentText = ((string)e.NewValue) + (string.IsNullOrEmpty(DialogServiceWithNoHeader.DialogTitle) ? string.Empty : DialogServiceWithNoHeader.DialogTitle);
            // Font, flow direction, culture and DPI scale come from the control, so a different
            // FontSize changes the computed Height.
            Typeface typeface = new(DialogServiceWithNoHeader.FontFamily, DialogServiceWithNoHeader.FontStyle, DialogServiceWithNoHeader.FontWeight, DialogServiceWithNoHeader.FontStretch);
            FormattedText formattedText = new(
                contentText,
                Thread.CurrentThread.CurrentCulture,
                DialogServiceWithNoHeader.FlowDirection,
                typeface,
                DialogServiceWithNoHeader.FontSize,
                DialogServiceWithNoHeader.Foreground,
                VisualTreeHelper.GetDpi(DialogServiceWithNoHeader).PixelsPerDip);
            // Width of the longest line of content plus title, trailing spaces included.
            var textHeight = formattedText.WidthIncludingTrailingWhitespace;
            // An empty title picks a base of 88, otherwise 100; for example, a width of 500 gives
            // 50 + 88 = 138 without a title and 50 + 100 = 150 with one.
            if (string.IsNullOrEmpty(DialogServiceWithNoHeader.DialogTitle))
                DialogServiceWithNoHeader.Height = (textHeight / 100 * 10) + 88;
            else
                DialogServiceWithNoHeader.Height = (textHeight / 100 * 10) + 100;
        }

        public string DialogBtnText
        {
            get => (string)GetValue(DialogBtnTextProperty);
            set => SetValue(DialogBtnTextProperty, value);
        }

        public IMvxCommand DialogBtnCommand
        {
            get => (IMvxCommand)GetValue(DialogBtnCommandProperty);
            set => SetValue(DialogBtnCommandProperty, value);
        }

        public Visibility IsDialogWithNoHeaderVisible
        {
            get => (Visibility)GetValue(IsDialogWithNoHeaderVisibleProperty);
            set => SetValue(IsDialogWithNoHeaderVisibleProperty, value);
        }

        public string DialogTitle
        {
            get => (string)GetValue(DialogTitleProperty);
            set => SetValue(DialogTitleProperty, value);
        }

        public string DialogCanceBtnText
        {
            get => (string)GetValue(DialogCanceBtnTextProperty);
            set => SetValue(DialogCanceBtnTextProperty, value);
        }

        public IMvxCommand DialogCancelBtnCommand
        {
            get => (IMvxCommand)GetValue(DialogCancelBtnCommandProperty);
            set => SetValue(DialogCancelBtnCommandProperty, value);
        }


    }
}
