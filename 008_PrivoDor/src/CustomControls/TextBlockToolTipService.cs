using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace PrivoDor.CustomControls
{
    /// <summary>
    /// A single-line TextBlock that cuts long text with an ellipsis and shows the full text as its
    /// tooltip, only while the text is cut.
    /// </summary>
    public class TextBlockToolTipService : TextBlock
    {
        public TextBlockToolTipService()
        {
            TextTrimming = TextTrimming.CharacterEllipsis;
            TextWrapping = TextWrapping.NoWrap;
            SetBinding(ToolTipProperty, new Binding(nameof(Text)) { Source = this });
        }

        /// <summary>
        /// The tooltip is suppressed when the whole text fits.
        /// </summary>
        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            base.OnToolTipOpening(e);
            if (!IsTextTrimmed())
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Compares the width of the text on one line with the width the block got.
        /// </summary>
        private bool IsTextTrimmed()
        {
            if (string.IsNullOrEmpty(Text))
                return false;

            Typeface typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            FormattedText formattedText = new FormattedText(
                Text,
                CultureInfo.CurrentCulture,
                FlowDirection,
                typeface,
                FontSize,
                Foreground,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            return formattedText.WidthIncludingTrailingWhitespace > ActualWidth - Padding.Left - Padding.Right;
        }
    }
}
