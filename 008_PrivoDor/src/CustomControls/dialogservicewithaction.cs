/*
 * A WPF dialog control with the same title, body, two-button and sizing scheme as DialogService,
 * plus a separate informational popup with its own title, visibility and up to three label/value
 * rows. Every value is a dependency property meant for binding, and a theme style keyed by this
 * type supplies the visuals. Setting DialogContent measures the body and title and sets Height.
 * The title must already be set for its width to count, and later changes to the title or the
 * popup do not resize the control. The dialog and the info popup each have their own Visibility
 * flag, and both start Collapsed.
 */
using MvvmCross.Commands;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PrivoDor.CustomControls
{
    public class DialogServiceWithAction : UserControl
    {
        public static readonly DependencyProperty DialogTitleProperty = DependencyProperty.Register(nameof(DialogTitle), typeof(string), 
            typeof(DialogServiceWithAction), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Carries the sizing callback. The empty default means nothing is measured until real text
        /// is set.
        /// </summary>
        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(nameof(DialogContent), typeof(string), 
            typeof(DialogServiceWithAction), new PropertyMetadata(string.Empty, DialogContentChanged));

        public static readonly DependencyProperty DialogBtnTextProperty = DependencyProperty.Register(nameof(DialogBtnText), typeof(string), 
            typeof(DialogServiceWithAction), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The main button command is null until bound. Nothing in this class invokes it; it is
        /// exposed only for binding.
        /// </summary>
        public static readonly DependencyProperty DialogBtnCommandProperty = DependencyProperty.Register(nameof(DialogBtnCommand), typeof(IMvxCommand), 
            typeof(DialogServiceWithAction), new PropertyMetadata(null));

        /// <summary>
        /// The cancel command is independent of DialogBtnCommand and is also null by default.
        /// </summary>
        public static readonly DependencyProperty DialogBtnCancelCommandProperty = DependencyProperty.Register(nameof(DialogBtnCancelCommand), typeof(IMvxCommand), 
            typeof(DialogServiceWithAction), new PropertyMetadata(null));
        
        public static readonly DependencyProperty DialogCancelBtnTextProperty = DependencyProperty.Register(nameof(DialogCancelBtnText), typeof(string),
           typeof(DialogServiceWithAction), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Controls the dialog itself, separately from IsInfoPopUpVisible; both start Collapsed.
        /// </summary>
        public static readonly DependencyProperty IsDialogServiceWithActionVisibleProperty = DependencyProperty.Register(nameof(IsDialogServiceWithActionVisible), typeof(Visibility),
           typeof(DialogServiceWithAction), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Title shown on the info popup. It takes no part in the height calculation.
        /// </summary>
        public static readonly DependencyProperty InfoPopUpTitleProperty = DependencyProperty.Register(nameof(InfoPopUpTitle), typeof(string),
           typeof(DialogServiceWithAction), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsInfoPopUpVisibleProperty = DependencyProperty.Register(nameof(IsInfoPopUpVisible), typeof(Visibility),
           typeof(DialogServiceWithAction), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// The first label/value pair has no visibility flag of its own, unlike the second and
        /// third pairs.
        /// </summary>
        public static readonly DependencyProperty PopupLabel1Property = DependencyProperty.Register(nameof(PopupLabel1), typeof(string),
          typeof(DialogServiceWithAction), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Values default to empty strings, so an unset row carries no text rather than null.
        /// </summary>
        public static readonly DependencyProperty PopupValue1Property = DependencyProperty.Register(nameof(PopupValue1), typeof(string),
          typeof(DialogServiceWithAction), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty PopupLabel2Property = DependencyProperty.Register(nameof(PopupLabel2), typeof(string),
          typeof(DialogServiceWithAction), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty PopupValue2Property = DependencyProperty.Register(nameof(PopupValue2), typeof(string),
          typeof(DialogServiceWithAction), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Gates the second label/value pair. It is Collapsed by default, so a popup with one row
        /// needs no extra setting.
        /// </summary>
        public static readonly DependencyProperty IsSecondSetValueVisibleProperty = DependencyProperty.Register(nameof(IsSecondSetValueVisible), typeof(Visibility),
           typeof(DialogServiceWithAction), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty PopupLabel3Property = DependencyProperty.Register(nameof(PopupLabel3), typeof(string),
          typeof(DialogServiceWithAction), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty PopupValue3Property = DependencyProperty.Register(nameof(PopupValue3), typeof(string),
          typeof(DialogServiceWithAction), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Gates the third pair in the same way that IsSecondSetValueVisible gates the second.
        /// </summary>
        public static readonly DependencyProperty IsThirdValueSetVisibleProperty = DependencyProperty.Register(nameof(IsThirdValueSetVisible), typeof(Visibility),
           typeof(DialogServiceWithAction), new PropertyMetadata(Visibility.Collapsed));


        static DialogServiceWithAction()
        {
            // Makes WPF apply a theme style keyed by DialogServiceWithAction rather than the
            // UserControl default.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogServiceWithAction), 
                new FrameworkPropertyMetadata(typeof(DialogServiceWithAction)));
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

        /// <summary>
        /// Runs whenever the effective value of DialogContent changes, whether it is set directly
        /// or through a binding.
        /// </summary>
        static void DialogContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Null or empty content returns early and keeps the previous Height.
            if (string.IsNullOrEmpty(((string)e.NewValue)))
            {
                return;
            }

            DialogServiceWithAction DialogServiceWithAction = d as DialogServiceWithAction;

            // The body plus the title, if there is one, forms the string whose width drives the
            // height.
            string contentText = ((string)e.NewValue) + (string.IsNullOrEmpty(DialogServiceWithAction.DialogTitle) ? string.Empty : DialogServiceWithAction.DialogTitle);
            Typeface typeface = new(DialogServiceWithAction.FontFamily, DialogServiceWithAction.FontStyle, DialogServiceWithAction.FontWeight, DialogServiceWithAction.FontStretch);
            // The text is formatted with the control's font, flow direction and foreground, the
            // current thread culture and the control's DPI scale.
            FormattedText formattedText = new(
                contentText,
                Thread.CurrentThread.CurrentCulture,
                DialogServiceWithAction.FlowDirection,
                typeface,
                DialogServiceWithAction.FontSize,
                DialogServiceWithAction.Foreground,
                VisualTreeHelper.GetDpi(DialogServiceWithAction).PixelsPerDip);
            // The value kept is the width of the longest line, trailing spaces included, in
            // device-independent units.
            var textHeight = formattedText.WidthIncludingTrailingWhitespace;
            // Height is ten percent of that width over a base of 125; for example, a width of 800
            // gives 80 + 125 = 205. The base is 5 lower than in DialogService.
            DialogServiceWithAction.Height = textHeight / 100 * 10 + 125;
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

        public Visibility IsDialogServiceWithActionVisible
        {
            get => (Visibility)GetValue(IsDialogServiceWithActionVisibleProperty);
            set => SetValue(IsDialogServiceWithActionVisibleProperty, value);
        }

        public string InfoPopUpTitle
        {
            get => (string)GetValue(InfoPopUpTitleProperty);
            set => SetValue(InfoPopUpTitleProperty, value);
        }

        public Visibility IsInfoPopUpVisible
        {
            get => (Visibility)GetValue(IsInfoPopUpVisibleProperty);
            set => SetValue(IsInfoPopUpVisibleProperty, value);
        }

        public string PopupLabel1
        {
            get => (string)GetValue(PopupLabel1Property);
            set => SetValue(PopupLabel1Property, value);
        }

        public string PopupValue1
        {
            get => (string)GetValue(PopupValue1Property);
            set => SetValue(PopupValue1Property, value);
        }

        public string PopupLabel2
        {
            get => (string)GetValue(PopupLabel2Property);
            set => SetValue(PopupLabel2Property, value);
        }

        public string PopupValue2
        {
            get => (string)GetValue(PopupValue2Property);
            set => SetValue(PopupValue2Property, value);
        }
        public Visibility IsSecondSetValueVisible
        {
            get => (Visibility)GetValue(IsSecondSetValueVisibleProperty);
            set => SetValue(IsSecondSetValueVisibleProperty, value);
        }

        public string PopupLabel3
        {
            get => (string)GetValue(PopupLabel3Property);
            set => SetValue(PopupLabel3Property, value);
        }

        public string PopupValue3
        {
            get => (string)GetValue(PopupValue3Property);
            set => SetValue(PopupValue3Property, value);
        }

        public Visibility IsThirdValueSetVisible
        {
            get => (Visibility)GetValue(IsThirdValueSetVisibleProperty);
            set => SetValue(IsThirdValueSetVisibleProperty, value);
        }


    }
}
