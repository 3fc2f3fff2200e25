/*
 * A bindable menu entry that pairs a page Type with a description and an icon path. Each setter
 * raises PropertyChanged only when the new value differs from the stored one. Failures during
 * construction or notification are sent to App.masterPage.SetStatusMessage.
 */
using System;
using System.ComponentModel;

namespace DaldaNor
{
  public class MasterPageGenericItem : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;
    private Type _PageType;
    private string _Description;
    private string _IconSource;

    public Type PageType
    {
      set
      {
        // A Type is compared with operator inequality, so assigning the same Type again raises
        // nothing.
        if (_PageType != value)
        {
          _PageType = value;
          OnPropertyChanged("PageType");
        }
      }
      get { return _PageType; }
    }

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

    public MasterPageGenericItem()
    {
    }

    public MasterPageGenericItem(Type tPageType, string strDescription, string strIconSource)
    {
      try
      {
        // _PageType is written straight to the field, while Description and IconSource go through
        // their setters. No handler can be attached while the constructor runs, so none of the
        // three raises a notification anyone sees.
        _PageType = tPageType;
        Description = strDescription;
        IconSource = strIconSource;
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
