using Microsoft.Xaml.Behaviors;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;


namespace PrivoDor.CustomControls
{
    /// <summary>
    /// Puts the caret to the end of PasswordBoxes. Needs to be set as attached behavior from XAML
    /// </summary>
    internal class CaretIndexPasswordBoxBehavior : Behavior<UIElement>
    {
        private PasswordBox _passwordBox;

        protected override void OnAttached()
        {
            base.OnAttached();

            // If the attached element is not a PasswordBox, the behaviour stays inert and no
            // handler is hooked up.
            this._passwordBox = this.AssociatedObject as PasswordBox;
            if (this._passwordBox == null)
            {
                return;
            }

            this._passwordBox.GotFocus += TextBoxGotFocus;
        }

        protected override void OnDetaching()
        {
            // If attaching found no PasswordBox, then base.OnDetaching is skipped as well.
            if (this._passwordBox == null)
            {
                return;
            }

            this._passwordBox.GotFocus -= TextBoxGotFocus;
            base.OnDetaching();
        }

        private void TextBoxGotFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            // CAREFULL: Private members of PasswordBox are being accessed via reflection!
            // Beware, this could break :)

            // Select(Password.Length, 0) is used to set the caret to the end of the PasswordBox
            // The Select method of PasswordBox is "internal", so we manually use reflection here.
            // Parameters: int start, int length
            SetSelection(this._passwordBox, this._passwordBox.Password.Length, 0);
        }

        /// <summary>
        /// If the non-public Select method is not found, GetMethod returns null and the Invoke call
        /// throws a NullReferenceException.
        /// </summary>
        private void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            // For example, with a 6 character password the call is Select(6, 0), which puts an
            // empty selection, and so the caret, after the last character.
            passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
        }
    }
}
