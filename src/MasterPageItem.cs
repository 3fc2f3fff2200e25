/*
 * A bindable navigation entry with a title, a main icon, a second icon that has its own colour and
 * visibility, and a target Type. Each setter compares the new value with its field and raises
 * PropertyChanged with the property's name only when the value really changes, so bound views
 * refresh once for each change. Exceptions from construction or from change handlers are sent to
 * App.masterPage.SetStatusMessage.
 */
using System;
using System.ComponentModel;

namespace DaldaNor
{
  public class MasterPageItem : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;
    private string _Title;
    private string _IconSource;
    private string _SecondIconSource;
    private Xamarin.Forms.Color _SecondIconColor;
    private bool _SecondIconVisible;
    private Type _TargetType;
    public string Title
    {
      set
      {
        if (_Title != value)
        {
          _Title = value;
          OnPropertyChanged("Title");
        }
      }
      get { return _Title; }
    }

    public Xamarin.Forms.Color SecondIconColor
    {
      set
      {
        // Xamarin.Forms.Color is a value type, so this compares component values. Assigning an
        // equal colour that came from a different source raises nothing.
        if (_SecondIconColor != value)
        {
          _SecondIconColor = value;
          OnPropertyChanged("SecondIconColor");
        }
      }
      get { return _SecondIconColor; }
    }

    public bool SecondIconVisible
    {
      set
      {
        if (_SecondIconVisible != value)
        {
          _SecondIconVisible = value;
          OnPropertyChanged("SecondIconVisible");
        }
      }
      get { return _SecondIconVisible; }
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

    public string SecondIconSource
    {
      set
      {
        if (_SecondIconSource != value)
        {
          _SecondIconSource = value;
          OnPropertyChanged("SecondIconSource");
        }
      }
      get { return _SecondIconSource; }
    }


    public Type TargetType
    {
      set
      {
        if (_TargetType != value)
        {
          _TargetType = value;
          OnPropertyChanged("TargetType");
        }
      }
      get { return _TargetType; }
    }

    public MasterPageItem()
    {
    }

    public MasterPageItem(string title, string iconsource, string secondisconsource, Type targettype, Xamarin.Forms.Color secondiconcolor, bool secondiconvisible)
    {
      try
      {
        // The constructor writes the backing fields directly, so no PropertyChanged fires and the
        // values are already in place before any view subscribes.
        _Title = title;
        _IconSource = iconsource;
        _SecondIconSource = secondisconsource;
        _SecondIconColor = secondiconcolor;
        _SecondIconVisible = secondiconvisible;
        _TargetType = targettype;
      }
      catch (Exception e)
      {
        App.masterPage.SetStatusMessage(e.Message, true, e);
      }
    }

    /// <summary>
    /// The names passed here must match the public property names exactly; otherwise a binding that
    /// listens for that property will not refresh.
    /// </summary>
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
