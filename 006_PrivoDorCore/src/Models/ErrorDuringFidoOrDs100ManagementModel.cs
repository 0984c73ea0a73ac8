/*
 * Holds the bindable state of an error dialog: a visibility flag, an OK button command, a heading,
 * a body text and a button caption. Each property setter stores its value and then raises
 * PropertyChanged with the property's name, so bound views refresh. The constructor fills the
 * heading and button caption from localized resources. The body text and the command stay null
 * until a caller assigns them.
 */
using MvvmCross.Commands;
using PrivoDor.Core.Lang;
using System;
using System.ComponentModel;

namespace PrivoDor.Core.Models
{
    public class ErrorDuringFidoOrDs100ManagementModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Backing fields, written only through their property setters so that every change is
        /// announced.
        /// </summary>
        private bool _errorDuringFidoOrDs100ManageDialogVisible;
        private IMvxCommand _errorDuringFidoOrDs100ManageDialogOkayBtnCommand;
        private string _errorDuringFidoOrDs100ManageDialogHeading;
        private string _errorDuringFidoOrDs100ManageDialogTextPartA;
        private string _errorDuringFidoOrDs100ManageDialogOkayBtnText;


        /// <summary>
        /// Every assignment raises PropertyChanged, even when the new value equals the old one, so
        /// repeated writes of false still notify bound views.
        /// </summary>
        public bool ErrorDuringFidoOrDs100ManageDialogVisible
        {
            get => _errorDuringFidoOrDs100ManageDialogVisible;
            set
            {
                _errorDuringFidoOrDs100ManageDialogVisible = value;
                OnPropertyChanged(nameof(ErrorDuringFidoOrDs100ManageDialogVisible));
            }
        }

        /// <summary>
        /// The command starts null because neither the constructor nor any other code here assigns
        /// it, so the owner must set it.
        /// </summary>
        public IMvxCommand ErrorDuringFidoOrDs100ManageDialogOkayBtnCommand
        {
            get => _errorDuringFidoOrDs100ManageDialogOkayBtnCommand;
            set
            {
                _errorDuringFidoOrDs100ManageDialogOkayBtnCommand = value;
                OnPropertyChanged(nameof(ErrorDuringFidoOrDs100ManageDialogOkayBtnCommand));
            }
        }

        public string ErrorDuringFidoOrDs100ManageDialogHeading
        {
            get => _errorDuringFidoOrDs100ManageDialogHeading;
            set
            {
                _errorDuringFidoOrDs100ManageDialogHeading = value;
                OnPropertyChanged(nameof(ErrorDuringFidoOrDs100ManageDialogHeading));
            }
        }

        /// <summary>
        /// Unlike the heading and button caption, this message has no default and is null until
        /// assigned.
        /// </summary>
        public string ErrorDuringFidoOrDs100ManageDialogTextPartA
        {
            get => _errorDuringFidoOrDs100ManageDialogTextPartA;
            set
            {
                _errorDuringFidoOrDs100ManageDialogTextPartA = value;
                OnPropertyChanged(nameof(ErrorDuringFidoOrDs100ManageDialogTextPartA));
            }
        }

        public string ErrorDuringFidoOrDs100ManageDialogOkayBtnText
        {
            get => _errorDuringFidoOrDs100ManageDialogOkayBtnText;
            set
            {
                _errorDuringFidoOrDs100ManageDialogOkayBtnText = value;
                OnPropertyChanged(nameof(ErrorDuringFidoOrDs100ManageDialogOkayBtnText));
            }
        }

        #region Implement INotifyPropertyChanged interface

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The null-conditional reads the event once, so raising with no subscribers does
            // nothing and cannot throw.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public ErrorDuringFidoOrDs100ManagementModel()
        {
            // These setters do raise PropertyChanged, but no handler can be attached yet, so the
            // notifications reach nobody.
            ErrorDuringFidoOrDs100ManageDialogHeading = Resources.ErrorDialogHeader;
            ErrorDuringFidoOrDs100ManageDialogOkayBtnText = Resources.OK_Btn_Text;
        }

        /// <summary>
        /// The finalizer only nulls the three text fields through their setters, after detaching
        /// the handlers, so no PropertyChanged is raised here on the finalizer thread.
        /// </summary>
        ~ErrorDuringFidoOrDs100ManagementModel()
        {
            PropertyChanged = null;
            ErrorDuringFidoOrDs100ManageDialogHeading = null;
            ErrorDuringFidoOrDs100ManageDialogTextPartA = null;
            ErrorDuringFidoOrDs100ManageDialogOkayBtnText = null;
        }
        private void CloseErrorDialog()
        {
            ErrorDuringFidoOrDs100ManageDialogVisible = false;
        }
        public void Dispose()
        {
        }
    }
}
