/*
 * Maps one row of the SQLite table Usagers to a bindable object holding a string GUID key, an int
 * UsagerId, Nom, Email, Hash, UpdateId, IsDirty and Action. Each setter writes its field only when
 * the value differs and then raises PropertyChanged with the property's name. OnPropertyChanged
 * shields the setter from handler failures by sending them to App.masterPage.SetStatusMessage.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace DaldaNor.Models
{   
    [SQLite.Table("Usagers")]
    public class Usager : INotifyPropertyChanged
    {
        

        public event PropertyChangedEventHandler PropertyChanged;

        string _UsagerGuid;
        /// <summary>
        /// UsagerGuid, a string, is the primary key. UsagerId has no key or unique attribute, so
        /// only the GUID is checked for duplicates on insert.
        /// </summary>
        [SQLite.PrimaryKey]
        public string UsagerGuid
        {
            get
            {
                return _UsagerGuid;

            }
            set
            {
                if (_UsagerGuid != value)
                {
                    _UsagerGuid = value;
                    OnPropertyChanged("UsagerGuid");
                }
            }
        }

        int _UsagerId;
        public int UsagerId
        {
            get
            {
                return _UsagerId;
            }
            set
            {
                if (_UsagerId != value)
                {
                    _UsagerId = value;
                    OnPropertyChanged("UsagerId");
                }
            }
        }

        string _Nom;
        /// <summary>
        /// Only Nom is given a declared size (100); Email and Hash have no length attribute.
        /// </summary>
        [SQLite.MaxLength(100)]
        public string Nom
        {
            get
            {
                return _Nom;
            }
            set
            {
                if (_Nom != value)
                {
                    _Nom = value;
                    OnPropertyChanged("Nom");
                }
            }
        }

        string _Email;
        public string Email
        {
            get
            {
                return _Email;
            }
            set
            {
                if (_Email != value)
                {
                    _Email = value;
                    OnPropertyChanged("Email");
                }
            }
        }

        string _Hash;
        /// <summary>
        /// Hash is stored and compared exactly as given; the class does not compute or check it.
        /// </summary>
        public string Hash
        {
            get
            {
                return _Hash;
            }
            set
            {
                if (_Hash != value)
                {
                    _Hash = value;
                    OnPropertyChanged("Hash");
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
                // IsDirty changes only when assigned directly, so editing Nom or Email leaves it
                // untouched.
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
        /// Every setter calls this after storing its value, passing its own property name as a
        /// literal.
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
            
            catch(Exception ex)
            {
                // Catching here means a throwing subscriber cannot make the setter fail; the error
                // goes to the master page's status message instead.
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
    }
}
