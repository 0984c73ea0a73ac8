/*
 * Takes a digit-only PIN in a PasswordBox (softwaterTokenPIN) and keeps it in the SecureString
 * property SoftwareTokenPIN for binding. Two eye buttons switch between that masked box and a
 * plain TextBox (softwareTokenPINTextBox), and the text box's content is always copied into the
 * PasswordBox, so the PasswordChanged handler updates the property in both modes. The
 * _isPasswordChanging flag keeps changes made by the user from being written back into the box.
 * While the mouse is pressed inside the text box, drag and drop on the nearest ancestor ListView
 * is turned off, and it is turned on again when the mouse leaves.
 */
using System;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using PrivoDor.Core.Models;
using PrivoDor.Core.Utilities;

namespace PrivoDor.CustomControls.PasswordBoxControl
{
    /// <summary>
    /// Interaction logic for SoftwareTokenPINControl.xaml
    /// </summary>
    public partial class SoftwareTokenPINControl : UserControl
    {
        public SoftwareTokenPINControl()
        {
            this.InitializeComponent();
            IsVisibleChanged += SoftwareTokenPINControl_IsVisibleChanged;
        }

        /// <summary>
        /// After the model's re-enter flag is set, the next time the control is shown it clears the
        /// flag and returns to masked mode, so this happens once per click.
        /// </summary>
        private void SoftwareTokenPINControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                var dataContext = DataContext as MfaAuthenticatorModel;
                if (dataContext != null)
                {
                    if (dataContext.IsReEnterPinBtnClicked)
                    {
                        dataContext.IsReEnterPinBtnClicked = false;
                        // The focus call is queued so that it runs after the visibility changes
                        // below have been applied and laid out.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, () => softwaterTokenPIN.Focus());
                        softwareTokenPINTextBox.Visibility = Visibility.Collapsed;
                        softwaterTokenPIN.Visibility = Visibility.Visible;
                        EyeIconButtonClosed.Visibility = Visibility.Visible;
                        EyeIconButton.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        public static readonly DependencyProperty SoftwareTokenPINProperty =
            DependencyProperty.Register("SoftwareTokenPIN", typeof(SecureString), typeof(SoftwareTokenPINControl), new PropertyMetadata(null, SoftwareTokencodePINPropertyChanged));

        public SecureString SoftwareTokenPIN
        {
            get { return (SecureString)GetValue(SoftwareTokenPINProperty); }
            set { SetValue(SoftwareTokenPINProperty, value); }
        }

        /// <summary>
        /// This is true only while PasswordChanged writes SoftwareTokenPIN, so that the property
        /// callback does not assign Password back into the box that raised the change.
        /// </summary>
        private bool _isPasswordChanging = false;


        private static void SoftwareTokencodePINPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            SoftwareTokenPINControl passwordBoxControl = d as SoftwareTokenPINControl;
            if (passwordBoxControl is not null)
                passwordBoxControl.UpdatePassword();

        }

        /// <summary>
        /// Only changes that come from outside the control reach the box. A null value leaves the
        /// current Password unchanged rather than clearing it.
        /// </summary>
        private void UpdatePassword()
        {
            if (!_isPasswordChanging)
            {
                if (SoftwareTokenPIN is not null)
                {
                    if (SoftwareTokenPIN is null)
                        return;
                    // PasswordBox accepts only a plain string for assignment, so the SecureString
                    // is converted first.
                    softwaterTokenPIN.Password = Core.Utilities.StringUtils.SecureStringToString(SoftwareTokenPIN);
                }
            }
        }
        private void softwaterTokenPIN_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _isPasswordChanging = true;
            SoftwareTokenPIN = softwaterTokenPIN.SecurePassword;
            _isPasswordChanging = false;
        }

        private void softwaterTokenPIN_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // A typed character is blocked unless the regex finds a digit in it. For example, "5"
            // passes and "a" is dropped.
            Regex regex = new Regex("[0-9]+");

            if (!regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Paste is enabled only when all of the clipboard text is digits. For example, "1234" is
        /// allowed and "12-34" is not. When the clipboard holds no text, the event is left
        /// unhandled.
        /// </summary>
        private void CommandBinding_CanExecutePaste(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Clipboard.ContainsText(TextDataFormat.Text))
            {
                if (Clipboard.GetText(TextDataFormat.Text).All(Char.IsDigit))
                {
                    e.CanExecute = true;
                    e.Handled = true;
                }
                else
                {
                    e.CanExecute = false;
                    e.Handled = true;
                }
            }

        }
        /// <summary>
        /// Copying into the PasswordBox raises PasswordChanged, which keeps SoftwareTokenPIN
        /// current while the PIN is shown as plain text.
        /// </summary>
        private void softwareTokenPINTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            softwaterTokenPIN.Password = softwareTokenPINTextBox.Text;
        }

        /// <summary>
        /// Returns to masked mode, carrying over whatever was typed in the plain text box.
        /// </summary>
        private void EyeIconButton_Click(object sender, RoutedEventArgs e)
        {
            EyeIconButtonClosed.Visibility = Visibility.Visible;
            EyeIconButton.Visibility = Visibility.Collapsed;
            softwaterTokenPIN.Visibility = Visibility.Visible;
            softwareTokenPINTextBox.Visibility = Visibility.Collapsed;
            softwaterTokenPIN.Password = softwareTokenPINTextBox.Text;
            softwaterTokenPIN.Focus();
        }


        /// <summary>
        /// Shows the PIN. Filling the text box raises TextChanged, which writes the same value back
        /// into the PasswordBox.
        /// </summary>
        private void EyeIconButtonClosed_Click(object sender, RoutedEventArgs e)
        {
            EyeIconButtonClosed.Visibility = Visibility.Collapsed;
            EyeIconButton.Visibility = Visibility.Visible;
            softwaterTokenPIN.Visibility = Visibility.Collapsed;
            softwareTokenPINTextBox.Visibility = Visibility.Visible;
            softwareTokenPINTextBox.Text = softwaterTokenPIN.Password;
            softwareTokenPINTextBox.Focus();
        }

        private void softwareTokenPINTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[0-9]+");

            if (!regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Copy, cut and paste are blocked in the plain text box.
        /// </summary>
        private void softwareTokenPINTextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Stops the list from treating a press-and-drag in the text box as a drag-and-drop of the
        /// list. Any exception from the lookup or the drag-drop calls is ignored, and the flags are
        /// left as they were.
        /// </summary>
        private void softwareTokenPINTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TextBox textBox = sender as TextBox;
                if (textBox is not null)
                {
                    var ancestorList = FrameworkHelper.GetAncestorOfType<ListView>(textBox);
                    GongSolutions.Wpf.DragDrop.DragDrop.SetIsDragSource(ancestorList, false);
                    GongSolutions.Wpf.DragDrop.DragDrop.SetIsDropTarget(ancestorList, false);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Turns drag and drop back on for the ancestor list once the pointer leaves the text box.
        /// </summary>
        private void softwareTokenPINTextBox_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                TextBox textBox = sender as TextBox;
                if (textBox is not null)
                {
                    var ancestorList = FrameworkHelper.GetAncestorOfType<ListView>(textBox);
                    GongSolutions.Wpf.DragDrop.DragDrop.SetIsDragSource(ancestorList, true);
                    GongSolutions.Wpf.DragDrop.DragDrop.SetIsDropTarget(ancestorList, true);
                }
            }
            catch (Exception)
            { }
        }

    }
}
