/*
 * Maps a row of the SQLite table SousTypeChantiers, keyed by a string GUID, to an object that
 * raises PropertyChanged when its SousTypeChantierId, Description, UpdateId, IsDirty or Action
 * changes. Setters store only differing values and then notify through OnPropertyChanged, which
 * reports handler exceptions to the master page instead of throwing them.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace DaldaNor.Models
{
    [SQLite.Table("SousTypeChantiers")]
    public class SousTypeChantier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        string _SousTypeChantierGuid;
        /// <summary>
        /// The text GUID, not SousTypeChantierId, is the primary key, so the int id carries no
        /// uniqueness here and a duplicate GUID is rejected on insert.
        /// </summary>
        [SQLite.PrimaryKey]
        public string SousTypeChantierGuid
        {
            get
            {
                return _SousTypeChantierGuid;

            }
            set
            {
                if (_SousTypeChantierGuid != value)
                {
                    _SousTypeChantierGuid = value;
                    OnPropertyChanged("SousTypeChantierGuid");
                }
            }
        }

        int _SousTypeChantierId;
        public int SousTypeChantierId
        {
            get
            {
                return _SousTypeChantierId;
            }
            set
            {
                if (_SousTypeChantierId != value)
                {
                    _SousTypeChantierId = value;
                    OnPropertyChanged("SousTypeChantierId");
                }
            }
        }

        string _Description;
        /// <summary>
        /// The column is declared with a size of 100.
        /// </summary>
        [SQLite.MaxLength(100)]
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
                // IsDirty and Action are ordinary stored columns that this class never sets, so
                // the code that edits an entity must flag it.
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
                // Exceptions from handlers end here, after the field has already changed, so the
                // assignment is never rolled back.
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }

        }
    }

}
