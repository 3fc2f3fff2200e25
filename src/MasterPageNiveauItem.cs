/*
 * A bindable level entry that carries a description, an icon, a file name, a numeric id, a display
 * order and a display flag. Every setter raises PropertyChanged only on an actual change, and the
 * notification name is the property name itself, including the lower-case fileName. Errors from
 * construction or from handlers are reported through App.masterPage.SetStatusMessage rather than
 * thrown.
 */
using System;
using System.ComponentModel;

namespace DaldaNor
{
  public class MasterPageNiveauItem : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;
    private string _Description;
    private string _IconSource;
    private string _fileName;
    private int _NiveauId;
    private int _DisplayOrder;
    private bool _Display;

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

    public string fileName
    {
      set
      {
        if (_fileName != value)
        {
          _fileName = value;
          // This string must stay spelled "fileName" to match the lower-case property; otherwise a
          // binding to it would never see the change.
          OnPropertyChanged("fileName");
        }
      }
      get { return _fileName; }
    }
    public int NiveauId
    {
      set
      {
        if (_NiveauId != value)
        {
          _NiveauId = value;
          OnPropertyChanged("NiveauId");
        }
      }
      get { return _NiveauId; }
    }

    public int DisplayOrder
    {
      set
      {
        if (_DisplayOrder != value)
        {
          _DisplayOrder = value;
          OnPropertyChanged("DisplayOrder");
        }
      }
      get { return _DisplayOrder; }
    }

    public bool Display
    {
      set
      {
        if (_Display != value)
        {
          _Display = value;
          OnPropertyChanged("Display");
        }
      }
      get { return _Display; }
    }


    public MasterPageNiveauItem()
    {
    }

    public MasterPageNiveauItem(string strDescription, string strIconSource, int intNiveauId, string strfileName, int displayorder, bool display)
    {
      try
      {
        // The constructor goes through the setters, so an id or order of 0, or a display flag of
        // false, equals the field's default and is skipped without a notification. Nothing is
        // subscribed yet, so the final state is the same either way.
        Description = strDescription;
        IconSource = strIconSource;
        fileName = strfileName;
        NiveauId = intNiveauId;
        DisplayOrder = displayorder;
        Display = display;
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
