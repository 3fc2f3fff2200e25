/*
 * A bindable selectable entry with two description texts, an icon path and a checked state that a
 * bound view can toggle. Setters raise PropertyChanged only when the value actually changes, so
 * setting IsChecked to its current value triggers no refresh. Exceptions are sent to
 * App.masterPage.SetStatusMessage.
 */
using System;
using System.ComponentModel;

namespace DaldaNor
{
  public class MasterPageTypeItem : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;
    private string _Description;
    private string _Description2;
    private string _IconSource;
    private bool _IsChecked;

    public string Description
    {
      set
      {
        if (_Description != value)
        {
          _Description = value;
          OnPropertyChanged("Description");
        }
      }
      get { return _Description; }
    }

    public string Description2
    {
      set
      {
        if (_Description2 != value)
        {
          _Description2 = value;
          OnPropertyChanged("Description2");
        }
      }
      get { return _Description2; }
    }


    public string IconSource
    {
      set
      {
        if (_IconSource != value)
        {
          _IconSource = value;
          OnPropertyChanged("IconSource");
        }
      }
      get { return _IconSource; }
    }

    public bool IsChecked
    {
      set
      {
        // If a two-way binding writes back the same value it just received, this check stops that
        // write from raising a second notification.
        if (_IsChecked != value)
        {
          _IsChecked = value;
          OnPropertyChanged("IsChecked");
        }
      }
      get { return _IsChecked; }
    }

    public MasterPageTypeItem()
    {
    }

    public MasterPageTypeItem(string strDescription, string strDescription2, string strIconSource, bool ischecked)
    {
      try
      {
        // All four values go through the setters, but with no subscriber yet their notifications
        // have no effect. An ischecked of false leaves the default untouched.
        Description = strDescription;
        Description2 = strDescription2;
        IconSource = strIconSource;
        IsChecked = ischecked;
      }
      catch (Exception e)
      {
        App.masterPage.SetStatusMessage(e.Message, true, e);
      }
    }

    protected virtual void OnPropertyChanged(string propertyName)
    {
      try
      {
        if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
      catch (Exception e)
      {
        App.masterPage.SetStatusMessage(e.Message, true, e);
      }
    }
  }
}
