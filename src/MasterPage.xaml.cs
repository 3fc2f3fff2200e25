/*
 * Runs the flyout side of the master-detail shell. It builds the top menu, the map-level list and
 * the document-category list from App-wide collections, and sends each choice to the detail
 * navigation page through OpenDetailContentPageAsync, after SetPageMenu has set up that page's
 * toolbar. The constructor registers this instance as App.masterPage and starts timers that ping
 * the server, sync repository tables and refresh cached map images; it may also log the saved user
 * straight in. Maps are cached under the local app data folder in 'cartes' and documents in
 * 'documents'; each Open method shows a cached file or downloads it first. Toolbar taps become
 * MessagingCenter messages, and errors go to SetStatusMessage, which broadcasts them on the UI
 * thread and logs them.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DaldaNor.Models;
using DaldaNor.Interfaces;
using DaldaNor.XAML;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Plugin.Iconize;
using DaldaNor.Resx;
using DaldaNor.Helpers;
using System.Net.Http;
using System.Net;

namespace DaldaNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : ContentPage
    {
        #region // membres //
        /// <summary>
        /// Rotated image bytes from the latest RotateMap run, kept on the page after the
        /// continuation has saved them to disk.
        /// </summary>
        byte[] resizedImage;
        /// <summary>
        /// Full path of the '.edited(n)' copy picked by RotateMap's worker task. It is static, so
        /// the continuation that runs after that task reads the same value. A later RotateMap call
        /// overwrites it.
        /// </summary>
        static string strFileToOpen = "";
        public Page activePage;
        #endregion

        /// <summary>
        /// The constructor order matters. The page registers itself globally first, so any failure
        /// below can already report through App.masterPage. The menu collections are built before
        /// the auto-login block, because that block inserts into App.arrMasterPageItems. Repository
        /// lists are cached before UpdateMenuNiveau and login use them. Timers whose callbacks
        /// return true repeat for as long as the app runs. The map-refresh timer fires once.
        /// </summary>
        public MasterPage ()
		{
			try
			{
                // master and App.masterPage both point at this instance. They are set before
                // InitializeComponent because every catch block reports through
                // App.masterPage.SetStatusMessage, even during construction.
                master = this;
                App.masterPage = this;
                InitializeComponent();
                // On iOS the list heights and the level row height are set by hand. Phones then
                // get a shorter main list and a 45-unit top padding, applied after the iOS
                // defaults so they override them.
                if (Device.RuntimePlatform == "iOS")
                {
                    IconImageSource = "3bar.png";
                    listView.HeightRequest = 300;
                    genericList.HeightRequest = 150;
                    niveauList.RowHeight = 50;
                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        listView.HeightRequest = 250;
                        Padding = new Thickness(0, 45, 0, 0);
                    }
                }
                // On UWP, when the saved master behavior is anything but 'Popover', the flyout
                // gets a 48-unit top offset and a blue background.
                if (Device.RuntimePlatform == "UWP")
                {
                    if (Helpers.Settings.MasterBehaviorValue != "Popover")
                    {
                        Padding = new Thickness(0, 48, 0, 0);
                        BackgroundColor = Color.FromHex("#2196F3");
                    }
                }

                // Both builders must run before the level list is bound and before auto-login
                // inserts the 'Gestion' entry into the collection that BuildMasterPageItemList
                // creates.
                BuildGenericItemLists();
                BuildMasterPageItemList();
                // Removes leftover '.edited' copies written by RotateMap in an earlier session.
                CleanupFiles();
                niveauList.ItemsSource = App.arrMasterPageNiveauItems;
                niveauList.ItemSelected += NiveauList_ItemSelected;

                // Every 10 seconds a worker task checks whether the server can be reached. The
                // result is not used in this callback, and failures become status messages.
                // Returning true keeps the timer repeating.
                Device.StartTimer(TimeSpan.FromSeconds(10), () => {
                    Task.Run(async () =>
                    {
                        try
                        {
                            await App.IsServerReachable();
                        }
                        catch (Exception ex) { SetStatusMessage(ex.Message, true, ex); }
                    });
                    return true;
                });
                // Every minute CheckForUpdate is started on a worker task. Its IsUpdateRunning
                // flag makes a tick do nothing while an earlier sync is still running.
                Device.StartTimer(TimeSpan.FromMinutes(1), () =>
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            CheckForUpdate();
                        }
                        catch (Exception ex)
                        {
                            // The error report is posted to the UI thread, because this catch runs
                            // on the worker task.
                            Device.BeginInvokeOnMainThread(() =>
                            {  
                                SetStatusMessage(ex.Message, true, ex);
                            });
                        }
                    });
                    return true;
                });
                // PlanManager announces level changes with 'OnUpdatePlan', and the level menu is
                // brought up to date each time.
                MessagingCenter.Subscribe<PlanManager>(this, "OnUpdatePlan", (sender) =>
                {
                    UpdateMenuNiveau();
                });

                // Thirty seconds after construction, every listed map is downloaded again. The
                // status text is posted to the UI thread. The loop walks a ToList snapshot, so
                // queued changes to the bound collection do not break the enumeration.
                Device.StartTimer(TimeSpan.FromSeconds(30), () =>
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                App.masterPage.SetStatusMessage("Refresh maps" ,false, null);
                            });
                            foreach (MasterPageNiveauItem mpn in App.arrMasterPageNiveauItems.ToList())
                            {
                                // RefreshMap is async void and is not awaited, so the downloads
                                // for all listed maps are started back to back and can overlap.
                                RefreshMap(mpn.fileName);
                            }
                        }
                        catch (Exception ex)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                SetStatusMessage(ex.Message, true, ex);
                            });
                        }
                    });
                    // Returning false stops the timer, so this refresh runs only once for each
                    // construction of the page.
                    return false;
                });

                // instanciation unique
                App.arrUsagers = App.planRepository.GetAllUsager();
                // Further App-wide lists (procedures, reports, quotes) are read from the
                // repository for the other pages. UpdateMenuNiveau then fills the level menu from
                // the repository's levels.
                App.arrProcedures = App.planRepository.GetAllProcedures();
                App.arrRapports = App.planRepository.GetAllRapports();
                App.arrDevis = App.planRepository.GetAllDevis();
                UpdateMenuNiveau();

                // Auto-connect logs in the user name saved in settings without asking for a
                // password. This works only if the repository still holds that user; otherwise the
                // app stays logged out and the default menu remains.
                if (Helpers.Settings.AutoConnect)
				{
					// va chercher les données de l'usager dans la base de données
					Usager u = App.planRepository.GetUsager(Helpers.Settings.UserName);
					if (u != null)
					{
						// The login flags are set before SetMainMenu runs, and the user record is
						// stored in App.loggedUsager for other pages.
						App.IsLoggedIn = true;
                        // Admin rights come from the stored hash, checked by MyEncryption.IsAdmin.
                        App.IsAdmin = MyEncryption.IsAdmin(u.Hash);
                        if (App.IsAdmin)
                        {
                            // Management mode is offered only to admins on a UWP desktop. The
                            // 'Gestion' entry goes first with a null target type. OnItemSelected
                            // treats a null target as the mode toggle, and logout removes it again
                            // by that null target.
                            if (Device.RuntimePlatform == "UWP")
                            {
                                if (Device.Idiom == TargetIdiom.Desktop)
                                {
                                    App.IsManagementMode = true;

                                    // affiche gestion
                                    App.arrMasterPageItems.Insert(0, new MasterPageItem("Gestion", "fas-suitcase","fas-wifi", null, Color.White, false));
                                }
                            }
                        }

                        App.loggedUsager = u;                     

                        App.SetMainMenu();
                    }
				}
			}
			catch(Exception ex)
			{  
				// Any failure in the constructor, including repository reads and auto-login, is
				// broadcast as an error status instead of escaping. The page is still usable with
				// whatever was built before the failure.
				App.masterPage.SetStatusMessage(ex.Message, true, ex);
			}
		}
        #region // propriétés //      
        /// <summary>
        /// Self-reference assigned once in the constructor. It is get-only, so nothing else can
        /// change it.
        /// </summary>
        public MasterPage master
        {
            get;
        }
        #endregion
        #region // events //
        public event EventHandler FilterCallEvent;
        public MasterPageTypeItem LastFilterItem;
        #endregion
        #region // overrides //
        /// <summary>
        /// Forces the root stack to lay out again each time the flyout page appears. The catch
        /// calls the base again so that OnAppearing still reaches the base when ForceLayout throws.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                mainStack.ForceLayout();
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                base.OnAppearing();
            }
        }
        #endregion
        #region // méthodes //  
        /// <summary>
        /// Opens the tapped map level. The level becomes both the clicked and the selected level.
        /// Its image is looked for in 'cartes'. If it is missing it is downloaded first, or, when
        /// the server cannot be reached, an alert is shown and no page opens. The MapPage takes the
        /// level's Description as title and replaces the detail stack (AddToStack false).
        /// </summary>
        private async void NiveauList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                App.selectedNiveauClickedItem = (MasterPageNiveauItem)e.SelectedItem;
                MasterPageNiveauItem mpmpi = (MasterPageNiveauItem)e.SelectedItem;
                string strOrientation = DependencyService.Get<IDeviceOrientation>().GetOrientation();
                if (mpmpi != null)
                {
                    // App.selectedNiveauItem must be set before MapPage is created, since the page
                    // title below reads it.
                    App.selectedNiveauItem = mpmpi;
                    if (!File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cartes", mpmpi.fileName)))
                    {
                        if (await App.IsServerReachable())
                        {
                            // Downloads into the 'cartes' folder under the same file name that the
                            // existence check used.
                            await App.planManager.DownloadFile(mpmpi.fileName, "cartes");
                            MapPage mp = new MapPage();
                            mp.Title = App.selectedNiveauItem.Description;
                            SetPageMenu(mp.GetType(), mp);
                            await OpenDetailContentPageAsync(mp, false);
                        }
                        else
                        {
                            // No page opens without the image. The selection is still cleared
                            // below so the level can be tried again.
                            await DisplayAlert(AppResource.strServerUnavailableError, AppResource.strMsgServerUnavailableImageError, @AppResource.strOk);
                        }
                    }
                    else
                    {
                        MapPage mp = new MapPage();
                        mp.Title = App.selectedNiveauItem.Description;
                        SetPageMenu(mp.GetType(), mp);
                        await OpenDetailContentPageAsync(mp, false);
                    }
                    // Clearing the selection lets the same level be tapped again. The ItemSelected
                    // call this triggers carries a null item, which the null check above ignores.
                    niveauList.SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Rebuilds the top menu as a new collection: Plans and Login first, then Settings, plus
        /// Quit on UWP only. The list is bound to listView, and OnItemSelected handles its taps.
        /// </summary>
        public void BuildMasterPageItemList()
        {
            try
            {
                // items de la masterpage sélectionnés selon le type d'appareil
                App.arrMasterPageItems = new ObservableCollection<MasterPageItem>
                {
                    new MasterPageItem(AppResource.strPlans, "fas-map", "fas-wifi", typeof(PlansPage), Color.White, false),
                    new MasterPageItem(AppResource.strLogin, "fas-sign-in-alt", "fas-wifi", typeof(LoginPage), Color.White, false)
                };
                // Settings shows the connection state at build time: green with a wifi icon when
                // App.IsConnected, red with a tower icon otherwise. The state is not updated until
                // the list is rebuilt.
                if (App.IsConnected)
                {
                    App.arrMasterPageItems.Add(new MasterPageItem(AppResource.strSettings, "fas-cogs", "fas-wifi", typeof(ConfsPage), Color.Green, true));
                }
                else
                {
                    App.arrMasterPageItems.Add(new MasterPageItem(AppResource.strSettings, "fas-cogs", "fas-broadcast-tower", typeof(ConfsPage), Color.Red, true));
                }
                
                if (Device.RuntimePlatform == "UWP")
                {
                    // Quit is only offered on UWP; OnItemSelected closes the app through the
                    // platform service when it is chosen.
                    App.arrMasterPageItems.Add(new MasterPageItem(AppResource.strQuit, "fas-power-off", "fas-wifi", typeof(QuitPage), Color.White, false));
                }
                
                listView.ItemsSource = App.arrMasterPageItems;
                listView.ItemSelected += OnItemSelected;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Creates two lists of category entries. The quotes, procedures and reports entries are
        /// shown in genericList. The users entry goes into a separate management list, which
        /// ToggleGestion swaps into niveauList. Each entry carries the page type that
        /// GenericList_ItemSelected creates by reflection.
        /// </summary>
        public void BuildGenericItemLists()
        {
            try
            {
                App.arrMasterPageGenericItems = new ObservableCollection<MasterPageGenericItem>
                {
                    new MasterPageGenericItem(typeof(DevisPage), AppResource.strDevis, "fas-receipt"),
                    new MasterPageGenericItem(typeof(ProcedurePage), AppResource.strProcedures, "fas-book"),
                    new MasterPageGenericItem(typeof(RapportPage), AppResource.strReports, "fas-file-invoice")
                };
                App.arrMasterPageManagementItems = new ObservableCollection<MasterPageGenericItem>
                {
                    new MasterPageGenericItem(typeof(UsagersPage), AppResource.strUsers, "fas-users")
                };
                genericList.ItemsSource = App.arrMasterPageGenericItems;
                genericList.ItemSelected += GenericList_ItemSelected;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Syncs six repository tables with the server, in this order: users, levels, quotes,
        /// procedures, reports, plans. For each table the highest local id is compared with the
        /// server's. Any difference, higher or lower, triggers a full update of that table; for
        /// example, local 12 against server 14 runs UpdateUsager. Nothing happens when the server
        /// cannot be reached or a sync is already running.
        /// </summary>
        public async void CheckForUpdate()
        {
            try
            {
                if (await App.IsServerReachable() && (!App.IsUpdateRunning))
                {
                    // The flag is set before the first await, so a timer tick during the sync sees
                    // it and skips. It is cleared at the end and in the catch.
                    App.IsUpdateRunning = true;

                    // mise à jour si le nombre d'enregistrements n'est pas le même
                    SetStatusMessage(AppResource.strCheckingUpdate, false, new Exception());
                    // usagers
                    int iLocal = App.planRepository.GetMaxIdUsager();
                    int iServer = await App.planManager.GetMaxIdUsagerToServer();
                    // Equal maximum ids are taken to mean the table is already in step. Only a
                    // differing id triggers a download.
                    if (iLocal != iServer)
                    {
                        SetStatusMessage(AppResource.strCheckingUpdateUsers, false, new Exception());
                        await App.planManager.UpdateUsager();
                        SetStatusMessage(AppResource.strUpdateCompletedUsers, false, new Exception());
                    }
                    // plans
                    iLocal = App.planRepository.GetMaxIdNiveau();
                    iServer = await App.planManager.GetMaxIdNiveauToServer();
                    if (iLocal != iServer)
                    {
                        SetStatusMessage(AppResource.strCheckingUpdateLevels, false, new Exception());
                        await App.planManager.UpdateNiveau();
                        SetStatusMessage(AppResource.strUpdateCompletedLevels, false, new Exception());
                        // Only a change in the level table rebuilds the side menu, so that levels
                        // are added, removed or reordered to match.
                        UpdateMenuNiveau();
                    }
                    // devis
                    iLocal = App.planRepository.GetMaxIdDevis();
                    iServer = await App.planManager.GetMaxIdDevisToServer();
                    if (iLocal != iServer)
                    {
                        SetStatusMessage(AppResource.strCheckingUpdateQuotes, false, new Exception());
                        await App.planManager.UpdateDevis();
                        SetStatusMessage(AppResource.strUpdateCompletedQuotes, false, new Exception());
                    }
                    // procédures
                    iLocal = App.planRepository.GetMaxIdProcedure();
                    iServer = await App.planManager.GetMaxIdProcedureToServer();
                    if (iLocal != iServer)
                    {
                        SetStatusMessage(AppResource.strCheckingUpdateReports, false, new Exception());
                        await App.planManager.UpdateProcedures();
                        SetStatusMessage(AppResource.strUpdateCompletedReports, false, new Exception());
                    }
                    // rapports
                    iLocal = App.planRepository.GetMaxIdRapport();
                    iServer = await App.planManager.GetMaxIdRapportToServer();
                    if (iLocal != iServer)
                    {
                        SetStatusMessage(AppResource.strCheckingUpdateReports, false, new Exception());
                        await App.planManager.UpdateRapports();
                        SetStatusMessage(AppResource.strUpdateCompletedReports, false, new Exception());
                    }
                    //documents
                    iLocal = App.planRepository.GetMaxIdPlan();
                    iServer = await App.planManager.GetMaxIdPlanToServer();
                    if (iLocal != iServer)
                    {
                        SetStatusMessage(AppResource.strCheckingUpdatePlans, false, new Exception());
                        await App.planManager.UpdatePlan();
                        SetStatusMessage(AppResource.strUpdateCompletedPlans, false, new Exception());
                    }

                    // The last message gives the time and date of this completed check, formatted
                    // through the resource string.
                    SetStatusMessage(string.Format(AppResource.strLastUpdate, DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString()), false, new Exception());

                    App.IsUpdateRunning = false;
                }
            }
            catch (Exception ex)
            {
                // Clearing the flag here is required. Otherwise a single failed sync would leave
                // the flag set, and every later one-minute tick would skip the update.
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                App.IsUpdateRunning = false;
            }
        }
        /// <summary>
        /// Opens the page for an entry from genericList, or from niveauList while management mode
        /// is shown. The page is created by reflection from PageType, so each listed type needs a
        /// public parameterless constructor and must derive from ContentPage for the casts to work.
        /// The page replaces the detail stack. The selection is then cleared so the same entry can
        /// be picked again.
        /// </summary>
        private async void GenericList_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            try
            {
                if (e.SelectedItem is MasterPageGenericItem item)
                {
                    var page = (Page)Activator.CreateInstance(item.PageType);

                    SetPageMenu(page.GetType(), (ContentPage)page);

                    await OpenDetailContentPageAsync((ContentPage)page, false);

                    genericList.SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Broadcasts a message to listeners of 'OnStatus'. The work is posted to the UI thread, so
        /// worker threads such as the timers' tasks can call it. The payload joins the text and
        /// flag with a pipe, for example 'Refresh maps|False'. A LogWriter entry is created only
        /// when blnError is true; it holds the text followed by ex's full string, so an error call
        /// has to pass ex.
        /// </summary>
        public void SetStatusMessage(string s, bool blnError, Exception ex = null)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // met à jour la page principale
                    string strMessage = s + "|" + blnError.ToString();
                    MessagingCenter.Send(this, "OnStatus", strMessage);
                    if (blnError)
                    {
                        LogWriter lw = new LogWriter(s + " " + ex.ToString());
                    }
                }
                catch (Exception )
                {
                    // Rethrown instead of being passed back to SetStatusMessage, so a failing
                    // report cannot loop into another report.
                    throw;
                }
            });
        }
        /// <summary>
        /// Brings App.arrMasterPageNiveauItems in line with the repository's levels without
        /// rebuilding it. Visible levels that are missing are added at the end, levels that should
        /// not appear are removed, then the list is sorted by DisplayOrder. Levels are matched by
        /// Description, which holds the level Code. Every change is posted to the UI thread,
        /// because callers such as CheckForUpdate run on worker threads and the collection is bound
        /// to niveauList.
        /// </summary>
        public void UpdateMenuNiveau()
        {
            try
            {
                List<Niveau> arrNiveau = App.planRepository.GetAllNiveau();
                List<Niveau> arrNiveauWork = new List<Niveau>();

                List<MasterPageNiveauItem> arrViewNiveau = new List<MasterPageNiveauItem>();

                foreach (Niveau n in arrNiveau)
                {
                    // Each level becomes a view item named by its Code, with image file Code +
                    // '.jpg'. DisplayOrder is read from the 'DisplayOrder' extended property, 0
                    // when absent, using int.Parse. Display is false only when the 'Display'
                    // property is exactly "0", so a level without it is shown.
                    arrViewNiveau.Add(new MasterPageNiveauItem(n.Code, "fas-map-marked-alt", n.NiveauId, n.Code + ".jpg", int.Parse(App.GetExtendedProperties(n, "DisplayOrder", "0")),(App.GetExtendedProperties(n, "Display", "1")=="0")? false : true));
                }
                // Sorting first makes the additions below arrive in display order.
                arrViewNiveau = arrViewNiveau.OrderBy(i => i.DisplayOrder).ToList();

                foreach (MasterPageNiveauItem mpni in arrViewNiveau)
                {
                    if (mpni.Display)
                    {
                        bool blnExists = false;
                        // niveau à ajouter
                        foreach (MasterPageNiveauItem mpniFromTLV in App.arrMasterPageNiveauItems)
                        {
                            if (mpniFromTLV.Description == mpni.Description)
                            {
                                // déjà présent
                                blnExists = true;
                                break;
                            }
                        }
                        if (!blnExists)
                        {
                            MasterPageNiveauItem newNiveauItem = new MasterPageNiveauItem(mpni.Description, "fas-map-marked-alt", mpni.NiveauId, mpni.fileName, mpni.DisplayOrder, mpni.Display);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                App.arrMasterPageNiveauItems.Add(newNiveauItem);
                            });
                        }
                    }
                }
                // niveau à supprimer
                bool blnScheduleSort = false;
                bool blnInclude;
                // Removal pass over the bound list, from the last index down. The queued RemoveAt
                // calls therefore run in falling index order, and each removal leaves the lower
                // indices still to be removed unchanged. Additions queued above go to the end,
                // beyond every index taken here.
                for (int i = App.arrMasterPageNiveauItems.Count - 1; i >= 0; i--)
                {
                    if (i == -1)
                        break;
                    blnInclude = false;
                    foreach (MasterPageNiveauItem mpniFromTLV in arrViewNiveau)
                    {
                        // A bound entry is kept only if a visible level with the same Description
                        // still exists; otherwise it is queued for removal.
                        if (mpniFromTLV.Description == App.arrMasterPageNiveauItems[i].Description && mpniFromTLV.Display)
                        {
                            // déjà présent
                            blnInclude = true;
                            break;
                        }
                    }
                    if (!blnInclude)
                    {
                        // The index is copied on each pass because a for-loop variable is shared
                        // by all closures. Without the copy every queued lambda would see the
                        // loop's final value.
                        int index = i;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            App.arrMasterPageNiveauItems.RemoveAt(index);
                        });
                    }
                }
                // Second pass: queues removal of bound entries whose own Display flag is false.
                for (int i = App.arrMasterPageNiveauItems.Count - 1; i >= 0; i--)
                {
                    if (i == -1)
                        break;
                    if (App.arrMasterPageNiveauItems[i].Display == false)
                    {
                        int index = i;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            App.arrMasterPageNiveauItems.RemoveAt(index);
                        });
                    }
                }

                // ordonne les niveaux selon le champ display order de extendedproperty
                // après les ajouts et retraits mis en file ci-dessus, sur le thread principal
                blnScheduleSort = true;
                // Sorting is queued after the additions and removals, so it runs on the UI thread
                // once they are done. It is a bubble sort from the end: an item with a lower
                // DisplayOrder than its predecessor moves up one place, and any move forces
                // another pass. Example with orders 3,1,2: pass one gives 1,3,2; pass two gives
                // 1,2,3; pass three moves nothing and ends the loop.
                Device.BeginInvokeOnMainThread(() =>
                {
                while (blnScheduleSort)
                {
                    blnScheduleSort = false;
                    for (int i = App.arrMasterPageNiveauItems.Count - 1; i > 0; i--)
                    {
                        if (i == 0)
                            break;
                        if (App.arrMasterPageNiveauItems[i].DisplayOrder < App.arrMasterPageNiveauItems[i - 1].DisplayOrder)
                        {
                            // Move raises a single move notification on the ObservableCollection,
                            // so the list view shifts one row instead of reloading.
                            App.arrMasterPageNiveauItems.Move(i, i - 1);
                            blnScheduleSort = true;  // <<<< Si il y a eu tri il faut recommencer du début.
                        }
                    }
                }
                });

            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Shows cp in the detail area. The app's main page must be a MasterDetailPage whose Detail
        /// is an IconNavigationPage, or the casts throw and the error is reported. With AddToStack
        /// false, the stack is popped to its root without animation and cp is pushed, so cp
        /// replaces whatever was open. With true, cp is pushed over the current page, and Back
        /// returns to it. Unless the shell is in Popover mode, the flyout is closed afterwards.
        /// </summary>
        public async Task OpenDetailContentPageAsync(ContentPage cp, bool AddToStack)
        {
            try
            {
                MasterDetailPage mdp = (MasterDetailPage)Application.Current.MainPage;
                IconNavigationPage navPage = (IconNavigationPage)mdp.Detail;
                navPage.BarTextColor = Color.Black;
                // A PDF page on top is popped on its own before a replacing navigation. The root
                // pop below then handles whatever remains.
                if (navPage.CurrentPage.GetType() == typeof(PDFsPage) && AddToStack == false)
                {
                    await navPage.PopAsync();
                }
                mdp.IsGestureEnabled = true;
                if (AddToStack == false)
                {
                    await navPage.PopToRootAsync(false);
                }
                // Pushed with the default animation, after any pops above have finished.
                await navPage.PushAsync(cp);
                if (App.MyMain.MasterBehavior != MasterBehavior.Popover)
                {
                    App.MyMain.IsPresented = false;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        #region // events //
        /// <summary>
        /// Tap on a level's download icon. The tapped Image's BindingContext is the level item,
        /// which becomes the selected level. Its cached map is deleted and downloaded again.
        /// Without a server connection, an alert is shown and the cached file stays.
        /// </summary>
        private async void OnTapGestureRecognizerTappedDownload(object sender, EventArgs args)
        {
            try
            {
                if (await App.IsServerReachable())
                {
                    App.selectedNiveauItem = (MasterPageNiveauItem)((Image)sender).BindingContext;
                    File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cartes", App.selectedNiveauItem.fileName));
                    await App.planManager.DownloadFile(App.selectedNiveauItem.fileName, "cartes");
                }
                else
                {
                    await DisplayAlert(AppResource.strServerUnavailableError, AppResource.strMsgServerUnavailableImageError, @AppResource.strOk);
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Tap on a top-menu label. Only the Login entry reacts, and only while a user is logged
        /// in. It loads that user by the saved name and pushes the profile editor over the current
        /// page, with the user as binding context.
        /// </summary>
        private async void OnTapGestureRecognizerTappedProfileSelect(object sender, EventArgs e)
        {
            try
            {
                MasterPageItem mpi = (MasterPageItem)((Label)sender).BindingContext;
                if (mpi != null)
                {
                    // For other entries, and for Login while logged out, the tap does nothing
                    // here; the list's ItemSelected handler still deals with the selection.
                    if (mpi.TargetType == typeof(LoginPage))
                    {
                        if (App.IsLoggedIn)
                        {
                            Usager u = App.planRepository.GetUsager(Helpers.Settings.UserName);
                            UsagerItemPage ucip = new UsagerItemPage(u, false);
                            ucip.BindingContext = u;
                            SetPageMenu(ucip.GetType(), ucip);
                            await OpenDetailContentPageAsync(ucip, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Deletes every file in 'cartes' whose name matches '*.edited*', which are the numbered
        /// copies RotateMap writes, so they do not pile up between sessions. A missing folder is
        /// skipped. The first failed delete ends the loop and is reported.
        /// </summary>
        private void CleanupFiles()
        {
            try
            {
                // supprime les fichiers *.edited*
                if (Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cartes")))
                    foreach (string fStr in Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cartes"), "*.edited*"))
                        File.Delete(fStr);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Deletes the top-level files in 'cartes' and 'documents'. Subfolders are left alone. Each
        /// delete has its own empty catch, so one locked file does not stop the rest. Only
        /// folder-level errors reach the status message.
        /// </summary>
        public void ClearAllFiles()
        {
            try
            {
                if (Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cartes")))
                    foreach (string fStr in Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cartes"), "*.*"))
                        try { File.Delete(fStr); } catch { }
                if (Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents")))
                    foreach (string fStr in Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents"), "*.*"))
                        try { File.Delete(fStr); } catch { }

            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Wipes the repository data, then the cached files, then the in-memory lists of levels,
        /// users, reports and quotes. There is no catch here, so a failure goes to the caller and
        /// skips the later steps.
        /// </summary>
        public void ResetAllData()
        {
            App.planRepository.ResetData();
            ClearAllFiles();
            // Clearing the bound level list empties the side menu at once.
            App.arrMasterPageNiveauItems.Clear();
            App.arrUsagers.Clear();
            App.arrRapports.Clear();
            App.arrDevis.Clear();
        }
        /// <summary>
        /// Handles the top menu. Quit closes the app through the platform service. Login while
        /// logged in logs the user out. An entry with a null TargetType toggles management mode.
        /// Any other entry, including Login while logged out, is created by reflection, titled
        /// after the entry, and replaces the detail stack.
        /// </summary>
        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                MasterPageItem item = e.SelectedItem as MasterPageItem;
                string strOrientation = DependencyService.Get<IDeviceOrientation>().GetOrientation();
                if (item != null)
                {
                    if (item.TargetType == typeof(QuitPage))
                    {
                        DependencyService.Get<ICloseApplication>().closeApplication();
                    }
                    else
                    {
                        if (item.TargetType == typeof(LoginPage) && App.IsLoggedIn)
                        {
                            // Logout clears both flags before SetMainMenu, so the rebuilt main
                            // menu reflects the logged-out state.
                            App.IsAdmin = false;
                            App.IsLoggedIn = false;
                            App.SetMainMenu();

                            // retrait des items du menu gauche ajoutés lors de la connexion
                            MasterPageItem mpi = App.arrMasterPageItems.Where(i => i.TargetType == null).FirstOrDefault();
                            if (mpi != null)
                            {
                                App.arrMasterPageItems.Remove(mpi);
                                // Points niveauList back at the levels, in case management mode
                                // had replaced its source.
                                niveauList.ItemsSource = App.arrMasterPageNiveauItems;
                            }

                            PlansPage pp = new PlansPage();
                            SetPageMenu(pp.GetType(), pp);
                            // load page
                            await OpenDetailContentPageAsync(pp, false);
                            // Clearing the selection lets the same entry be chosen again. The null
                            // item this triggers is ignored by the null check.
                            listView.SelectedItem = null;
                        }
                        else
                        {
                            if (item.TargetType == null) 
                            {
                                ToggleGestion(item);
                            }
                            else
                            {
                                (Application.Current.MainPage as MasterDetailPage).IsGestureEnabled = true;
                                // Needs a public parameterless constructor on the target type, and
                                // the type must derive from ContentPage for the cast.
                                var page = (ContentPage)Activator.CreateInstance(item.TargetType);

                                // dynamically adjust title text
                                page.Title = item.Title;
                                App.masterPage.SetPageMenu(page.GetType(), page);

                                await App.masterPage.OpenDetailContentPageAsync(page, false);
                                listView.SelectedItem = null;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Switches niveauList between the map levels and the management list. The entry's Title
        /// names the mode the next tap enters. While it reads 'Gestion', a tap shows
        /// App.arrMasterPageManagementItems, handles taps with GenericList_ItemSelected and sets
        /// the title to 'Visualiser'. The next tap brings back the levels, NiveauList_ItemSelected
        /// and the 'Gestion' title. Each time, the old handler is removed before the new one is
        /// added, so a tap runs only one of them.
        /// </summary>
        private void ToggleGestion(MasterPageItem item)
        {
            // toggle entre gestion / visualiser
            // label texte
            // icone
            // liste d'items

            if (item.Title != "Gestion")
            {
                item.Title = "Gestion";
                item.IconSource = "fas-suitcase";

                niveauList.ItemsSource = App.arrMasterPageNiveauItems;
                niveauList.ItemSelected -= GenericList_ItemSelected;

                niveauList.ItemSelected += NiveauList_ItemSelected;
            }
            else
            {
                item.Title = "Visualiser";
                item.IconSource = "fas-eye";

                niveauList.ItemsSource = App.arrMasterPageManagementItems;
                niveauList.ItemSelected -= NiveauList_ItemSelected;

                niveauList.ItemSelected += GenericList_ItemSelected;
            }
            // Clears the top-menu selection so the toggle entry can be tapped again straight away.
            listView.SelectedItem = null;

        }
        #endregion
        #region // méthodes //
        /// <summary>
        /// Shows a PDF from 'documents', fetching it first when it is not cached. The URL comes
        /// from Settings.GetFileURL. A 302 Found answer is followed by a second GET to its Location
        /// header. Any other answer must have a success status, or EnsureSuccessStatusCode throws
        /// and the error is reported. The body is written to the cache before the PDF page is
        /// pushed over the current page. Without a server connection, an alert is shown.
        /// </summary>
        public async void OpenDocument(string strFilename)
        {
            try
            {
                Stream i_oStream = null;
                if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strFilename)))
                {
                        // A cached file opens at once with no network access. The flyout closes
                        // first unless the shell is in Popover mode.
                        if (App.MyMain.MasterBehavior != MasterBehavior.Popover)
                        {
                            App.MyMain.IsPresented = false;
                        }
                        PDFsPage mpp = new PDFsPage(strFilename, true);
                        SetPageMenu(mpp.GetType(), mpp);
                        await OpenDetailContentPageAsync(mpp, true);
                }
                else
                {
                    if (await App.IsServerReachable())
                    {
                        string strURL = Settings.GetFileURL(strFilename, "documents");

                                using HttpClient httpClient = new HttpClient();
                                using HttpResponseMessage response = await httpClient.GetAsync(strURL);

                                if (response.StatusCode == HttpStatusCode.Found)
                                {
                                    // The redirect target is read from the Location header, and
                                    // the second response's body is streamed into the cache file
                                    // below.
                                    i_oStream = await (await httpClient.GetAsync(response.Headers.Location.AbsoluteUri)).Content.ReadAsStreamAsync();

                                    // File.Create replaces any file with the same name. The using
                                    // block closes it before the PDF page opens the file.
                                    using (Stream output = File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strFilename)))
                                    {
                                        MasterPage.CopyStream(i_oStream, output);
                                    }

                                    if (App.MyMain.MasterBehavior != MasterBehavior.Popover)
                                    {
                                        App.MyMain.IsPresented = false;
                                    }
                                    PDFsPage mpp2 = new PDFsPage(strFilename, true);
                                    SetPageMenu(mpp2.GetType(), mpp2);
                                    await OpenDetailContentPageAsync(mpp2, true);

                                }
                                else
                                {
                                    // EnsureSuccessStatusCode returns the response for a 2xx
                                    // status and throws otherwise. An error answer therefore jumps
                                    // to the catch before any cache file is created.
                                    i_oStream = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync();

                                    using (Stream output = File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strFilename)))
                                    {
                                        CopyStream(i_oStream, output);
                                    }

                                    if (App.MyMain.MasterBehavior != MasterBehavior.Popover)
                                    {
                                        App.MyMain.IsPresented = false;
                                    }
                                    PDFsPage mpp2 = new PDFsPage(strFilename, true);
                                    SetPageMenu(mpp2.GetType(), mpp2);
                                    await OpenDetailContentPageAsync(mpp2, true);
                                }

                        return;
                    }
                    else
                    {
                        await App.masterPage.DisplayAlert(AppResource.strServerUnavailableError, AppResource.strMsgServerUnavailableDocumentError, @AppResource.strOk);
                    }
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Same flow as the single-argument overload, but the file lives in the given subfolder of
        /// the local app data folder, and the PDF page receives that subfolder too.
        /// </summary>
        public async void OpenDocument(string destination, string strFilename)
        {
            try
            {
                Stream i_oStream = null;

                // vérifie si le répertoire de destination existe
                if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), destination)))
                {
                    // Created up front so that File.Create below can write the downloaded copy
                    // into a subfolder that did not exist yet.
                    Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), destination));
                }

                if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), destination, strFilename)))
                {
                        if (App.MyMain.MasterBehavior != MasterBehavior.Popover)
                        {
                            App.MyMain.IsPresented = false;
                        }
                        PDFsPage mpp = new PDFsPage(destination, strFilename, true);
                        SetPageMenu(mpp.GetType(), mpp);
                        await OpenDetailContentPageAsync(mpp, true);
                }
                else
                {
                    if (await App.IsServerReachable())
                    {
                        string strURL = Settings.GetFileURL(strFilename, destination);

                                using HttpClient httpClient = new HttpClient();
                                using HttpResponseMessage response = await httpClient.GetAsync(strURL);

                                if (response.StatusCode == HttpStatusCode.Found)
                                {
                                    i_oStream = await (await httpClient.GetAsync(response.Headers.Location.AbsoluteUri)).Content.ReadAsStreamAsync();

                                    using (Stream output = File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), destination, strFilename)))
                                    {
                                        MasterPage.CopyStream(i_oStream, output);
                                    }

                                    if (App.MyMain.MasterBehavior != MasterBehavior.Popover)
                                    {
                                        App.MyMain.IsPresented = false;
                                    }
                                    PDFsPage mpp2 = new PDFsPage(destination, strFilename, true);
                                    SetPageMenu(mpp2.GetType(), mpp2);
                                    await OpenDetailContentPageAsync(mpp2, true);
                                }
                                else
                                {
                                    i_oStream = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync();

                                    using (Stream output = File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), destination, strFilename)))
                                    {
                                        CopyStream(i_oStream, output);
                                    }

                                    if (App.MyMain.MasterBehavior != MasterBehavior.Popover)
                                    {
                                        App.MyMain.IsPresented = false;
                                    }
                                    PDFsPage mpp2 = new PDFsPage(destination, strFilename, true);
                                    SetPageMenu(mpp2.GetType(), mpp2);
                                    await OpenDetailContentPageAsync(mpp2, true);
                                }
                    }
                    else
                    {
                        await App.masterPage.DisplayAlert(AppResource.strServerUnavailableError, AppResource.strMsgServerUnavailableDocumentError, @AppResource.strOk);
                    }
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Copies input to output in chunks of 8 KiB (8192 bytes) until Read returns 0. Only the
        /// bytes actually read are written: a 20000-byte stream goes out as 8192, 8192 and 3616
        /// bytes. Neither stream is closed here; the callers' using blocks close the output. Errors
        /// are reported instead of being thrown back to the caller.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            try
            {
                byte[] buffer = new byte[8 * 1024];
                int len;
                while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, len);
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Maps a plan name to its file: the first Plan whose Nom equals strPlan gives NomFichier.
        /// The file is then served from the 'documents' cache or downloaded, as in OpenDocument.
        /// </summary>
        public async void OpenPlan(string strPlan)
        {
            try
            {
                string strFilename = "";
                // A linear scan of every plan in the repository, stopped by break at the first
                // match.
                foreach (Plan p in App.planRepository.GetAllPlan())
                {
                    if (p.Nom == strPlan)
                    {
                        strFilename = p.NomFichier;
                        break;
                    }
                }

                Stream i_oStream = null;
                if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strFilename)))
                {
                        if (App.MyMain.MasterBehavior != MasterBehavior.Popover)
                        {
                            App.MyMain.IsPresented = false;
                        }
                        PDFsPage mpp = new PDFsPage(strFilename, true);
                        SetPageMenu(mpp.GetType(), mpp);
                        await OpenDetailContentPageAsync(mpp, true);
                }
                else
                {
                    if (await App.IsServerReachable())
                    {
                        string strURL = Settings.GetFileURL(strFilename, "documents");

                                using HttpClient httpClient = new HttpClient();
                                using HttpResponseMessage response = await httpClient.GetAsync(strURL);

                                if (response.StatusCode == HttpStatusCode.Found)
                                {
                                    i_oStream = await (await httpClient.GetAsync(response.Headers.Location.AbsoluteUri)).Content.ReadAsStreamAsync();

                                    using (Stream output = File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strFilename)))
                                    {
                                        MasterPage.CopyStream(i_oStream, output);
                                    }

                                    if (App.MyMain.MasterBehavior != MasterBehavior.Popover)
                                    {
                                        App.MyMain.IsPresented = false;
                                    }
                                    PDFsPage mpp2 = new PDFsPage(strFilename, true);
                                    SetPageMenu(mpp2.GetType(), mpp2);
                                    await OpenDetailContentPageAsync(mpp2, true);
                                }
                                else
                                {
                                    i_oStream = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync();

                                    using (Stream output = File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strFilename)))
                                    {
                                        CopyStream(i_oStream, output);
                                    }

                                    if (App.MyMain.MasterBehavior != MasterBehavior.Popover)
                                    {
                                        App.MyMain.IsPresented = false;
                                    }
                                    PDFsPage mpp2 = new PDFsPage(strFilename, true);
                                    SetPageMenu(mpp2.GetType(), mpp2);
                                    await OpenDetailContentPageAsync(mpp2, true);
                                }
                    }
                    else
                    {
                        await App.masterPage.DisplayAlert(AppResource.strServerUnavailableError, AppResource.strMsgServerUnavailableDocumentError, @AppResource.strOk);
                    }
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Same lookup for procedures: the first Procedure whose Nom matches gives the file name.
        /// It is then opened from the 'documents' cache or downloaded there, and shown over the
        /// current page.
        /// </summary>
        public async void OpenProcedure(string strProcedure)
        {
            try
            {
                string strFilename = "";
                foreach (Procedure p in App.planRepository.GetAllProcedures())
                {
                    if (p.Nom == strProcedure)
                    {
                        strFilename = p.NomFichier;
                        break;
                    }
                }

                Stream i_oStream = null;
                if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strFilename)))
                {
                        if (App.MyMain.MasterBehavior != MasterBehavior.Popover)
                        {
                            App.MyMain.IsPresented = false;
                        }
                        PDFsPage mpp = new PDFsPage(strFilename, true);
                        SetPageMenu(mpp.GetType(), mpp);
                        await OpenDetailContentPageAsync(mpp, true);
                }
                else
                {
                    if (await App.IsServerReachable())
                    {
                        string strURL = Settings.GetFileURL(strFilename, "documents");

                                using HttpClient httpClient = new HttpClient();
                                using HttpResponseMessage response = await httpClient.GetAsync(strURL);

                                if (response.StatusCode == HttpStatusCode.Found)
                                {
                                    i_oStream = await (await httpClient.GetAsync(response.Headers.Location.AbsoluteUri)).Content.ReadAsStreamAsync();

                                    using (Stream output = File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strFilename)))
                                    {
                                        MasterPage.CopyStream(i_oStream, output);
                                    }

                                    if (App.MyMain.MasterBehavior != MasterBehavior.Popover)
                                    {
                                        App.MyMain.IsPresented = false;
                                    }
                                    PDFsPage mpp2 = new PDFsPage(strFilename, true);
                                    SetPageMenu(mpp2.GetType(), mpp2);
                                    await OpenDetailContentPageAsync(mpp2, true);
                                }
                                else
                                {
                                    i_oStream = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync();

                                    using (Stream output = File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strFilename)))
                                    {
                                        CopyStream(i_oStream, output);
                                    }

                                    if (App.MyMain.MasterBehavior != MasterBehavior.Popover)
                                    {
                                        App.MyMain.IsPresented = false;
                                    }
                                    PDFsPage mpp2 = new PDFsPage(strFilename, true);
                                    SetPageMenu(mpp2.GetType(), mpp2);
                                    await OpenDetailContentPageAsync(mpp2, true);
                                }
                    }
                    else
                    {
                        await App.masterPage.DisplayAlert(AppResource.strServerUnavailableError, AppResource.strMsgServerUnavailableDocumentError, @AppResource.strOk);
                    }
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Report version of the name-to-file lookup. The first Rapport whose Nom matches decides
        /// the file, which then goes through the same cache-or-download path into 'documents'.
        /// </summary>
        public async void OpenRapport(string strRapport)
        {
            try
            {
                string strFilename = "";
                foreach (Rapport p in App.planRepository.GetAllRapports())
                {
                    if (p.Nom == strRapport)
                    {
                        strFilename = p.NomFichier;
                        break;
                    }
                }

                Stream i_oStream = null;
                if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strFilename)))
                {
                        if (App.MyMain.MasterBehavior != MasterBehavior.Popover)
                        {
                            App.MyMain.IsPresented = false;
                        }
                        PDFsPage mpp = new PDFsPage(strFilename, true);
                        SetPageMenu(mpp.GetType(), mpp);
                        await OpenDetailContentPageAsync(mpp, true);
                }
                else
                {
                    if (await App.IsServerReachable())
                    {
                        string strURL = Settings.GetFileURL(strFilename, "documents");

                                using HttpClient httpClient = new HttpClient();
                                using HttpResponseMessage response = await httpClient.GetAsync(strURL);

                                if (response.StatusCode == HttpStatusCode.Found)
                                {
                                    i_oStream = await (await httpClient.GetAsync(response.Headers.Location.AbsoluteUri)).Content.ReadAsStreamAsync();

                                    using (Stream output = File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strFilename)))
                                    {
                                        MasterPage.CopyStream(i_oStream, output);
                                    }

                                    if (App.MyMain.MasterBehavior != MasterBehavior.Popover)
                                    {
                                        App.MyMain.IsPresented = false;
                                    }
                                    PDFsPage mpp2 = new PDFsPage(strFilename, true);
                                    SetPageMenu(mpp2.GetType(), mpp2);
                                    await OpenDetailContentPageAsync(mpp2, true);
                                }
                                else
                                {
                                    i_oStream = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync();

                                    using (Stream output = File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strFilename)))
                                    {
                                        CopyStream(i_oStream, output);
                                    }

                                    if (App.MyMain.MasterBehavior != MasterBehavior.Popover)
                                    {
                                        App.MyMain.IsPresented = false;
                                    }
                                    PDFsPage mpp2 = new PDFsPage(strFilename, true);
                                    SetPageMenu(mpp2.GetType(), mpp2);
                                    await OpenDetailContentPageAsync(mpp2, true);
                                }
                    }
                    else
                    {
                        await App.masterPage.DisplayAlert(AppResource.strServerUnavailableError, AppResource.strMsgServerUnavailableDocumentError, @AppResource.strOk);
                    }
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Quote version: the first Devis with a matching Nom gives NomFichier. That file is opened
        /// from 'documents' or fetched first, following the 302 Found redirect by hand when the
        /// server sends one.
        /// </summary>
        public async void OpenDevis(string strDevis)
        {
            try
            {
                string strFilename = "";
                foreach (Devis d in App.planRepository.GetAllDevis())
                {
                    if (d.Nom == strDevis)
                    {
                        strFilename = d.NomFichier;
                        break;
                    }
                }

                Stream i_oStream = null;
                if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strFilename)))
                {
                        if (App.MyMain.MasterBehavior != MasterBehavior.Popover)
                        {
                            App.MyMain.IsPresented = false;
                        }
                        PDFsPage mpp = new PDFsPage(strFilename, true);
                        SetPageMenu(mpp.GetType(), mpp);
                        await OpenDetailContentPageAsync(mpp, true);
                }
                else
                {
                    if (await App.IsServerReachable())
                    {
                        string strURL = Settings.GetFileURL(strFilename, "documents");

                                using HttpClient httpClient = new HttpClient();
                                using HttpResponseMessage response = await httpClient.GetAsync(strURL);

                                if (response.StatusCode == HttpStatusCode.Found)
                                {
                                    i_oStream = await (await httpClient.GetAsync(response.Headers.Location.AbsoluteUri)).Content.ReadAsStreamAsync();

                                    using (Stream output = File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strFilename)))
                                    {
                                        MasterPage.CopyStream(i_oStream, output);
                                    }

                                    if (App.MyMain.MasterBehavior != MasterBehavior.Popover)
                                    {
                                        App.MyMain.IsPresented = false;
                                    }
                                    PDFsPage mpp2 = new PDFsPage(strFilename, true);
                                    SetPageMenu(mpp2.GetType(), mpp2);
                                    await OpenDetailContentPageAsync(mpp2, true);
                                }
                                else
                                {
                                    i_oStream = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync();

                                    using (Stream output = File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strFilename)))
                                    {
                                        CopyStream(i_oStream, output);
                                    }

                                    if (App.MyMain.MasterBehavior != MasterBehavior.Popover)
                                    {
                                        App.MyMain.IsPresented = false;
                                    }
                                    PDFsPage mpp2 = new PDFsPage(strFilename, true);
                                    SetPageMenu(mpp2.GetType(), mpp2);
                                    await OpenDetailContentPageAsync(mpp2, true);
                                }
                    }
                    else
                    {
                        await App.masterPage.DisplayAlert(AppResource.strServerUnavailableError, AppResource.strMsgServerUnavailableDocumentError, @AppResource.strOk);
                    }
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Reloads App.loggedUsager from the repository by the saved user name, then pushes a
        /// UsagerItemPage built without arguments over the current page. SetPageMenu gives it the
        /// profile buttons. Toolbar 'Profile' taps reach here through Item_Clicked.
        /// </summary>
        public async void OpenProfile()
        {
            try
            {
                App.loggedUsager = App.planRepository.GetUsager(Helpers.Settings.UserName);
                UsagerItemPage ucip = new UsagerItemPage();

                SetPageMenu(ucip.GetType(), ucip);
                await OpenDetailContentPageAsync(ucip, true);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Shows the procedures list as an animated popup through Rg.Plugins.Popup, above the
        /// current page instead of in the detail stack, so no toolbar is set up for it.
        /// </summary>
        public async void OpenProcedures()
        {
            try
            {
                ProceduresPopupPage ppp = new ProceduresPopupPage();
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(ppp, true);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        public async void OpenMap()
        {
            try
            {
                TodoListPage mp = new TodoListPage();
                SetPageMenu(mp.GetType(), mp);
                await OpenDetailContentPageAsync(mp, true);
            }
            catch(Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Pushes the users page over the current page. SetPageMenu adds the add-user button for
        /// admins.
        /// </summary>
        public async void OpenUsagers()
        {
            try
            {
                UsagersPage up = new UsagersPage();
                SetPageMenu(up.GetType(), up);
                await OpenDetailContentPageAsync(up, true);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Forces a fresh copy of a map. When the server can be reached, the cached file is
        /// deleted, downloaded again, and a MapPage replaces the detail stack. Otherwise only an
        /// alert appears and the cached file stays. Unlike NiveauList_ItemSelected, the page title
        /// is not set here.
        /// </summary>
        public async void DownloadMap(string strFilename)
        {
            try
            {
                if (await App.IsServerReachable())
                {
                    // supprimer le fichier
                    File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cartes", strFilename));
                    await App.planManager.DownloadFile(strFilename, "cartes");
                    MapPage mp = new MapPage();
                    SetPageMenu(mp.GetType(), mp);
                    await OpenDetailContentPageAsync(mp, false);
                }
                else
                {
                    await DisplayAlert(AppResource.strServerUnavailableError, AppResource.strMsgServerUnavailableImageError, @AppResource.strOk);
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Quiet version of DownloadMap used by the startup refresh. It downloads the map again
        /// only when the server answers, and opens no page and shows no alert. An unreachable
        /// server leaves the cached file as it was.
        /// </summary>
        public async void RefreshMap (string strFilename)
        {
            try
            {
                if (await App.IsServerReachable())
                {
                    // supprimer le fichier
                    string fileToDelete = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cartes", strFilename);
                    // Checked first so that a map not cached yet goes straight to download.
                    if (File.Exists(fileToDelete))
                        File.Delete(fileToDelete);

                    // va chercher le fichier car la date du fichier n'est pas synchronisé avec le serveur
                    await App.planManager.DownloadFile(strFilename, "cartes");
                }
            }
            catch(Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        public void RotateMap(string strFilename)
        {
            try
            {
                var _filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cartes", strFilename);
                // TaskScheduler.FromCurrentSynchronizationContext needs a synchronization context
                // on the calling thread, so RotateMap must be called from the UI thread; the
                // continuation then runs there, after the copy has finished.
                Task.Factory.StartNew(() =>
                {
                    bool blnExits = false;
                    int i = 0;
                    string strFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cartes");
                    while (!blnExits)
                    {
                        if (!File.Exists(Path.Combine(strFolder, strFilename + ".edited(" + i.ToString() + ")")))
                        {
                            // Overwrite is allowed, although the existence check just above means
                            // the name is free at this point.
                            File.Copy(_filename, _filename + ".edited(" + i.ToString() + ")", true);
                            strFileToOpen = _filename + ".edited(" + i.ToString() + ")"; // nouveau nom
                            blnExits = true;
                        }
                        i += 1;
                    }
                }).ContinueWith(async (task) =>
                {
                    using FileStream fs = new FileStream(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cartes", strFileToOpen), FileMode.Open, FileAccess.Read);

                    // strFileToOpen is already a full path. Path.Combine returns a rooted last
                    // argument unchanged, so the stream above opens the copy itself. Its bytes are
                    // gathered into one array because RotateImage takes a byte array.
                    byte[] buffer;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        fs.CopyTo(ms);
                        buffer = ms.ToArray();
                    }

                    var resized = await DependencyService.Get<IDependency>().RotateImage(buffer);
                    resizedImage = resized;
                    MemoryStream mem = new MemoryStream(resizedImage);
                    // The rotated bytes are saved under App.selectedNiveauItem.fileName in
                    // 'cartes', not under strFilename. The result of SaveFile is not checked.
                    var resultat = DependencyService.Get<IDependency>().SaveFile(mem, App.selectedNiveauItem.fileName, "cartes");
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Rebuilds a page's toolbar from the type's simple name, the login state and admin rights.
        /// Type-specific buttons come first. Logged-in users then get the profile editor's
        /// Cancel/Save, the admin extras and Profile, and Refresh is always last. Example: an admin
        /// on a PDFsPage gets Print, Download, Book, Delete, Users (secondary), Profile, Refresh.
        /// Every button's CommandParameter is later turned into a message by Item_Clicked.
        /// </summary>
        public void SetPageMenu(Type t, ContentPage page)
        {
            try
            {
                List<IconToolbarItem> actions = new List<IconToolbarItem>();
                // Matching is on t.Name alone, so the namespace plays no part and only these exact
                // class names get extra buttons.
                switch (t.Name)
                {
                    case "PDFsPage":
                        IconToolbarItem mPrint = new IconToolbarItem()
                        {
                            IconImageSource = "fas-print",
                            Text = AppResource.strPrint,
                            Order = ToolbarItemOrder.Primary,
                            CommandParameter = "Print"
                        };
                        actions.Add(mPrint);
                        IconToolbarItem mDownload = new IconToolbarItem()
                        {
                            IconImageSource = "fas-download",
                            Text = AppResource.strDownload,
                            Order = ToolbarItemOrder.Primary,
                            CommandParameter = "Download"
                        };
                        actions.Add(mDownload);
                        IconToolbarItem mProcedure = new IconToolbarItem()
                        {
                            IconImageSource = "fas-book",
                            Text = AppResource.strProcedure,
                            Order = ToolbarItemOrder.Primary,
                            CommandParameter = "Book"
                        };
                        actions.Add(mProcedure);
                        break;
                    case "MapPage":
                        // The filter button is added on Android only. Other platforms get just
                        // Download and Refresh on a map page.
                        if (Device.RuntimePlatform == "Android")
                        {
                            IconToolbarItem mFilter = new IconToolbarItem()
                            {
                                IconImageSource = "fas-filter",
                                Text = AppResource.strFilter,
                                Order = ToolbarItemOrder.Primary,
                                CommandParameter = "Filter"
                            };
                            actions.Add(mFilter);
                        }
                        IconToolbarItem mDownload2 = new IconToolbarItem()
                        {
                            IconImageSource = "fas-download",
                            Text = AppResource.strDownload,
                            Order = ToolbarItemOrder.Primary,
                            CommandParameter = "Download"
                        };
                        actions.Add(mDownload2);
                        break;
                    case "ConfsPage":
                        IconToolbarItem mSave = new IconToolbarItem()
                        {
                            IconImageSource = "fas-save",
                            Text = AppResource.strSave,
                            Order = ToolbarItemOrder.Primary,
                            CommandParameter = "Save"
                        };
                        actions.Add(mSave);
                        break;
                }
                if (App.IsLoggedIn)
                {
                    // 'PlansPage' has an empty case, so it gets only the general logged-in
                    // buttons.
                    switch (t.Name)
                    {
                        case "PlansPage":
                            break;
                        case "UsagerItemPage":
                            IconToolbarItem mCancel = new IconToolbarItem()
                            {
                                IconImageSource = "fas-ban",
                                Text = AppResource.strCancel,
                                Order = ToolbarItemOrder.Primary,
                                CommandParameter = "Cancel"
                            };
                            actions.Add(mCancel);
                            IconToolbarItem mSave2 = new IconToolbarItem()
                            {
                                IconImageSource = "fas-save",
                                Text = AppResource.strSave,
                                Order = ToolbarItemOrder.Primary,
                                CommandParameter = "Save"
                            };
                            actions.Add(mSave2);
                            break;
                    }
                    if (App.IsAdmin)
                    {
                        switch (t.Name)
                        {
                            case "PDFsPage":
                                IconToolbarItem mDelete2 = new IconToolbarItem()
                                {
                                    IconImageSource = "fas-trash-alt",
                                    Text = AppResource.strRemove,
                                    Order = ToolbarItemOrder.Primary,
                                    CommandParameter = "Delete"
                                };
                                actions.Add(mDelete2);
                                break;
                            case "UsagerItemPage":
                                IconToolbarItem mDelete = new IconToolbarItem()
                                {
                                    IconImageSource = "fas-trash-alt",
                                    Text = AppResource.strDelete,
                                    Order = ToolbarItemOrder.Primary,
                                    CommandParameter = "Delete"
                                };
                                actions.Add(mDelete);
                                break;
                            case "UsagersPage":
                                IconToolbarItem mAddUser = new IconToolbarItem()
                                {
                                    IconImageSource = "fas-user-plus",
                                    Text = AppResource.strAdding,
                                    Order = ToolbarItemOrder.Primary,
                                    CommandParameter = "Ajouter"
                                };
                                actions.Add(mAddUser);
                                break;
                        }
                        // Users goes in the secondary toolbar area and is added on every page
                        // while an admin is logged in.
                        IconToolbarItem mUsers = new IconToolbarItem()
                        {
                            IconImageSource = "fas-users",
                            Text = AppResource.strUsers,
                            Order = ToolbarItemOrder.Secondary,
                            CommandParameter = "Usagers"
                        };
                        actions.Add(mUsers);
                    }
                    IconToolbarItem mProfile = new IconToolbarItem()
                    {
                        IconImageSource = "fas-user",
                        Text = AppResource.strProfile,
                        Order = ToolbarItemOrder.Primary,
                        CommandParameter = "Profile"
                    };
                    actions.Add(mProfile);
                }
                IconToolbarItem mRefresh = new IconToolbarItem()
                {
                    IconImageSource = "fas-sync",
                    Text = AppResource.strRefresh,
                    Order = ToolbarItemOrder.Primary,
                    CommandParameter = "Refresh"
                };
                actions.Add(mRefresh);
                // load the page with the actions
                page.ToolbarItems.Clear();
                // The toolbar is cleared just before this loop, so calling SetPageMenu again on
                // the same page replaces its buttons instead of doubling them. Each new item is
                // wired to the static Item_Clicked.
                foreach (IconToolbarItem action in actions)
                {
                   page.ToolbarItems.Add(action);
                   action.Clicked += Item_Clicked;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Static relay for toolbar taps. The tapped MenuItem's CommandParameter is mapped to a
        /// MessagingCenter message, mostly 'On' plus the parameter ('Print' sends 'OnPrint';
        /// 'Ajouter' sends 'OnAjouter'). Every message is sent with App.masterPage as sender, so
        /// subscribers must register for MasterPage messages. 'Profile' instead opens the profile
        /// page directly. A parameter that matches no case does nothing.
        /// </summary>
        static void Item_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A CommandParameter that is not a string becomes null through 'as' and matches no
                // case.
                var s = (sender as MenuItem).CommandParameter as string;
                switch (s)
                {
                    case "Home":
                        MessagingCenter.Send(App.masterPage, "OnHome");
                        break;
                    case "Add":
                        MessagingCenter.Send(App.masterPage, "OnAdd");
                        break;
                    case "Book":
                        MessagingCenter.Send(App.masterPage, "OnBook");
                        break;
                    case "Upload":
                        MessagingCenter.Send(App.masterPage, "OnUpload");
                        break;
                    case "Delete":
                        MessagingCenter.Send(App.masterPage, "OnDelete");
                        break;
                    case "Profile":
                        App.masterPage.OpenProfile();
                        break;
                    case "Preview":
                        MessagingCenter.Send(App.masterPage, "OnPreview");
                        break;
                    case "Usagers":
                        MessagingCenter.Send(App.masterPage, "OnUsagers");
                        break;
                    case "Refresh":
                        MessagingCenter.Send(App.masterPage, "OnRefresh");
                        break;
                    case "Reinitialiser":
                        MessagingCenter.Send(App.masterPage, "OnReinitialiser");
                        break;
                    case "Save":
                        MessagingCenter.Send(App.masterPage, "OnSave");
                        break;
                    case "SaveTemplate":
                        MessagingCenter.Send(App.masterPage, "OnSaveTemplate");
                        break;
                    case "Cancel":
                        MessagingCenter.Send(App.masterPage, "OnCancel");
                        break;
                    case "Ajouter":
                        MessagingCenter.Send(App.masterPage, "OnAjouter");
                        break;
                    case "Export":
                        MessagingCenter.Send(App.masterPage, "OnExport");
                        break;
                    case "Columns":
                        MessagingCenter.Send(App.masterPage, "OnColumns");
                        break;
                    case "Print":
                        MessagingCenter.Send(App.masterPage, "OnPrint");
                        break;
                    case "Filter":
                        MessagingCenter.Send(App.masterPage, "OnFilter");
                        break;
                    case "Share":
                        MessagingCenter.Send(App.masterPage, "OnShare");
                        break;
                    case "Download":
                        MessagingCenter.Send(App.masterPage, "OnDownload");
                        break;
                    case "Rotate":
                        MessagingCenter.Send(App.masterPage, "OnRotate");
                        break;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Deletes a file in the local app data folder itself when strDestination is "", and in the
        /// named subfolder otherwise. A missing file is skipped, and a failed delete is ignored, so
        /// the caller gets no sign either way.
        /// </summary>
        public void DeleteFile(string strFilename, string strDestination)
        {
            string strPath = "";
            if (strDestination == "")
            {
                strPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), strFilename);
            }
            else
            {
                strPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), strDestination, strFilename);
            }
            if (File.Exists(strPath))
            {
                try
                {
                    File.Delete(strPath);
                }
                catch { }
            }
        }
        #endregion
    }
    #endregion
}
