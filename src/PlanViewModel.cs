/*
 * Pages a plan list into a bindable collection: the constructor copies the first twenty plans, and
 * each LoadMoreItems call appends the next twenty, with Count tracking how many were copied.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DaldaNor.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.DataSource;
using Xamarin.Forms;

namespace DaldaNor
{
    /// <summary>
  /// Represents the view model class to load the Plan list
  /// </summary>
    public class PlanViewModel : NotificationObject
    {
        #region private Variables
        /// <summary>
        /// Page size for both the first fill and every later load.
        /// </summary>
        private const int nbrItem = 20;
        private List<Plan> lstPlans;
        /// <summary>
        /// Number of plans copied so far, which is also the index of the next plan to copy.
        /// </summary>
        private int Count;
        private ObservableCollection<Plan> plans;
        #endregion
        #region Constructor
        public PlanViewModel()
        {
            plans = new ObservableCollection<Plan>();
        }

        public PlanViewModel(List<Plan> lst)
        {
            lstPlans = lst;
            this.plans = new ObservableCollection<Plan>();
            for (int i = 0; i < nbrItem; i++)
            {
                // Stops early when the list is short: with 7 plans, the loop adds 7 and Count ends
                // at 7.
                if(i == lst.Count)
                {
                    break;
                }
                this.plans.Add(lstPlans[i]);
                this.Count++;
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the Plans
        /// </summary>
        public ObservableCollection<Models.Plan> Plans
        {
            get { return plans; }
            set { plans = value; }
        }
        #endregion

        internal void LoadMoreItems()
        {
            if (Count < lstPlans.Count)
            {
                // Copies at most one more page: with 45 plans and Count 40, i runs from 40 to 44
                // and breaks at 45.
                for (int i = Count, last = Count + nbrItem; i < last; i++)
                {
                    if (i == this.lstPlans.Count)
                    {
                        break;
                    }
                    this.plans.Add(this.lstPlans[i]);
                    this.Count++;
                }
            }
        }

        
    }
}
