using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PrivoDor.CustomControls.PasswordBoxControl
{
    /// <summary>
    /// The masked entry shared by the PIN and password controls of the dialogs: a PasswordBox with
    /// an eye button that shows the entry in a plain TextBox, as in SoftwareTokenPINControl. The
    /// entry is exposed as the SecureString Password, which binds two-way by default. Input is not
    /// filtered: the view models validate it and show the errors. Keyboard.Focus on the control
    /// moves the focus into the entry box.
    /// </summary>
    public abstract class PasswordControlBase : UserControl
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register(nameof(Password), typeof(SecureString), typeof(PasswordControlBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PasswordPropertyChanged));

        private readonly PasswordBox _passwordBox = new PasswordBox();
        private readonly TextBox _plainTextBox = new TextBox { Visibility = Visibility.Collapsed };
        private readonly Button _eyeButton = new Button { FontFamily = new FontFamily("Segoe MDL2 Assets"), Content = "\uE7B3" };

        /// <summary>
        /// Set while the PasswordBox pushes its value into Password, so the change callback does not
        /// write the same value back into the box.
        /// </summary>
        private bool _isPasswordChanging = false;

        protected PasswordControlBase()
        {
            Focusable = true;
            IsTabStop = false;

            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(_eyeButton, 1);
            grid.Children.Add(_passwordBox);
            grid.Children.Add(_plainTextBox);
            grid.Children.Add(_eyeButton);
            Content = grid;

            _passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
            _plainTextBox.TextChanged += PlainTextBox_TextChanged;
            // While the entry is shown in plain text, it never reaches the clipboard.
            CommandManager.AddPreviewExecutedHandler(_plainTextBox, PlainTextBox_PreviewExecuted);
            _eyeButton.Click += EyeButton_Click;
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

        private void PlainTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_plainTextBox.Visibility == Visibility.Visible)
                _passwordBox.Password = _plainTextBox.Text;
        }

        private void PlainTextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut)
                e.Handled = true;
        }

        /// <summary>
        /// Swaps between the masked box and the plain box, carrying the entry over.
        /// </summary>
        private void EyeButton_Click(object sender, RoutedEventArgs e)
        {
            if (_plainTextBox.Visibility == Visibility.Visible)
            {
                _passwordBox.Password = _plainTextBox.Text;
                _plainTextBox.Visibility = Visibility.Collapsed;
                _passwordBox.Visibility = Visibility.Visible;
                _eyeButton.Content = "\uE7B3";
                _passwordBox.Focus();
            }
            else
            {
                _plainTextBox.Text = _passwordBox.Password;
                _passwordBox.Visibility = Visibility.Collapsed;
                _plainTextBox.Visibility = Visibility.Visible;
                _eyeButton.Content = "\uED1A";
                _plainTextBox.Focus();
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (ReferenceEquals(e.NewFocus, this))
            {
                if (_plainTextBox.Visibility == Visibility.Visible)
                    _plainTextBox.Focus();
                else
                    _passwordBox.Focus();
            }
        }
    }
}
