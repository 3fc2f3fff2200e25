/*
 * Holds one work-site row for SQLite-net, keyed by the text ChantierGuid, with an int ChantierId,
 * a description, two float positions and the UpdateId, IsDirty and Action fields. Each setter
 * stores the value and raises PropertyChanged only when the value differs, so bound views refresh
 * without repeated events. Any exception a handler throws is passed to the app's status message
 * and does not reach the code that set the property.
 */
using System;
using System.ComponentModel;

namespace DaldaNor.Models
{
    /// <summary>
    /// Stored in the Chantiers table: a work site placed on a map.
    /// </summary>
    [SQLite.Table("Chantiers")]
    public class Chantier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        string _ChantierGuid;
        /// <summary>
        /// Being text and not auto-numbered, the key gets its value from the code that creates the
        /// record, and inserting a repeated key fails.
        /// </summary>
        [SQLite.PrimaryKey]
        public string ChantierGuid
        {
            get
            {
                return _ChantierGuid;
            }
            set
            {
                // String != compares contents, so assigning equal text, or null over null, raises
                // nothing.
                if (_ChantierGuid != value)
                {
                    _ChantierGuid = value;
                    OnPropertyChanged("ChantierGuid");
                }
            }
        }

        int _ChantierId;
        public int ChantierId
        {
            get
            {
                return _ChantierId;
            }
            set
            {
                if (_ChantierId != value)
                {
                    _ChantierId = value;
                    OnPropertyChanged("ChantierId");
                }
            }
        }

        string _Description;
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                if (_Description != value)
                {
                    _Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        float _PositionTop;
        public float PositionTop
        {
            get
            {
                return _PositionTop;
            }
            set
            {
                // Floats are compared exactly, so any different value, however small, raises the
                // event.
                if (_PositionTop != value)
                {
                    _PositionTop = value;
                    OnPropertyChanged("PositionTop");
                }
            }
        }

        float _PositionLeft;
        public float PositionLeft
        {
            get
            {
                return _PositionLeft;
            }
            set
            {
                if (_PositionLeft != value)
                {
                    _PositionLeft = value;
                    OnPropertyChanged("PositionLeft");
                }
            }
        }

        int _UpdateId;
        public int UpdateId
        {
            get
            {
                return _UpdateId;
            }
            set
            {
                if (_UpdateId != value)
                {
                    _UpdateId = value;
                    OnPropertyChanged("UpdateId");
                }
            }
        }

        bool _IsDirty;
        public bool IsDirty
        {
            get
            {
                return _IsDirty;
            }
            set
            {
                if (_IsDirty != value)
                {
                    _IsDirty = value;
                    OnPropertyChanged("IsDirty");
                }
            }
        }

        string _Action;
        public string Action
        {
            get
            {
                return _Action;
            }
            set
            {
                if (_Action != value)
                {
                    _Action = value;
                    OnPropertyChanged("Action");
                }
            }
        }

        /// <summary>
        /// Being virtual, this can be overridden. The null check skips raising the event when
        /// nobody has subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            catch (Exception ex)
            {
                // By the time a handler fails, the new value is already stored. The error goes to
                // App.masterPage.SetStatusMessage and the setter returns normally.
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
    }
}
