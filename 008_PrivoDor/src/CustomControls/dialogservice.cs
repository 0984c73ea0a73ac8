/*
 * A WPF dialog control whose title, body text, button labels, button commands and visibility are
 * all dependency properties, so a view model can bind them while a style supplies the visuals.
 * Setting DialogContent runs a callback that measures the body plus the title in the control's own
 * font and sets the control's Height from that width. The title must be assigned before the
 * content for its text to count toward the height. Changing only the title later leaves Height as
 * it was.
 */
using MvvmCross.Commands;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PrivoDor.CustomControls
{
    public class DialogService : UserControl
    {
        public static readonly DependencyProperty DialogTitleProperty = DependencyProperty.Register(nameof(DialogTitle), typeof(string), 
            typeof(DialogService), new PropertyMetadata(string.Empty));

        /// <summary>
        /// This is the only property with a change callback. Its empty default means no sizing
        /// happens until a non-empty value arrives.
        /// </summary>
        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(nameof(DialogContent), typeof(string), 
            typeof(DialogService), new PropertyMetadata(string.Empty, DialogContentChanged));

        public static readonly DependencyProperty DialogBtnTextProperty = DependencyProperty.Register(nameof(DialogBtnText), typeof(string), 
            typeof(DialogService), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Command for the main button. It is null by default, so the button has no action until a
        /// command is bound.
        /// </summary>
        public static readonly DependencyProperty DialogBtnCommandProperty = DependencyProperty.Register(nameof(DialogBtnCommand), typeof(IMvxCommand), 
            typeof(DialogService), new PropertyMetadata(null));

        public static readonly DependencyProperty DialogBtnCancelCommandProperty = DependencyProperty.Register(nameof(DialogBtnCancelCommand), typeof(IMvxCommand),
            typeof(DialogService), new PropertyMetadata(null));
        
        public static readonly DependencyProperty DialogCancelBtnTextProperty = DependencyProperty.Register(nameof(DialogCancelBtnText), typeof(string),
           typeof(DialogService), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to Collapsed, so the dialog stays hidden until this is set to Visible.
        /// </summary>
        public static readonly DependencyProperty IsSuccessDialogVisibleProperty = DependencyProperty.Register(nameof(IsSuccessDialogVisible), typeof(Visibility),
           typeof(DialogService), new PropertyMetadata(Visibility.Collapsed));


        static DialogService()
        {
            // Points the default style key at this type, so WPF looks up a theme style keyed by
            // DialogService instead of using the base UserControl style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogService), 
                new FrameworkPropertyMetadata(typeof(DialogService)));
        }

        public string DialogTitle
        {
            get => (string)GetValue(DialogTitleProperty);
            set => SetValue(DialogTitleProperty, value);
        }

        public string DialogContent
        {
            get => (string)GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        static void DialogContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Null or empty content returns early, so clearing the text keeps the last computed
            // Height.
            if (string.IsNullOrEmpty(((string)e.NewValue)))
            {
                return;
            }

            DialogService DialogService = d as DialogService;

            // The title is appended to the body so that both add to the measured width.
            string contentText = ((string)e.NewValue) + (string.IsNullOrEmpty(DialogService.DialogTitle) ? string.Empty : DialogService.DialogTitle);
            Typeface typeface = new(DialogService.FontFamily, DialogService.FontStyle, DialogService.FontWeight, DialogService.FontStretch);
            // The text is measured with the current thread culture, the control's flow direction,
            // font, size and foreground, and its DPI scale.
            FormattedText formattedText = new(
                contentText,
                Thread.CurrentThread.CurrentCulture,
                DialogService.FlowDirection,
                typeface,
                DialogService.FontSize,
                DialogService.Foreground,
                VisualTreeHelper.GetDpi(DialogService).PixelsPerDip);
            var textHeight = formattedText.WidthIncludingTrailingWhitespace;
            // Height is ten percent of the measured width over a base of 130; for example, a width
            // of 600 gives 600 / 100 * 10 + 130 = 190.
            DialogService.Height = textHeight / 100 * 10 + 130;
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
        public IMvxCommand DialogBtnCancelCommand
        {
            get => (IMvxCommand)GetValue(DialogBtnCancelCommandProperty);
            set => SetValue(DialogBtnCancelCommandProperty, value);
        }
        public string DialogCancelBtnText
        {
            get => (string)GetValue(DialogCancelBtnTextProperty);
            set => SetValue(DialogCancelBtnTextProperty, value);
        }

        public Visibility IsSuccessDialogVisible
        {
            get => (Visibility)GetValue(IsSuccessDialogVisibleProperty);
            set => SetValue(IsSuccessDialogVisibleProperty, value);
        }

    }
}
