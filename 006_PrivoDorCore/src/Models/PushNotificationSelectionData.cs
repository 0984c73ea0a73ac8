/*
 * Holds one push-notification string for data binding: setting PushNotificationData stores the
 * value and raises PropertyChanged with that property's name. The constructor runs
 * LoadAllStringsAtStart and the finalizer runs RemoveRefToAllStrings.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PrivoDor.Core.Models
{
  public class PushNotificationSelectionData:INotifyPropertyChanged
  {
    private string _pushNotificationData;
    public string PushNotificationData
    {
      get { return _pushNotificationData; }
      set
      {
        _pushNotificationData = value;
        // The name passed must match the property name exactly, or bound views listening for it
        // will not refresh.
        OnPropertyChanged("PushNotificationData");

      }
    }
    
    public event PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    public PushNotificationSelectionData()
    {
      LoadAllStringsAtStart();
    }
    ~PushNotificationSelectionData()
    {
     RemoveRefToAllStrings();
    }
    public void LoadAllStringsAtStart()
    {
    }
    public void RemoveRefToAllStrings()
    {
    }
  }
}
