using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrivoDor.CustomControls.PasswordBoxControl
{
    /// <summary>
    /// The masked entry shared by the PIN and password controls of the dialogs: a PasswordBox whose
    /// entry is exposed as the SecureString Password, which binds two-way by default. Input is not
    /// filtered: the view models validate it and show the errors. Keyboard.Focus on the control
    /// moves the focus into the PasswordBox.
    /// </summary>
    public abstract class PasswordControlBase : UserControl
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register(nameof(Password), typeof(SecureString), typeof(PasswordControlBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PasswordPropertyChanged));

        private readonly PasswordBox _passwordBox = new PasswordBox();

        /// <summary>
        /// Set while the PasswordBox pushes its value into Password, so the change callback does not
        /// write the same value back into the box.
        /// </summary>
        private bool _isPasswordChanging = false;

        protected PasswordControlBase()
        {
            Focusable = true;
            IsTabStop = false;
            Content = _passwordBox;

            _passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
        }

        public SecureString Password
        {
            get { return (SecureString)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        /// <summary>
        /// A null value from the view model clears the entry.
        /// </summary>
        private static void PasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordControlBase control = d as PasswordControlBase;
            if (control is not null && !control._isPasswordChanging)
            {
                SecureString password = e.NewValue as SecureString;
                control._passwordBox.Password = password is null ? string.Empty : Core.Utilities.StringUtils.SecureStringToString(password);
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _isPasswordChanging = true;
            Password = _passwordBox.SecurePassword;
            _isPasswordChanging = false;
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (ReferenceEquals(e.NewFocus, this))
                _passwordBox.Focus();
        }
    }
}
