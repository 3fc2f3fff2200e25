/*
 * Shows the locally stored plans in a sortable, filterable data grid and keeps that store in step
 * with a server. The constructor loads plans into a PlanViewModel as the page's BindingContext,
 * builds the grid columns, and subscribes to messages that reload the plans or show status text.
 * While the page is visible, menu messages from MasterPage are routed to MasterPage actions. They
 * are subscribed in OnAppearing and removed in OnDisappearing. UpdateData runs the sync steps in
 * order: users, then Devis, then Rapports, then plans. The Devis and Rapports steps each download
 * changed files into a "documents" folder and drop local records the server no longer lists.
 */
using DaldaNor.Interfaces;
using DaldaNor.Models;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldaNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlansPage : ContentPage
    {
        /// <summary>
        /// Last list loaded from the repository; the constructor and both reload handlers replace
        /// it.
        /// </summary>
        List<Plan> plan;

        /// <summary>
        /// View model behind the page's BindingContext; LoadMorePlanCommand calls LoadMoreItems on
        /// whichever instance was assigned last.
        /// </summary>
        PlanViewModel planviewModel;

        /// <summary>
        /// Every setup step sits inside one try, so an exception part way through skips the
        /// remaining steps, including the message subscriptions, and is only reported in the status
        /// bar.
        /// </summary>
        public PlansPage()
        {
            try
            {
                InitializeComponent();

                plan = App.planRepository.GetAllPlan();
                // The view model must exist before it becomes the BindingContext on the next line,
                // so the grid's bindings resolve against it.
                planviewModel = new PlanViewModel(plan);

                this.BindingContext = planviewModel;

                // With load-more on, the grid runs LoadMorePlanCommand when the user asks for more
                // rows.
                plangrid.AllowLoadMore = true;
                plangrid.LoadMoreCommand = new Command(LoadMorePlanCommand);

                InitializeGrid();

                // Registers this page and its type with the master page's menu handling.
                App.masterPage.SetPageMenu(GetType(), this);

                //-Subscribe to Message Center Events -----------

                MessagingCenter.Subscribe<PlanManager>(this, "OnUpdatePlan", sender =>
                {
                    // Reloads every plan from the repository and swaps in a new view model, rather
                    // than changing the old one, so bindings refresh through the BindingContext
                    // change.
                    plan = App.planRepository.GetAllPlan();
                    planviewModel = new PlanViewModel(plan);

                    this.BindingContext = planviewModel;
                });

                // Same full reload as OnUpdatePlan, triggered when a PDFsPage reports a deletion.
                MessagingCenter.Subscribe<PDFsPage>(this, "OnPlanDeleted", sender =>
                {
                    plan = App.planRepository.GetAllPlan();
                    planviewModel = new PlanViewModel(plan);

                    this.BindingContext = planviewModel;
                });

                // These constructor subscriptions are never removed in OnDisappearing, so they
                // stay active for the life of the page instance.
                MessagingCenter.Subscribe<MasterPage, string>(this, "OnStatus", (sender, args) =>
                {
                    // The payload is '|' separated, and only the part before the first '|' is
                    // shown; "Saved|x" displays "Saved", and text without '|' is shown whole.
                    string[] parms = args.Split('|');
                    statusMessage.Text = parms[0];
                });
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Marks the grid busy, waits a fixed five seconds, and then asks the current view model
        /// for more items. If an exception occurs after IsBusy is set, the catch does not reset it.
        /// </summary>
        async void LoadMorePlanCommand()
        {
            try
            {
                this.plangrid.IsBusy = true;
                await Task.Delay(new TimeSpan(0, 0, 5));
                planviewModel.LoadMoreItems();
                this.plangrid.IsBusy = false;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Detaching the three handlers before attaching them again keeps each handler registered
        /// once even if this method runs more than once.
        /// </summary>
        void InitializeGrid()
        {
            try
            {
                plangrid.SelectionChanged -= DataGrid_SelectionChanged;
                plangrid.QueryRowHeight -= DataGrid_QueryRowHeight;
                plangrid.QueryCellStyle -= DataGrid_QueryCellStyle;

                // Columns are defined by hand, so only the six below appear. Each MappingName must
                // match a Plan property name for its cells to fill.
                plangrid.AutoGenerateColumns = false;
                // Star sizing at grid level shares the width among columns. Each column below
                // overrides it: five size to their header and Commentaires sizes Auto.
                plangrid.ColumnSizer = ColumnSizer.Star;

                plangrid.AllowSorting = true;
                plangrid.AllowDraggingColumn = true;
                plangrid.AllowTriStateSorting = true;
                plangrid.AllowMultiSorting = true;

                plangrid.SelectionMode = Syncfusion.SfDataGrid.XForms.SelectionMode.Single;
                plangrid.BackgroundColor = Color.WhiteSmoke;

                // A count of 2 gives every other row the alternate style from the grid style.
                plangrid.AlternationCount = 2;

                plangrid.GridStyle = new CustomGridStyle();

                GridTextColumn PlanId = new GridTextColumn();
                PlanId.MappingName = "PlanId";
                PlanId.HeaderText = "#ID";
                PlanId.ColumnSizer = ColumnSizer.SizeToHeader;
                PlanId.TextAlignment = TextAlignment.Start;

                GridTextColumn NomFichier = new GridTextColumn();
                NomFichier.MappingName = "NomFichier";
                NomFichier.HeaderText = "Plan";
                NomFichier.ColumnSizer = ColumnSizer.SizeToHeader;
                NomFichier.TextAlignment = TextAlignment.Start;

                GridTextColumn Auteur = new GridTextColumn();
                Auteur.MappingName = "Auteur";
                Auteur.HeaderText = "Auteur";
                Auteur.ColumnSizer = ColumnSizer.SizeToHeader;
                Auteur.TextAlignment = TextAlignment.Start;

                GridTextColumn DateCreation = new GridTextColumn();
                DateCreation.MappingName = "DateCreation";
                DateCreation.HeaderText = "Date";
                DateCreation.ColumnSizer = ColumnSizer.SizeToHeader;
                DateCreation.TextAlignment = TextAlignment.Start;

                GridTextColumn TypePlan = new GridTextColumn();
                TypePlan.MappingName = "TypePlan";
                TypePlan.HeaderText = "Type";
                TypePlan.ColumnSizer = ColumnSizer.SizeToHeader;
                TypePlan.TextAlignment = TextAlignment.Start;

                GridTextColumn Commentaires = new GridTextColumn();
                Commentaires.MappingName = "Commentaires";
                Commentaires.HeaderText = "Commentaires";
                Commentaires.ColumnSizer = ColumnSizer.Auto;
                Commentaires.TextAlignment = TextAlignment.Start;

                // Add order sets the initial left-to-right column order; AllowDraggingColumn lets
                // the user change it.
                plangrid.Columns.Add(PlanId);
                plangrid.Columns.Add(NomFichier);
                plangrid.Columns.Add(Auteur);
                plangrid.Columns.Add(DateCreation);
                plangrid.Columns.Add(TypePlan);
                plangrid.Columns.Add(Commentaires);

                plangrid.SelectionChanged += DataGrid_SelectionChanged;
                plangrid.QueryRowHeight += DataGrid_QueryRowHeight;
                plangrid.QueryCellStyle += DataGrid_QueryCellStyle;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Opens the selected plan's document. Only AddedItems[0] is read; with Single selection
        /// mode that is the one newly selected row.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 && e.AddedItems[0] != null)
            {
                try
                {
                    Plan plan = e.AddedItems[0] as Plan;

                    // GetOrientation is called and its return value is discarded before the
                    // document opens.
                    IDeviceOrientation agent = DependencyService.Get<IDeviceOrientation>();
                    agent.GetOrientation();

                    if (plan != null)
                    {
                        // Both globals receive the same Plan object, so later code reading either
                        // one sees this selection.
                        App.selectedPlan = plan;
                        App.selectedPDF = plan;

                        // The plan's file name is passed to the master page, which opens the
                        // document.
                        App.masterPage.OpenDocument(plan.NomFichier);
                    }
                }
                catch (Exception ex)
                {
                    App.masterPage.SetStatusMessage(ex.Message, true, ex);
                }
            }
        }

        //----------------- Menu ---------------------------------------------------

        void SetupMenu()
        {
            try
            {
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnProfile");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnUsagers");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnRefresh");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnReinitialiser");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnCancel");

                MessagingCenter.Subscribe<MasterPage>(this, "OnProfile", async (sender) =>
                {
                    App.masterPage.OpenProfile();
                });

                MessagingCenter.Subscribe<MasterPage>(this, "OnUsagers", async (sender) =>
                {
                    App.masterPage.OpenUsagers();
                });

                MessagingCenter.Subscribe<MasterPage>(this, "OnRefresh", async (sender) =>
                {
                    App.masterPage.CheckForUpdate();
                });

                MessagingCenter.Subscribe<MasterPage>(this, "OnReinitialiser", async (sender) =>
                {
                    App.masterPage.ResetAllData();
                });

                MessagingCenter.Subscribe<MasterPage>(this, "OnCancel", async (sender) =>
                {
                    // Cancel pops this page off the navigation stack.
                    await Navigation.PopAsync();
                });
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Sets up the menu subscriptions each time the page appears. The matching removal happens
        /// in OnDisappearing.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                SetupMenu();
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);

                // After reporting, the base lifecycle call runs once more.
                base.OnAppearing();
            }
        }

        /// <summary>
        /// Removes the same five menu subscriptions SetupMenu adds, so a hidden page does not react
        /// to menu messages meant for the visible page.
        /// </summary>
        protected override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();

                MessagingCenter.Unsubscribe<MasterPage>(this, "OnProfile");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnUsagers");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnRefresh");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnReinitialiser");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnCancel");
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                base.OnDisappearing();
            }
        }

        /// <summary>
        /// Deletes every local plan record, then runs the full UpdateData sync to fill the store
        /// again.
        /// </summary>
        private async void RefreshPlans()
        {
            try
            {
                List<Plan> arrPlans = App.planRepository.GetAllPlan();

                //-- On supprime les items locaux
                foreach (var item in arrPlans)
                {
                    App.planRepository.DeletePlan(item);
                }

                await UpdateData();
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Syncs Devis records and their files. It first reloads App.arrDevis from the repository.
        /// When the server cannot be reached, it stops there and downloads nothing.
        /// </summary>
        public async Task UpdateDevis()
        {
            try
            {
                statusMessage.Text = "";

                App.arrDevis = App.planRepository.GetAllDevis();

                // maxId is the largest UpdateId held locally: local UpdateIds 3, 7 and 5 give 7,
                // and an empty store gives 0. It is passed to GetAllDevis, and each returned item
                // is then handled as an update or an addition.
                int maxId = 0;
                foreach (Devis dev in App.arrDevis)
                {
                    if (dev.UpdateId > maxId)
                    {
                        maxId = dev.UpdateId;
                    }
                }

                if (await App.IsServerReachable())
                {
                    var arrUpd = await App.planManager.GetAllDevis(maxId);

                    //------- UPDATE ET AJOUT ---------------

                    foreach (var i in arrUpd)
                    {
                        // A local record with the same PlanId means this is an update. The old
                        // file is deleted before the new one is downloaded, even when both share a
                        // file name.
                        if (App.planRepository.GetDevis(i.PlanId) is Devis doc)
                        {
                            //-- suppr du fichier local
                            string oldPath = GetDocumentPath(doc.NomFichier);
                            // GetDocumentPath returns null for empty names and for names that
                            // resolve outside the documents folder, so no file outside that folder
                            // is deleted or fetched.
                            if (oldPath != null)
                            {
                                File.Delete(oldPath);
                            }

                            //-- Download du nouveau
                            if (GetDocumentPath(i.NomFichier) != null)
                            {
                                // The downloaded file is saved under the "documents" folder, which
                                // is the same place GetDocumentPath resolves to.
                                await App.planManager.DownloadFile(i.NomFichier, "documents");
                            }

                            //-- On enregistre les updates, une fois le fichier reçu
                            if (File.Exists(GetDocumentPath(i.NomFichier)))
                                App.planRepository.SaveDevis(i);
                        }
                        else
                        {
                            //-- Download
                            if (GetDocumentPath(i.NomFichier) != null)
                            {
                                await App.planManager.DownloadFile(i.NomFichier, "documents");
                            }

                            //-- On enregistre les nouveaux, une fois le fichier reçu
                            if (File.Exists(GetDocumentPath(i.NomFichier)))
                                App.planRepository.AddNewDevis(i);
                        }
                    }

                    //------- DELETE ------------------------

                    var arrLoc = await App.planManager.GetAllDevis(0);
                    // GetAllDevis(0) fetches the full server list. Each local Devis whose PlanId
                    // is missing from it is deleted, together with its file.
                    foreach (Devis devis in App.planRepository.GetAllDevis())
                    {
                        if (arrLoc.Where(itm => itm.PlanId == devis.PlanId).Count() > 0)
                        {
                            // Records the server still lists are kept and their file name is
                            // written to the console.
                            Console.WriteLine(devis.NomFichier);
                        }
                        else
                        {
                            App.planRepository.DeleteDevis(devis);
                            string devisPath = GetDocumentPath(devis.NomFichier);
                            if (devisPath != null)
                            {
                                File.Delete(devisPath);
                            }
                        }
                    }

                    // Refreshes the global cache so it reflects the additions, updates and
                    // deletions above.
                    App.arrDevis = App.planRepository.GetAllDevis();
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Works the same way as UpdateDevis, applied to Rapport records, App.arrRapports and the
        /// repository's Rapport methods.
        /// </summary>
        public async Task UpdateRapports()
        {
            try
            {
                statusMessage.Text = "";

                App.arrRapports = App.planRepository.GetAllRapports();
                // Same high-water mark as in UpdateDevis: the largest local Rapport UpdateId, or 0
                // when there are none.
                int maxId = 0;
                foreach (Rapport rap in App.arrRapports)
                {
                    if (rap.UpdateId > maxId)
                    {
                        maxId = rap.UpdateId;
                    }
                }

                if (await App.IsServerReachable())
                {
                    var arrUpd = await App.planManager.GetAllRapports(maxId);

                    //------- UPDATE ET AJOUT ---------------

                    foreach (var i in arrUpd)
                    {
                        // An existing local Rapport with this PlanId means this is an update. Its
                        // old file is removed before the new download.
                        if (App.planRepository.GetRapport(i.PlanId) is Rapport doc)
                        {
                            //-- suppr du fichier local
                            string oldPath = GetDocumentPath(doc.NomFichier);
                            if (oldPath != null)
                            {
                                File.Delete(oldPath);
                            }

                            //-- Download du nouveau
                            if (GetDocumentPath(i.NomFichier) != null)
                            {
                                await App.planManager.DownloadFile(i.NomFichier, "documents");
                            }

                            //-- On enregistre les updates, une fois le fichier reçu
                            if (File.Exists(GetDocumentPath(i.NomFichier)))
                                App.planRepository.SaveRapport(i);
                        }
                        else
                        {
                            //-- Download
                            if (GetDocumentPath(i.NomFichier) != null)
                            {
                                await App.planManager.DownloadFile(i.NomFichier, "documents");
                            }

                            //-- On enregistre les nouveaux, une fois le fichier reçu
                            if (File.Exists(GetDocumentPath(i.NomFichier)))
                                App.planRepository.AddNewRapport(i);
                        }
                    }

                    //------- DELETE ------------------------

                    var arrLoc = await App.planManager.GetAllRapports(0);
                    // Each local Rapport absent from the full server list (GetAllRapports(0))
                    // loses both its record and its file.
                    foreach (Rapport item in App.planRepository.GetAllRapports())
                    {
                        if (arrLoc.Where(itm => itm.PlanId == item.PlanId).Count() > 0)
                        {
                            Console.WriteLine(item.NomFichier);
                        }
                        else
                        {
                            App.planRepository.DeleteRapport(item);
                            string rapportPath = GetDocumentPath(item.NomFichier);
                            if (rapportPath != null)
                            {
                                File.Delete(rapportPath);
                            }
                        }
                    }

                    App.arrRapports = App.planRepository.GetAllRapports();
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Runs the sync steps one after another, each awaited before the next. The grid is then
        /// rebound to the plan list returned by UpdatePlan. An exception in any step skips the
        /// remaining steps and the rebind.
        /// </summary>
        public async Task UpdateData()
        {
            try
            {
                await App.planManager.UpdateUsager();
                await UpdateDevis();
                await UpdateRapports();
                List<Plan> arrPlans = await App.planManager.UpdatePlan();

                // Clearing ItemsSource before assigning the new list makes the grid drop its
                // current rows and rebuild from arrPlans.
                plangrid.ItemsSource = null;
                plangrid.ItemsSource = arrPlans;

                //-- Affichage du status
                statusMessage.Text = App.planRepository.StatusMessage;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Resolves a file name to a full path inside LocalApplicationData/documents, or returns
        /// null. For example, "a.pdf" resolves to ".../documents/a.pdf" and is returned, while
        /// "../a.pdf" resolves to the parent folder and gives null.
        /// </summary>
        private static string GetDocumentPath(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            string baseDir = Path.GetFullPath(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents"));
            // The trailing separator makes the prefix check match whole folder names, so a sibling
            // such as ".../documents2/x" does not pass as inside ".../documents".
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));

            // Ordinal comparison compares characters exactly, with no culture rules.
            return fullPath.StartsWith(prefix, StringComparison.Ordinal) ? fullPath : null;
        }

        /// <summary>
        /// Row predicate for the grid view filter. A null search text keeps every row. Otherwise a
        /// row is kept if any of six fields contains the text, ignoring case.
        /// </summary>
        private bool FilterPlans(object obj)
        {
            try
            {
                if (search.Text == null)
                {
                    return true;
                }

                var itm = obj as Plan;

                // Writes an empty string into the Plan itself, so a null comment stays empty after
                // filtering.
                if (itm.Commentaires == null) { itm.Commentaires = ""; }

                // Both sides are lowered, so "plan-a" matches a NomFichier of "PLAN-A.pdf". An
                // empty search string matches every row, because Contains("") is true.
                if (itm.Auteur.ToString().ToLower().Contains(search.Text.ToLower()) ||
                    itm.PlanId.ToString().ToLower().Contains(search.Text.ToLower()) ||
                    itm.NomFichier.ToString().ToLower().Contains(search.Text.ToLower()) ||
                    itm.DateCreation.ToString().ToLower().Contains(search.Text.ToLower()) ||
                    itm.TypePlan.ToString().ToLower().Contains(search.Text.ToLower()) ||
                    itm.Commentaires.ToString().ToLower().Contains(search.Text.ToLower()))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                // Any exception, for example obj not being a Plan or a null Auteur, hides that row
                // after it is reported.
                return false;
            }
        }

        /// <summary>
        /// Re-applies FilterPlans on every keystroke. Nothing is filtered while the grid has no
        /// View, since there are no items bound yet.
        /// </summary>
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (plangrid.View != null)
                {
                    this.plangrid.View.Filter = FilterPlans;
                    this.plangrid.View.RefreshFilter();
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        void OnTapGestureRecognizerTappedPrint(object sender, EventArgs args)
        {
            try
            {
                // A sender that is not an Image, or a BindingContext that is not a Plan, throws
                // InvalidCastException, which is reported in the status bar.
                Plan plan = (Plan)((Image)sender).BindingContext;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Leaves every cell with the style set by CustomGridStyle and the row alternation.
        /// </summary>
        private void DataGrid_QueryCellStyle(object sender, QueryCellStyleEventArgs e)
        {
        }

        /// <summary>
        /// Handles rows from index 1 up and leaves index 0, the header row, to the grid's default
        /// height.
        /// </summary>
        private void DataGrid_QueryRowHeight(object sender, QueryRowHeightEventArgs e)
        {
            try
            {
                if (e.RowIndex > 0)
                {
                    // Setting Handled makes the grid use this height instead of its own.
                    e.Height = plangrid.GetRowHeight(e.RowIndex);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
    }
}
