/*
 * Holds one level row for SQLite-net: its int key, description, Code, the Properties JSON text and
 * UpdateId. Setters raise PropertyChanged only on a real change. A handler's exception is shown
 * through the app's status message and does not reach the setter's caller.
 */
using System;
using System.ComponentModel;

namespace DaldaNor.Models
{
    /// <summary>
    /// Stored in the Niveaux table: a level, whose map is the file {Code}.jpg.
    /// </summary>
    [SQLite.Table("Niveaux")]
    public class Niveau : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        int _NiveauId;
        /// <summary>
        /// The primary key has no auto-increment, so NiveauId must be set by the code that creates
        /// the row, and inserting two levels with the same id fails.
        /// </summary>
        [SQLite.PrimaryKey]
        public int NiveauId
        {
            get
            {
                return _NiveauId;
            }
            set
            {
                if (_NiveauId != value)
                {
                    _NiveauId = value;
                    OnPropertyChanged("NiveauId");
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

        string _Code;
        public string Code
        {
            get
            {
                return _Code;
            }
            set
            {
                // Strings are compared with !=, so case counts: changing only the letter case of
                // Code raises PropertyChanged.
                if (_Code != value)
                {
                    _Code = value;
                    OnPropertyChanged("Code");
                }
            }
        }

        /// <summary>
        /// A JSON object of string values (DisplayOrder, Display) read by App.GetExtendedProperties.
        /// </summary>
        string _Properties;
        public string Properties
        {
            get
            {
                return _Properties;
            }
            set
            {
                // Only the whole string is compared here. The JSON inside is neither parsed nor
                // checked.
                if (_Properties != value)
                {
                    _Properties = value;
                    OnPropertyChanged("Properties");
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
                // The value is already stored when a handler fails, and the failure goes to
                // App.masterPage.SetStatusMessage.
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
    }
}
