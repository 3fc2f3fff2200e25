/*
 * Maps one row of TypeChantiers, keyed by a string GUID, to an object that notifies listeners on
 * each real change to its TypeChantierId, Description, UpdateId, IsDirty and Action columns. It
 * has the same shape as SousTypeChantier, but neither class refers to the other. Every setter
 * compares, stores and then calls OnPropertyChanged, which catches handler exceptions and reports
 * them to the master page.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace DaldaNor.Models
{
    [SQLite.Table("TypeChantiers")]
    public class TypeChantier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        string _TypeChantierGuid;
        /// <summary>
        /// The primary key is the text GUID. TypeChantierId is a plain int column with no unique
        /// attribute, so its values may repeat.
        /// </summary>
        [SQLite.PrimaryKey]
        public string TypeChantierGuid
        {
            get
            {
                return _TypeChantierGuid;

            }
            set
            {
                // Strings compare by content, so assigning the same GUID text again raises no
                // event.
                if (_TypeChantierGuid != value)
                {
                    _TypeChantierGuid = value;
                    OnPropertyChanged("TypeChantierGuid");
                }
            }
        }

        int _TypeChantierId;
        public int TypeChantierId
        {
            get
            {
                return _TypeChantierId;
            }
            set
            {
                if (_TypeChantierId != value)
                {
                    _TypeChantierId = value;
                    OnPropertyChanged("TypeChantierId");
                }
            }
        }

        string _Description;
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
                // A bool raises an event only when it flips between true and false; setting
                // IsDirty to its current value is silent.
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
        /// Protected and virtual, so a subclass can react to every column change in one place.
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
                // The message, a flag and the exception itself go to the master page's status
                // area, after the property change has already taken effect.
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
    }
}
