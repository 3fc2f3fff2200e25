/*
 * Holds the list of Usager objects a view binds to and announces when that whole list is replaced.
 * Any exception raised while creating the list or notifying is passed to
 * App.masterPage.SetStatusMessage instead of being thrown.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DaldaNor.Models;

namespace DaldaNor
{
  public class AllUsagersViewModel : INotifyPropertyChanged
  {
    private ObservableCollection<Usager> usagerListObservable;

    public event PropertyChangedEventHandler PropertyChanged;

    public ObservableCollection<Usager> UsagerListObservable
    {
      get
      {
        return usagerListObservable;
      }
      set
      {
        // There is no equality check here, so every assignment raises a notification, even one
        // that assigns the same instance. Item additions and removals are announced by the
        // ObservableCollection itself, not by this setter.
        usagerListObservable = value;
        OnPropertyChanged("UsagerListObservable");
      }
    }

    public AllUsagersViewModel()
    {
      try
      {
        usagerListObservable = new ObservableCollection<Usager>();
      }
      catch (System.Exception e)
      {
        App.masterPage.SetStatusMessage(e.Message, true, e);
      }
    }

    protected virtual void OnPropertyChanged(string propertyName)
    {
      try
      {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
      catch (System.Exception e)
      {
        App.masterPage.SetStatusMessage(e.Message, true, e);
      }
    }
  }
}
