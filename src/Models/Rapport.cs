/*
 * Maps one row of the SQLite table Rapports to an object whose column setters notify listeners, in
 * the same pattern as Procedure. Each setter stores a changed value in its private field and then
 * raises PropertyChanged with the property's name through OnPropertyChanged, which sends any
 * handler exception to the master page's status message. The two classes share column names but
 * not tables, so a Rapport and a Procedure may carry the same PlanId or Nom.
 */
using DaldaNor.Interfaces;
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace DaldaNor.Models
{
    /// <summary>
    /// The Table attribute points sqlite-net at Rapports, so the primary key on PlanId and the
    /// unique index on Nom apply within this table only.
    /// </summary>
    [SQLite.Table("Rapports")]
    public class Rapport : INotifyPropertyChanged, IPrintDocument
    {
        public event PropertyChangedEventHandler PropertyChanged;

        int _PlanId;
        /// <summary>
        /// No automatic numbering is declared, so the caller must set PlanId before inserting. The
        /// default 0 is itself a valid key, and only one row can hold it.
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
                    OnPropertyChanged("PlanId");
                }
            }
        }

        string _Nom;
        /// <summary>
        /// Declared with a size of 250 and a unique index, so saving a second report with an
        /// existing Nom is rejected by the database.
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
                // String != compares content, not references, so assigning an equal string built
                // elsewhere raises no event. Null and the empty string differ, so switching
                // between them does raise one.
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

        /// <summary>
        /// The class never changes UpdateId by itself; it moves only when a caller assigns a
        /// different number.
        /// </summary>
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
                if (_PositionLeft != value)
                {
                    _PositionLeft = value;
                    OnPropertyChanged("PositionLeft");
                }
            }
        }

        /// <summary>
        /// A float column compared exactly, so even the smallest difference in the stored value
        /// counts as a change and notifies.
        /// </summary>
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
        /// Shared by every setter and called only after the backing field holds the new value, so a
        /// handler that reads the property sees the update.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            try
            {
                // With no subscribers there is nothing to raise, and invoking the null delegate
                // would throw.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            catch (Exception ex)
            {
                // Handler failures stop here and are shown as a status message. The property
                // change has already taken effect and is not undone.
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
    }
}
