using DaldaNor.Interfaces;
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace DaldaNor.Models
{
    /// <summary>
    /// Stored in the Devis table. Each setter raises PropertyChanged only when the new value
    /// differs from the stored one, so assigning an equal value again leaves bound views untouched.
    /// </summary>
    [SQLite.Table("Devis")]
    public class Devis : INotifyPropertyChanged, IPrintDocument
    {
        public event PropertyChangedEventHandler PropertyChanged;

        int _PlanId;
        /// <summary>
        /// Primary key: SQLite-net finds the row by PlanId on update and delete, so each quote
        /// needs a distinct PlanId before saving. An unset PlanId is 0.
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
                // Raises no event when the value is unchanged.
                if (_PlanId != value)
                {
                    _PlanId = value;
                    OnPropertyChanged("PlanId");
                }
            }
        }

        string _Nom;
        /// <summary>
        /// The unique index makes a second insert with the same Nom fail with a constraint error.
        /// SQLite counts NULLs as distinct, so several rows may still have no Nom. MaxLength only
        /// sets the declared size of 250.
        /// </summary>
        [SQLite.MaxLength(250), SQLite.Unique]
        public string Nom
        {
            get
            {
                return _Nom;
            }
            set
            {
                // For strings, != compares the text, not the reference, so an equal copy raises no
                // event.
                if (_Nom != value)
                {
                    _Nom = value;
                    OnPropertyChanged("Nom");
                }
            }
        }

        string _NomFichier;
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

        /// <summary>
        /// The creation date is kept as text, and nothing here checks its format.
        /// </summary>
        string _DateCreation;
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
                // NaN never equals itself, so assigning NaN raises PropertyChanged on every
                // assignment.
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

        string _Type2;
        public string Type2
        {
            get
            {
                return _Type2;
            }
            set
            {
                if (_Type2 != value)
                {
                    _Type2 = value;
                    OnPropertyChanged("Type2");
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

        /// <summary>
        /// A handler that throws does not reach the caller of the setter. The error goes to
        /// App.masterPage, and the backing field already holds the new value.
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
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
    }
}
