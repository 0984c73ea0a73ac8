namespace PrivoDor.Core.Models
{
  /// <summary>
  /// This class contains Data info for Software Token Credentials 
  /// </summary>
  public class SoftwareTokenCredData : System.ComponentModel.INotifyPropertyChanged
  {
    /// <summary>
    /// The two automation-name fields hold fixed labels set at construction, not user data.
    /// </summary>
    private string _credentialAutomationName;
    private string _credentialSerialNumberAutomationName;
    private string _credentialAutomationCounter;
    private string _credentialName;
    private string _credentialSerialNumber;

    /// <summary>
    /// This property is used to get and set the  Credential Automation name 
    /// </summary>
    public string CredentialAutomationName
    {
      get { return _credentialAutomationName; }
      set
      {
        _credentialAutomationName = value;
        OnPropertyChanged("CredentialAutomationName");

      }
    }

    /// <summary>
    /// This property is used to get and set the  Credential Serial number of Automation.
    /// </summary>
    public string CredentialSerialNumberAutomationName
    {
      get { return _credentialSerialNumberAutomationName; }
      set
      {
        _credentialSerialNumberAutomationName = value;
        OnPropertyChanged("CredentialSerialNumberAutomationName");

      }
    }

    /// <summary>
    /// This property is used to get and set the  Credential Automation Counter
    /// </summary>
    public string CredentialAutomationCounter
    {
      get { return _credentialAutomationCounter; }
      set
      {
        _credentialAutomationCounter = value;
        OnPropertyChanged("CredentialAutomationCounter");

      }
    }

    /// <summary>
    /// This property is used to get and set the credentials name
    /// </summary>
    public string CredentialName
    {
      get { return _credentialName; }
      set
      {
        _credentialName = value;
        OnPropertyChanged("CredentialName");

      }
    }

    /// <summary>
    /// This property is used to get and set the credential serial number
    /// </summary>
    public string CredentialSerialNumber
    {
      get { return _credentialSerialNumber; }
      set
      {
        _credentialSerialNumber = value;
        OnPropertyChanged("CredentialSerialNumber");

      }
    }
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
    public SoftwareTokenCredData()
    {
      LoadAllStringsAtStart();
    }
    /// <summary>
    /// The finalizer detaches the handlers, then clears the automation names by calling the
    /// setters, so no PropertyChanged is raised from the finalizer thread.
    /// </summary>
    ~SoftwareTokenCredData() {
      PropertyChanged = null;
      RemoveRefToAllStrings();
     }
    /// <summary>
    /// Called from the constructor, so PropertyChanged is still null here and no handler sees these
    /// first values.
    /// </summary>
    public void LoadAllStringsAtStart()
    {
      // Each label matches the name of the property it describes, e.g. "CredentialName" for
      // CredentialName.
      CredentialAutomationName = "CredentialName";
      CredentialSerialNumberAutomationName = "CredentialSerialNumber";
    }
    public void RemoveRefToAllStrings()
    {
      CredentialAutomationName = null;
      CredentialSerialNumberAutomationName = null;
    }
  }
}
