/*
 * Attached behavior that moves a TextBox caret to the end of its text each time the box gets
 * focus, so typing continues after the existing content.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;


namespace PrivoDor.CustomControls
{
    /// <summary>
    /// Puts the caret to the end of TextBoxes. Needs to be set as attached behavior from XAML
    /// </summary>
    internal class CaretIndexTextBoxBehavior : Behavior<UIElement>
    {
        private TextBox _textBox;

        protected override void OnAttached()
        {
            base.OnAttached();

            this._textBox = this.AssociatedObject as TextBox;
            // Attached to anything other than a TextBox, the behavior stays inert, and OnDetaching
            // then has nothing to unhook.
            if (this._textBox == null)
            {
                return;
            }

            this._textBox.GotFocus += TextBoxGotFocus;
        }

        protected override void OnDetaching()
        {
            if (this._textBox == null)
            {
                return;
            }

            this._textBox.GotFocus -= TextBoxGotFocus;
            base.OnDetaching();
        }

        private void TextBoxGotFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            // Example: with text "1234" the caret is placed at index 4, after the last character.
            this._textBox.CaretIndex = this._textBox.Text.Length;
        }
    }
}
