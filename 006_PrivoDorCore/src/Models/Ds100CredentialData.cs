/*
 * Holds one DS100 credential's values and three fixed UI-automation name strings as a bindable
 * object. Each string setter stores its value and raises PropertyChanged with the property's own
 * name, so a bound view refreshes. The constructor fills the automation names through
 * LoadAllStringsAtStart. The finalizer detaches handlers before RemoveRefToAllStrings sets those
 * names back to null.
 */
using System.ComponentModel;
using EVREREN.SecurID;

namespace PrivoDor.Core.Models
{
    public class Ds100CredentialData : INotifyPropertyChanged
    {
        private string _ds100CredentialIdAutomationName;
        public string Ds100CredentialIdAutomationName { get => _ds100CredentialIdAutomationName; set { _ds100CredentialIdAutomationName = value; OnPropertyChanged("Ds100CredentialIdAutomationName"); } }

        private string _ds100OrganizationIdAutomationName;
        public string Ds100OrganizationIdAutomationName { get => _ds100OrganizationIdAutomationName; set { _ds100OrganizationIdAutomationName = value; OnPropertyChanged("Ds100OrganizationIdAutomationName"); } }

        private string _ds100CredentialNameAutomationName;
        public string Ds100CredentialNameAutomationName { get => _ds100CredentialNameAutomationName; set { _ds100CredentialNameAutomationName = value; OnPropertyChanged("Ds100CredentialNameAutomationName"); } }

        /// <summary>
        /// Kept as text rather than a number, so a bound view shows it exactly as assigned and
        /// nothing here parses or checks it.
        /// </summary>
        private string _ds100CredentialIdCount;
        public string Ds100CredentialIdCount { get => _ds100CredentialIdCount; set { _ds100CredentialIdCount = value; OnPropertyChanged("Ds100CredentialIdCount"); } }

        /// <summary>
        /// Plain auto-property: unlike the string properties, assigning it raises no
        /// PropertyChanged, so a bound view does not see a replaced value.
        /// </summary>
        public HwOtpAuthMethod HwOtpAuthMethod { get; set; }

        private string _ds100CredentialId;
        public string Ds100CredentialId { get => _ds100CredentialId; set { _ds100CredentialId = value; OnPropertyChanged("Ds100CredentialId"); } }

        private string _ds100OrganizationId;
        public string Ds100OrganizationId { get => _ds100OrganizationId; set { _ds100OrganizationId = value; OnPropertyChanged("Ds100OrganizationId"); } }

        private string _ds100CredentialName;
        public string Ds100CredentialName { get => _ds100CredentialName; set { _ds100CredentialName = value; OnPropertyChanged("Ds100CredentialName"); } }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setters don't compare old and new values, so assigning an equal value still raises this;
        /// with no subscriber the null-conditional call does nothing.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Ds100CredentialData()
        {
            // Goes through the notifying setters, but no handler can be attached while the object
            // is still being constructed, so these assignments reach no view.
            LoadAllStringsAtStart();
        }

        /// <summary>
        /// Runs on the finalizer thread; PropertyChanged handlers are detached first, so none is
        /// invoked there, off the UI thread.
        /// </summary>
        ~Ds100CredentialData()
        {
            PropertyChanged = null;
            RemoveRefToAllStrings();
        }

        /// <summary>
        /// Public, so it can be called again after RemoveRefToAllStrings to restore the names; each
        /// call raises three PropertyChanged events.
        /// </summary>
        public void LoadAllStringsAtStart()
        {
            Ds100CredentialIdAutomationName = "CredentialId";
            Ds100OrganizationIdAutomationName = "OrganizationId";
            Ds100CredentialNameAutomationName = "CredentialName";
        }

        public void RemoveRefToAllStrings()
        {
            Ds100CredentialIdAutomationName = null;
            Ds100OrganizationIdAutomationName = null;
            Ds100CredentialNameAutomationName = null;
        }
    }
}
