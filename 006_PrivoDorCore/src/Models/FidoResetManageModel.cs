using MvvmCross.Commands;
using PrivoDor.Logging;
using System;
using System.ComponentModel;

namespace PrivoDor.Core.Models
{
    /// <summary>
    /// Bindable state for the error dialog shown when a security-key reset fails. Each property
    /// setter raises PropertyChanged on every assignment, even when the value is unchanged.
    /// </summary>
    public class FidoResetManageModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Holds the value to show or hide the Fido Reset Error pop-up
        /// </summary>
        private bool _isResetFidoError;

        /// <summary>
        /// Holds the Heading string of the Fido ResetError dialog
        /// </summary>
        private string _resetFidoErrorHeading;

        /// <summary>
        /// Holds the first paragraph content of the Fido ResetError dialog
        /// </summary>
        private string _resetFidoErrorContent1;

        /// <summary>
        /// Holds the Ok button text of the Fido ResetError dialog
        /// </summary>
        private string _resetFidoErrorBtnText;

        /// <summary>
        /// Holds the value to show or hide the Focusing on Ok button of the FidoReset Error pop-up 
        /// </summary>
        private bool _isOkButtonFocusResetFailed;

        /// <summary>
        /// Holds the value of the command for the Ok button to handle Reset Error dialog from the viewmodel
        /// </summary>
        private IMvxCommand _resetFidoErrorOkBtnCommand;

        /// <summary>
        /// Holds logger implementation information
        /// </summary>
        private IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();

        private static object _syncLock = new object();

        #region Constructor

        public FidoResetManageModel()
        {
            // Strings are assigned through the properties, but no handler can be attached yet
            // during construction, so no notification reaches the interface here.
            LoadAllStrings();
        }

        /// <summary>
        /// The finalizer runs on the finalizer thread, so subscribers are detached before the strings
        /// are cleared and no change notification is raised here.
        /// </summary>
        ~FidoResetManageModel()
        {
            // Clears the three strings through their properties after detaching all handlers, so no
            // PropertyChanged is raised.
            PropertyChanged = null;
            RemoveReferencesToStrings();
        }

        #endregion Constructor

        #region InotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The event is null when nothing is bound, and raising it then would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion InotifyPropertyChanged Implementation

        #region Assign Strings

        /// <summary>
        /// This method will assign the values for the Strings to be used in UI
        /// </summary>
        private void LoadAllStrings()
        {
            ResetFidoErrorHeading = Lang.Resources.FidoResetErrorDialogHeader;
            ResetFidoErrorContent1 = Lang.Resources.FidoResetUnsuccessDialogText;
            ResetFidoErrorBtnText = Lang.Resources.OK_Btn_Text;            
        }
        #endregion

        #region Unassign Strings

        /// <summary>
        /// This method will Unassign the values for the Strings once its assigned to the UI elements
        /// </summary>
        private void RemoveReferencesToStrings()
        {            
            ResetFidoErrorHeading = null;
            ResetFidoErrorContent1 = null;
            ResetFidoErrorBtnText = null;
        }
        #endregion

        #region Dispose Implementation

        /// <summary>
        /// Holds no resources, so the call has no effect and does not suppress the finalizer, which
        /// still clears the strings.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion Dispose Implementation

        #region Callback Methods

        /// <summary>
        /// This method will trigger the property changed in the view model when accessing the reset dialog pop-up in that
        /// </summary>
        public bool IsResetFidoError
        {
            get { return _isResetFidoError; }
            // Setting true shows the dialog through its binding, and setting false hides it.
            set
            {
                _isResetFidoError = value;
                OnPropertyChanged(nameof(IsResetFidoError));
            }
        }

        /// <summary>
        /// This  method will trigger the property changed in the view model when accessing the Reset Error dialog heading in that
        /// </summary>
        public string ResetFidoErrorHeading
        {
            get { return _resetFidoErrorHeading; }
            // A null value shows as empty text in the heading.
            set
            {
                _resetFidoErrorHeading = value;
                OnPropertyChanged(nameof(ResetFidoErrorHeading));
            }
        }

        /// <summary>
        /// This method will trigger the property changed in the view model when accessing the Reset Error dialog first paragraph contents in that
        /// </summary>
        public string ResetFidoErrorContent1
        {
            get { return _resetFidoErrorContent1; }
            set
            {
                _resetFidoErrorContent1 = value;
                OnPropertyChanged(nameof(ResetFidoErrorContent1));
            }
        }

        /// <summary>
        /// This method will trigger the property changed in the view model when accessing the Fido reset Error dialog Ok button text 
        /// </summary>
        public string ResetFidoErrorBtnText
        {
            get { return _resetFidoErrorBtnText; }
            set
            {
                _resetFidoErrorBtnText = value;
                OnPropertyChanged(nameof(ResetFidoErrorBtnText));
            }
        }


        /// <summary>
        /// This  method will trigger the property changed in the view model when accessing the Focus in the Ok button of the Reset Error Dialog content in that
        /// </summary>
        public bool IsOkButtonFocusResetFailed
        {
            get { return _isOkButtonFocusResetFailed; }
            // Paired with IsResetFidoError so the OK button gets focus when the dialog appears.
            set
            {
                _isOkButtonFocusResetFailed = value;
                OnPropertyChanged(nameof(IsOkButtonFocusResetFailed));
            }
        }

        /// <summary>
        /// Trigger the property changed in the view model while handling the Ok button command for Reset dialog
        /// </summary>
        public IMvxCommand ResetFidoErrorOkBtnCommand
        {
            get { return _resetFidoErrorOkBtnCommand; }
            // Assigned from outside the model, so the OK button has no action until a command is
            // set here.
            set
            {
                _resetFidoErrorOkBtnCommand = value;
                OnPropertyChanged(nameof(ResetFidoErrorOkBtnCommand)); ;
            }
        }

        #endregion
    }
}
