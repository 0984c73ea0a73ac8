/*
 * Shows a string in an inner TextBlock that is cut with a character ellipsis past a given width. A
 * tooltip carrying the full string is attached only when the measured text is wider than that
 * limit. Setting either dependency property runs UpdateText, which copies the text, turns trimming
 * on and rechecks; a width change first applies the new MaxWidth. The same check runs again on
 * Loaded, and automation clients see the control through the text peer.
 */
using PrivoDor.CustomControls.AutomationPeerClasses;
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;

namespace PrivoDor.CustomControls.UpdatedDefaultUserControls
{
    /// <summary>
    /// Interaction logic for textblocktrimcontrol.xaml
    /// </summary>
    public partial class TextBlockTrimControl : UserControl
    {

        /// <summary>
        /// The default is an empty string, and every change, whether from a binding or from code,
        /// refreshes the inner block through UpdateText.
        /// </summary>
        public static readonly DependencyProperty TextForTrimmingProperty =
           DependencyProperty.Register("TextForTrimming", typeof(string), typeof(TextBlockTrimControl),
           new PropertyMetadata(string.Empty, new PropertyChangedCallback(TextForTrimming_Changed)));
        public string TextForTrimming
        {
            get { return (string)GetValue(TextForTrimmingProperty); }
            set { SetValue(TextForTrimmingProperty, value); }
        }

        private static void TextForTrimming_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TextBlockTrimControl)?.UpdateText();
        }

        /// <summary>
        /// The width limit is held as a string and parsed with Double.Parse, using the current
        /// culture, both here and in CalculateFormattedWidth. For example, "150" means 150
        /// device-independent pixels. Until a parsable width is set, the measurement throws and the
        /// exception is swallowed in CheckIfTextGotTrimmed, so no tooltip is assigned.
        /// </summary>
        public static readonly DependencyProperty MaxWidthToTrimProperty =
           DependencyProperty.Register("MaxWidthToTrim", typeof(string), typeof(TextBlockTrimControl),
           new PropertyMetadata(string.Empty, new PropertyChangedCallback(MaxWidthToTrim_Changed)));
        public string MaxWidthToTrim
        {
            get { return (string)GetValue(MaxWidthToTrimProperty); }
            set { SetValue(MaxWidthToTrimProperty, value); }
        }

        private static void MaxWidthToTrim_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TextBlockTrimControl)?.UpdateMaxWidth();
        }



        /// <summary>
        /// MaxWidth is set before UpdateText so that both the ellipsis and the tooltip check use
        /// the new limit.
        /// </summary>
        private void UpdateMaxWidth()
        {
            CustomTextBlock.MaxWidth = Double.Parse(MaxWidthToTrim);
            UpdateText();
        }

        /// <summary>
        /// Trimming is forced to CharacterEllipsis on every update, so a check started from here
        /// always passes the TextTrimming test in CheckIfTextGotTrimmed.
        /// </summary>
        private void UpdateText()
        {
            CustomTextBlock.Text = TextForTrimming;
            CustomTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            CheckIfTextGotTrimmed();
        }

        /// <summary>
        /// Each run builds a fresh ToolTip and replaces the previous one.
        /// </summary>
        void CheckIfTextGotTrimmed()
        {
            // With nothing to measure, the method returns and any earlier tooltip stays attached.
            if (CustomTextBlock == null || string.IsNullOrEmpty(CustomTextBlock.Text))
            {
                return;
            }

            if (CustomTextBlock.TextTrimming != TextTrimming.None)
            {

                try
                {
                    bool hasTextTrimmed = CalculateFormattedWidth();
                    ToolTip tooltip = new ToolTip();
                    if (hasTextTrimmed)
                    {
                        tooltip.Content = CustomTextBlock.Text;
                        tooltip.FontSize = CustomTextBlock.FontSize;
                        tooltip.Foreground = CustomTextBlock.Foreground;
                        // The theme overrides the foreground copied just above: white on dark gray
                        // for the Dark theme, black on white otherwise.
                        if (ModernWpf.ThemeManager.Current.ActualApplicationTheme == ModernWpf.ApplicationTheme.Dark)
                        {
                            tooltip.Foreground = Brushes.White;
                            BrushConverter brush = new BrushConverter();
                            Brush tempBrushToUse =  (Brush)brush.ConvertFromString("#3d3d3d");
                            tooltip.Background = tempBrushToUse;
                        }
                        else
                        {
                            tooltip.Foreground = Brushes.Black;
                            tooltip.Background = Brushes.White;
                        }

                        tooltip.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // A collapsed tooltip is still attached, so hovering over untrimmed text
                        // shows nothing.
                        tooltip.Visibility = Visibility.Collapsed;
                    }
                    CustomTextBlock.ToolTip = tooltip;
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Checks if the width of the text measured exceeds its constraints
        /// </summary>
        private bool CalculateFormattedWidth()
        {
            // An unset Width or Height is NaN, which fails both comparisons, so an auto-sized
            // block is still measured.
            if (CustomTextBlock.Height < 0 || CustomTextBlock.Width < 0)
            {
                return false;
            }

            Typeface typeFace = new Typeface(CustomTextBlock.FontFamily,
            CustomTextBlock.FontStyle,
            CustomTextBlock.FontWeight,
            CustomTextBlock.FontStretch);

            // The text is measured as one unwrapped line in the block's own font at the display's
            // pixels-per-dip, which gives its full width whatever the ellipsis hides.
            var formattedText = new FormattedText(
                CustomTextBlock.Text,
                System.Threading.Thread.CurrentThread.CurrentCulture,
                CustomTextBlock.FlowDirection,
                typeFace,
                CustomTextBlock.FontSize,
                CustomTextBlock.Foreground, VisualTreeHelper.GetDpi(CustomTextBlock).PixelsPerDip);

            // Floor drops the sub-pixel part before the comparison. With a limit of "150", a
            // measured 150.7 gives 150 > 150, which is false and shows no tooltip, while 151.2
            // gives true.
            return (Math.Floor(formattedText.Width) > Double.Parse(MaxWidthToTrim));
        }

        public TextBlockTrimControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Exposes the whole control to UI Automation as a text element that disappears while the
        /// control is not visible.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CustomTextBlockAutomationPeer(this);
        }

        /// <summary>
        /// Repeats the trim check once the control is loaded into the visual tree.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            CheckIfTextGotTrimmed();
        }
    }
}
