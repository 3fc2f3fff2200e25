/*
 * Holds one plan row for SQLite-net. Through IPrintDocument it exposes NomFichier as the file name
 * that printing and viewing code reads. Besides its int key, it carries the name, creation date
 * and author as text, along with format, type, level and site fields, comments, two float
 * positions and UpdateId. Each setter saves the value and raises PropertyChanged only when it
 * changes. Any exception from a handler ends in the app's status message and does not reach the
 * setter's caller.
 */
using DaldaNor.Interfaces;
using System;
using System.ComponentModel;

namespace DaldaNor.Models
{
    /// <summary>
    /// Stored in the Plans table: one plan document of a level, with the file that PDFsPage shows.
    /// </summary>
    [SQLite.Table("Plans")]
    public class Plan : INotifyPropertyChanged, IPrintDocument
    {
        public event PropertyChangedEventHandler PropertyChanged;

        int _PlanId;
        /// <summary>
        /// There is no auto-increment: PlanId comes from the record's creator, and a repeated id
        /// makes an insert fail.
        /// </summary>
        [SQLite.PrimaryKey]
        public int PlanId
        {
            get
            {
                return _PlanId;
            }
            set
            {
                if (_PlanId != value)
                {
                    _PlanId = value;
                    // The event is raised with a literal name, which must match the property
                    // exactly for bindings to see the change.
                    OnPropertyChanged("PlanId");
                }
            }
        }

        string _Nom;
        /// <summary>
        /// The 250 limit becomes the column's declared size when SQLite-net creates the table.
        /// SQLite itself stores longer text without cutting it, and this setter does not check the
        /// length either.
        /// </summary>
        [SQLite.MaxLength(250)]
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

        string _NomFichier;
        /// <summary>
        /// This property satisfies IPrintDocument, so a Plan can be passed to code that works on
        /// any printable record.
        /// </summary>
        public string NomFichier
        {
            get
            {
                return _NomFichier;
            }
            set
            {
                if (_NomFichier != value)
                {
                    _NomFichier = value;
                    OnPropertyChanged("NomFichier");
                }
            }
        }

        string _DateCreation;
        /// <summary>
        /// Kept as text, so its format is whatever the writer supplies, and sorting on this column
        /// orders by characters, not by date.
        /// </summary>
        public string DateCreation
        {
            get
            {
                return _DateCreation;
            }
            set
            {
                if (_DateCreation != value)
                {
                    _DateCreation = value;
                    OnPropertyChanged("DateCreation");
                }
            }
        }

        string _Auteur;
        public string Auteur
        {
            get
            {
                return _Auteur;
            }
            set
            {
                if (_Auteur != value)
                {
                    _Auteur = value;
                    OnPropertyChanged("Auteur");
                }
            }
        }

        string _FormatPlan;
        public string FormatPlan
        {
            get
            {
                return _FormatPlan;
            }
            set
            {
                if (_FormatPlan != value)
                {
                    _FormatPlan = value;
                    OnPropertyChanged("FormatPlan");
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

        float _PositionLeft;
        public float PositionLeft
        {
            get
            {
                return _PositionLeft;
            }
            set
            {
                // Floats are compared exactly, so any different value, even a rounding difference,
                // counts as a change.
                if (_PositionLeft != value)
                {
                    _PositionLeft = value;
                    OnPropertyChanged("PositionLeft");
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
                if (_PositionTop != value)
                {
                    _PositionTop = value;
                    OnPropertyChanged("PositionTop");
                }
            }
        }

        int _NiveauId;
        /// <summary>
        /// The int NiveauId and the text Niveau are set separately; nothing in this class keeps
        /// them consistent with each other.
        /// </summary>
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

        string _TypePlan;
        public string TypePlan
        {
            get
            {
                return _TypePlan;
            }
            set
            {
                if (_TypePlan != value)
                {
                    _TypePlan = value;
                    OnPropertyChanged("TypePlan");
                }
            }
        }

        string _Niveau;
        public string Niveau
        {
            get
            {
                return _Niveau;
            }
            set
            {
                if (_Niveau != value)
                {
                    _Niveau = value;
                    OnPropertyChanged("Niveau");
                }
            }
        }

        string _Commentaires;
        public string Commentaires
        {
            get
            {
                return _Commentaires;
            }
            set
            {
                if (_Commentaires != value)
                {
                    _Commentaires = value;
                    OnPropertyChanged("Commentaires");
                }
            }
        }

        string _Chantier;
        /// <summary>
        /// Held as plain text, which this class does not check against any other record.
        /// </summary>
        public string Chantier
        {
            get
            {
                return _Chantier;
            }
            set
            {
                if (_Chantier != value)
                {
                    _Chantier = value;
                    OnPropertyChanged("Chantier");
                }
            }
        }

        string _TypeChantier;
        /// <summary>
        /// TypeChantier and SousTypeChantier are independent text fields; nothing here checks that
        /// one fits the other.
        /// </summary>
        public string TypeChantier
        {
            get
            {
                return _TypeChantier;
            }
            set
            {
                if (_TypeChantier != value)
                {
                    _TypeChantier = value;
                    OnPropertyChanged("TypeChantier");
                }
            }
        }

        string _SousTypeChantier;
        public string SousTypeChantier
        {
            get
            {
                return _SousTypeChantier;
            }
            set
            {
                if (_SousTypeChantier != value)
                {
                    _SousTypeChantier = value;
                    OnPropertyChanged("SousTypeChantier");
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
                // By the time a handler fails, the new value is stored. The error goes to
                // App.masterPage.SetStatusMessage and the setter returns normally.
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
    }
}
