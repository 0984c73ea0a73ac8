/*
 * Holds display strings for a DS100 authenticator as a bindable model that raises PropertyChanged
 * whenever one of its string properties is assigned. Construction fills only the two automation
 * names. The finalizer clears the event and then nulls those names again, through the same
 * setters.
 */
using System.ComponentModel;
using EVREREN.SecurID;

namespace PrivoDor.Core.Models;

public class Ds100AuthenticatorData : INotifyPropertyChanged
{
    private string _ds100DeviceAutomationName;
    public string Ds100DeviceAutomationName
    {
        get => _ds100DeviceAutomationName;
        // Every assignment raises PropertyChanged, even when the new value equals the old one;
        // each string property below follows this pattern.
        set
        {
            _ds100DeviceAutomationName = value;
            OnPropertyChanged(nameof(Ds100DeviceAutomationName));
        }
    }

    private string _ds100DeviceSerialNumberAutomationName;
    public string Ds100DeviceSerialNumberAutomationName
    {
        get => _ds100DeviceSerialNumberAutomationName;
        set
        {
            _ds100DeviceSerialNumberAutomationName = value;
            OnPropertyChanged(nameof(Ds100DeviceSerialNumberAutomationName));
        }
    }

    private string _ds100DeviceCount;
    public string Ds100DeviceCount
    {
        get => _ds100DeviceCount;
        set
        {
            _ds100DeviceCount = value;
            OnPropertyChanged(nameof(Ds100DeviceCount));
        }
    }

    /// <summary>
    /// A plain auto-property, so assigning it raises no PropertyChanged and bound views are not
    /// told of the change.
    /// </summary>
    public DS100Authenticator? DS100Authenticator { get; set; }

    private string _ds100FriendlyName;
    public string Ds100FriendlyName
    {
        get => _ds100FriendlyName;
        set
        {
            _ds100FriendlyName = value;
            OnPropertyChanged(nameof(Ds100FriendlyName));
        }
    }

    private string _ds100SerialNumber;
    public string Ds100SerialNumber
    {
        get => _ds100SerialNumber;
        set
        {
            _ds100SerialNumber = value;
            OnPropertyChanged(nameof(Ds100SerialNumber));
        }
    }

    private string _ds100NumberOfSlots;
    public string Ds100NumberOfSlots
    {
        get => _ds100NumberOfSlots;
        set
        {
            _ds100NumberOfSlots = value;
            OnPropertyChanged(nameof(Ds100NumberOfSlots));
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string propertyName)
    {
        // With no subscribers, including after the finalizer clears the event, this call does
        // nothing.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public Ds100AuthenticatorData()
    {
        // Only the two automation names get values here; friendly name, serial number, count and
        // slots stay null until assigned.
        LoadAllStringsAtStart();
    }

    ~Ds100AuthenticatorData()
    {
        // Finalizer runs on the finalizer thread, so handlers are detached before its setters
        // run there.
        PropertyChanged = null;
        // These null assignments still go through OnPropertyChanged, which does nothing because
        // the event was cleared above.
        RemoveRefToAllStrings();
    }

    /// <summary>
    /// Public, so it can be called again to restore both names after RemoveRefToAllStrings.
    /// </summary>
    public void LoadAllStringsAtStart()
    {
        Ds100DeviceAutomationName = "DeviceName";
        Ds100DeviceSerialNumberAutomationName = "DeviceSerialNumber";
    }

    public void RemoveRefToAllStrings()
    {
        Ds100DeviceAutomationName = null;
        Ds100DeviceSerialNumberAutomationName = null;
    }
}
