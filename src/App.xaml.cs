/*
 * Sets up the application's shared state at launch and provides static helpers that pages use to
 * build menus and check the server. The constructor reads stored settings to see whether a server
 * URL is set and to choose the UI culture. It then registers icon fonts, creates the shared
 * collections and plan repository, builds and styles the master-detail main page, and subscribes
 * to display and connectivity events. Static flags such as IsLoggedIn, IsAdmin and IsConnected are
 * shared by all callers: the menu builders read them, and the reachability checks write
 * IsConnected and recolor the network indicator on a main menu item. Caught errors go to the
 * static masterPage's SetStatusMessage and are not rethrown.
 */
using DaldaNor.Helpers;
using DaldaNor.XAML;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using DaldaNor.Resx;
using System.IO;
using System.Globalization;
using DaldaNor.Interfaces;
using Syncfusion.Licensing;
using Xamarin.Essentials;
using DaldaNor.Models;
using Plugin.Iconize;
using Plugin.Iconize.Fonts;

namespace DaldaNor
{
    public partial class App : Application
    {
        /// <summary>
        /// Icons come in pairs. The STR_ constant is the Iconize key assigned to IconImageSource or
        /// IconSource in this class, and the matching HEX_ constant holds the same icon as a glyph
        /// character string.
        /// </summary>
        public const string STR_I_ICON = "fas-info";
        public const string HEX_I_ICON = "\uf129";
        public const string STR_UPLOAD_ICON = "fas-upload";
        public const string HEX_UPLOAD_ICON = "\uf093";
        public const string STR_BOOK_ICON = "fas-book";
        public const string HEX_BOOK_ICON = "\uf02d";
        public const string STR_SHARE_ICON = "fas-share-square";
        public const string HEX_SHARE_ICON = "\uf14d";
        public const string STR_EXPORT_ICON = "fas-database";
        public const string HEX_EXPORT_ICON = "\uf1c0";
        public const string STR_PLUS_ICON = "fas-plus";
        public const string HEX_PLUS_ICON = "\uf067";
        public const string STR_MANAGE_ICON = "fas-suitcase";
        public const string HEX_MANAGE_ICON = "\uf0f2";
        public const string STR_PREVIEW_ICON = "fas-eye";
        public const string HEX_PREVIEW_ICON = "\uf06e";
        public const string STR_SOMMAIRE_ICON = "fas-table";
        public const string HEX_SOMMAIRE_ICON = "\uf0ce";
        public const string STR_CHEVRONDOWN_ICON = "fas-chevron-down";
        public const string HEX_CHEVRONDOWN_ICON = "\uf078";
        public const string STR_FILTER_ICON = "fas-filter";
        public const string HEX_FILTER_ICON = "\uf0b0";
        public const string STR_COLUMNS_ICON = "fas-columns";
        public const string HEX_COLUMNS_ICON = "\uf0db";
        public const string STR_SAVETEMPLATE_ICON = "fas-file-import";
        public const string HEX_SAVETEMPLATE_ICON = "\uf56f";
        public const string STR_SAVE_ICON = "fas-save";
        public const string HEX_SAVE_ICON = "\uf0c7";
        public const string STR_CANCEL_ICON = "fas-ban";
        public const string HEX_CANCEL_ICON = "\uf05e";
        public const string STR_DELETE_ICON = "fas-trash-alt";
        public const string HEX_DELETE_ICON = "\uf2ed";
        public const string STR_DOWNLOAD_ICON = "fas-download";
        public const string HEX_DOWNLOAD_ICON = "\uf019";
        public const string STR_ROTATE_ICON = "fas-redo";
        public const string HEX_ROTATE_ICON = "\uf01e";
        public const string STR_USERS_ICON = "fas-users";
        public const string HEX_USERS_ICON = "\uf0c0";
        public const string STR_USER_ICON = "fas-user";
        public const string HEX_USER_ICON = "\uf007";
        public const string STR_ADDUSER_ICON = "fas-user-plus";
        public const string HEX_ADDUSER_ICON = "\uf234";
        public const string STR_SIGNIN_ICON = "fas-sign-in-alt";
        public const string HEX_SIGNIN_ICON = "\uf2f6";
        public const string STR_SIGNOUT_ICON = "fas-sign-out-alt";
        public const string HEX_SIGNOUT_ICON = "\uf2f5";
        public const string STR_POWER_ICON = "fas-power-off";
        public const string HEX_POWER_ICON = "\uf011";
        public const string STR_NETWORK_ICON = "fas-wifi";
        public const string HEX_NETWORK_ICON = "\uf1eb";
        public const string STR_NONETWORK_ICON = "fas-broadcast-tower";
        public const string HEX_NONETWORK_ICON = "\uf519";
        public const string STR_PLANS_ICON = "fas-map";
        public const string HEX_PLANS_ICON = "\uf279";
        public const string STR_MAP_ICON = "fas-map-marked-alt";
        public const string HEX_MAP_ICON = "\uf5a0";
        public const string STR_MAPMARKER_ICON = "fas-map-marker";
        public const string HEX_MAPMARKER_ICON = "\uf041";
        public const string STR_MAPMARKERALT_ICON = "fas-map-marker-alt";
        public const string HEX_MAPMARKERALT_ICON = "\uf3c5";
        public const string STR_PDF_ICON = "fas-file-pdf";
        public const string HEX_PDF_ICON = "\uf1c1";
        public const string STR_HAMBURGER_ICON = "fas-bars";
        public const string HEX_HAMBURGER_ICON = "\uf0c9";
        public const string STR_CHECKED_ICON = "fas-check-square";
        public const string HEX_CHECKED_ICON = "\uf14a";
        public const string STR_UNCHECKED_ICON = "fas-square";
        public const string HEX_UNCHECKED_ICON = "\uf0c8";
        public const string STR_EDIT_ICON = "fas-pencil-alt";
        public const string HEX_EDIT_ICON = "\uf303";
        public const string STR_PRINT_ICON = "fas-print";
        public const string HEX_PRINT_ICON = "\uf02f";
        public const string STR_REFRESH_ICON = "fas-sync";
        public const string HEX_REFRESH_ICON = "\uf021";
        public const string STR_SETTINGS_ICON = "fas-cogs";
        public const string HEX_SETTINGS_ICON = "\uf085";
        public const string STR_RAPPORT_ICON = "fas-file-invoice";
        public const string HEX_RAPPORT_ICON = "\uf570";
        public const string STR_DEVIS_ICON = "fas-receipt";
        public const string HEX_DEVIS_ICON = "\uf543";
        public const string STR_SOUSTYPECHANTIER_ICON = "fas-ellipsis-v";
        public const string HEX_SOUSTYPECHANTIER_ICON = "\uf142";
        public const string STR_TYPECHANTIER_ICON = "fas-list-ul";
        public const string HEX_TYPECHANTIER_ICON = "\uf0ca";
        public const string STR_CHANTIER_ICON = "fas-hard-hat";
        public const string HEX_CHANTIER_ICON = "\uf807";

        /// <summary>
        /// Static flags that all pages share. IsLoggedIn and IsAdmin decide which toolbar items
        /// SetPageMenu adds and which label SetMainMenu shows.
        /// </summary>
        public static bool IsLoggedIn = false;
        public static bool IsAdmin = false;
        public static bool IsManagementMode = false;
        /// <summary>
        /// Set once in the constructor, from whether the stored server URL is empty.
        /// </summary>
        public static bool IsServerBinded = false;
        public static bool IsUpdateRunning = false;
        /// <summary>
        /// Two methods write this flag. IsServerReachable sets it from an HTTP ping of the server.
        /// HandleConnectivityChanged sets it only from device network access. Its value therefore
        /// depends on which one ran last.
        /// </summary>
        public static bool IsConnected; // Permet de savoir si le serveur est accessible
        public static double ScreenWidth;
        public static double ScreenHeight;
        /// <summary>
        /// The constructor creates planRepository and planManager; the repository is opened on the
        /// database path it receives.
        /// </summary>
        public static PlanRepository planRepository { get; set; }
        public static PlanManager planManager { get; set; }
        public static Plan selectedPlan { get; set; }
        public static Plan selectedProcedure { get; set; }
        public static IPrintDocument selectedPDF { get; set; }
        public static Usager loggedUsager { get; set; }
        public static bool blnNewRelease = false;
        public static bool blnTitlesVisible = true;

        /// <summary>
        /// Of these collections, the constructor creates only arrMasterPageItems,
        /// arrMasterPageNiveauItems, arrMasterPageTypeItems and arrUsagers.
        /// </summary>
        public static ObservableCollection<MasterPageGenericItem> arrMasterPageGenericItems { get; set; }
        public static ObservableCollection<MasterPageGenericItem> arrMasterPageManagementItems { get; set; }
        /// <summary>
        /// Code here addresses this list both by position and by type. Index 2, or 3 for an admin
        /// on UWP, carries the network indicator, and SetMainMenu looks up the entry whose
        /// TargetType is LoginPage. The list must hold enough items before the connectivity
        /// handlers run, or the indexer throws.
        /// </summary>
        public static ObservableCollection<MasterPageItem> arrMasterPageItems { get; set; }
        public static ObservableCollection<MasterPageNiveauItem> arrMasterPageNiveauItems { get; set; }
        public static ObservableCollection<Procedure> arrProcedures { get; set; }
        public static ObservableCollection<Rapport> arrRapports { get; set; }
        public static ObservableCollection<Devis> arrDevis { get; set; }
        public static ObservableCollection<Chantier> arrChantier { get; set; }
        public static ObservableCollection<TypeChantier> arrTypeChantier { get; set; }
        public static ObservableCollection<SousTypeChantier> arrSousTypeChantier { get; set; }
        public static ObservableCollection<Usager> arrUsagers { get; set; }
        public static ObservableCollection<MasterPageTypeItem> arrMasterPageTypeItems { get; set; }

        /// <summary>
        /// Refers to the same MainPage instance the constructor assigns to Application.MainPage.
        /// </summary>
        public static MasterDetailPage MyMain;

        /// <summary>
        /// Every catch block in this class reports through SetStatusMessage on this property. Only
        /// the constructor's catch uses the null-conditional form.
        /// </summary>
        public static MasterPage masterPage { get; set; }

        public static MasterPageNiveauItem selectedNiveauItem { get; set; }
        public static object selectedNiveauClickedItem { get; set; }
        public static MapPage activeMapPage { get; set; }

        /// <summary>
        /// dbPath is the database file location. An empty string selects a default path under local
        /// application data.
        /// </summary>
        public App(string dbPath)
        {
            try
            {
                InitializeComponent();

                // Si le paramètre n'existe pas (première fois), On met faux pour lancer la page de configuration
                IsServerBinded = Settings.ServerURL == "" ? false : true;

                // Subscribed at startup so that display changes become messages and network
                // changes update IsConnected and the menu icon for the whole app lifetime.
                DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
                Connectivity.ConnectivityChanged += HandleConnectivityChanged;

                // The component license is registered before any page is built further down the
                // constructor.
                SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

                // Setting the current culture of the platform to be used by AppResource file to set language
                if (Settings.Language == string.Empty)
                {
                    // An empty language setting falls back to fr-CA. Both branches set the
                    // platform locale through the ILocalise dependency and AppResource.Culture, so
                    // localized strings resolve in the chosen culture. An invalid culture name
                    // makes CultureInfo throw, which skips the rest of the setup and lands in the
                    // catch.
                    CultureInfo ci = new CultureInfo("fr-CA");
                    DependencyService.Get<ILocalise>().SetLocale(ci);
                    AppResource.Culture = ci;
                }
                else
                {
                    // Sinon, on met la langue en mémoire pour cette langue
                    CultureInfo ci = new CultureInfo(Settings.Language);
                    DependencyService.Get<ILocalise>().SetLocale(ci);
                    AppResource.Culture = ci;
                }

                // Registers the regular, brands and solid font modules so that icon keys like the
                // STR_ constants resolve. This runs before the main page and its toolbars are
                // created.
                Iconize.With(new FontAwesomeRegularModule())
                   .With(new FontAwesomeBrandsModule())
                   .With(new FontAwesomeSolidModule());

                // initialize the item collection
                arrMasterPageItems = new ObservableCollection<MasterPageItem>();
                // These collections and the plan manager exist before MainPage is constructed
                // below.
                arrMasterPageNiveauItems = new ObservableCollection<MasterPageNiveauItem>();
                arrMasterPageTypeItems = new ObservableCollection<MasterPageTypeItem>();
                planManager = new PlanManager();
                // Only an exact empty string triggers the default. For example, "" becomes
                // LocalApplicationData combined with plansdb.db3, while any other value is passed
                // to PlanRepository as given.
                if (dbPath == "")
                {
                    // Méthode permettant de pouvoir accéder à la la racine Android partout...
                    dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "plansdb.db3");
                }
                planRepository = new PlanRepository(dbPath);
                arrUsagers = new ObservableCollection<Usager>();

                NavigationPage.SetHasNavigationBar(this, false);

                // The new page is stored both in MyMain and as the application's MainPage.
                MainPage p = new MainPage()
                {
                    BackgroundColor = Color.FromHex("#2196F3")
                };
                MyMain = p;
                MainPage = p;


                // This local shadows the static masterPage property only inside the try block. If
                // MainPage is not a MasterDetailPage, or its Detail is not an IconNavigationPage,
                // the 'as' casts yield null. The next property set then throws and control goes to
                // the catch.
                MasterDetailPage masterPage = Current.MainPage as MasterDetailPage;
                IconNavigationPage iconNavigation = masterPage.Detail as IconNavigationPage;
                iconNavigation.BarTextColor = Color.Black;
                iconNavigation.BarBackgroundColor = Color.FromHex("#2196F3");
                // On iOS the swipe gesture that opens the master pane is turned off.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    masterPage.IsGestureEnabled = false;
                }

                // Copied once at startup, so later changes to the setting are not picked up
                // through this field.
                blnTitlesVisible = Settings.TitlesVisible;
            }
            catch (Exception lEx)
            {
                // The null-conditional call means a failure here is only reported when masterPage
                // is already set; otherwise the exception is silently dropped.
                masterPage?.SetStatusMessage(lEx.Message, true, lEx);
            }
        }

        /// <summary>
        /// Relays display changes as an "OnOrientationChange" message with the App as sender and
        /// the event args as payload, for any subscribed page.
        /// </summary>
        private void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            MessagingCenter.Send(this, "OnOrientationChange", e);
        }

        /// <summary>
        /// Builds a fresh toolbar list for the named page, in a fixed order. The order is: Cancel
        /// first, then page-specific items, then items for logged-in users and admins, then
        /// Profile, Reinitialiser and finally Refresh. For example, a logged-in admin on "PDFsPage"
        /// gets Cancel, Print, Book, Delete, Usagers, Profile, Reinitialiser, Refresh. A logged-out
        /// user on an unknown page gets Cancel, Reinitialiser, Refresh. Returns null if building
        /// fails.
        /// </summary>
        public static List<IconToolbarItem> SetPageMenu(string strPageName)
        {
            try
            {
                List<IconToolbarItem> arrPageMenu = new List<IconToolbarItem>();
                // The CommandParameter string is what tells the items apart. It stays the same
                // whatever the localized Text is.
                IconToolbarItem menuCancel = new IconToolbarItem { IconImageSource = STR_CANCEL_ICON, Text = AppResource.strCancel, Order = ToolbarItemOrder.Primary, CommandParameter = "Cancel" };
                arrPageMenu.Add(menuCancel);

                // Menus spécifiques à la page
                switch (strPageName)
                {
                    case "PDFsPage":
                        IconToolbarItem menuPrint = new IconToolbarItem { IconImageSource = STR_PRINT_ICON, Text = AppResource.strPrint, Order = ToolbarItemOrder.Primary, CommandParameter = "Print" };
                        arrPageMenu.Add(menuPrint);
                        IconToolbarItem menuBook = new IconToolbarItem { IconImageSource = STR_BOOK_ICON, Text = AppResource.strProcedure, Order = ToolbarItemOrder.Primary, CommandParameter = "Book" };
                        arrPageMenu.Add(menuBook);
                        break;
                    case "ConfigurationsPage":
                        IconToolbarItem menuSave = new IconToolbarItem { IconImageSource = STR_SAVE_ICON, Text = AppResource.strSave, Order = ToolbarItemOrder.Primary, CommandParameter = "Save" };
                        arrPageMenu.Add(menuSave);
                        break;
                }

                // Items added in this block depend on the static login flags at the time of the
                // call, so the menu must be rebuilt after login or logout to reflect a change.
                if (IsLoggedIn) // Ajout seulement si le téléphone est en mode login
                {
                    // Menus spécifiques selon la personne loguée
                    switch (strPageName)
                    {
                        // A logged-in user on UsagerItemPage gets Save. An admin there also gets
                        // Delete from the next switch.
                        case "UsagerItemPage":
                            IconToolbarItem menuSavedUser = new IconToolbarItem { IconImageSource = STR_SAVE_ICON, Text = AppResource.strSave, Order = ToolbarItemOrder.Primary, CommandParameter = "Save" };
                            arrPageMenu.Add(menuSavedUser);
                            break;
                    }

                    // Menus spécifiques à l'administrateur de l'application
                    if (IsAdmin)
                    {

                        switch (strPageName)
                        {
                            case "PDFsPage":
                                IconToolbarItem menuDelete = new IconToolbarItem { IconImageSource = STR_DELETE_ICON, Text = AppResource.strRemove, Order = ToolbarItemOrder.Primary, CommandParameter = "Delete" };
                                arrPageMenu.Add(menuDelete);
                                break;
                            case "UsagerItemPage":
                                IconToolbarItem menuSaveUsager = new IconToolbarItem { IconImageSource = STR_DELETE_ICON, Text = AppResource.strDelete, Order = ToolbarItemOrder.Primary, CommandParameter = "Delete" };
                                arrPageMenu.Add(menuSaveUsager);
                                break;
                            case "UsagersPage":
                                IconToolbarItem menuAjouterUsager = new IconToolbarItem { IconImageSource = STR_ADDUSER_ICON, Text = AppResource.strAdding, Order = ToolbarItemOrder.Primary, CommandParameter = "Ajouter" };
                                arrPageMenu.Add(menuAjouterUsager);
                                break;
                        }

                        // Every page gets the Usagers item when the user is an admin. It is placed
                        // in the Secondary toolbar group.
                        IconToolbarItem menuUsagers = new IconToolbarItem { IconImageSource = STR_USERS_ICON, Text = AppResource.strUsers, Order = ToolbarItemOrder.Secondary, CommandParameter = "Usagers" };
                        arrPageMenu.Add(menuUsagers);

                    }

                    // Pour Profile
                    IconToolbarItem menuCurrentUser = new IconToolbarItem { IconImageSource = STR_USER_ICON, Text = AppResource.strProfile, Order = ToolbarItemOrder.Primary, CommandParameter = "Profile" };
                    arrPageMenu.Add(menuCurrentUser);
                }

                // Pour réinitialiser le modèle
                IconToolbarItem menuReset = new IconToolbarItem { IconImageSource = STR_REFRESH_ICON, Text = AppResource.strReset, Order = ToolbarItemOrder.Secondary, CommandParameter = "Reinitialiser" };
                // Reinitialiser and Refresh share the same icon key and are added for every page
                // and login state. They differ by text, order group and CommandParameter.
                arrPageMenu.Add(menuReset);

                IconToolbarItem menuReload = new IconToolbarItem { IconImageSource = STR_REFRESH_ICON, Text = AppResource.strRefresh, Order = ToolbarItemOrder.Primary, CommandParameter = "Refresh" };
                arrPageMenu.Add(menuReload);

                return arrPageMenu;

            }
            catch (Exception lEx)
            {
                // Callers receive null instead of a list when an exception occurs here.
                masterPage.SetStatusMessage(lEx.Message, true, lEx);
                return null;
            }
        }

        /// <summary>
        /// Swaps the title and icon of the login menu entry to match IsLoggedIn, so it must run
        /// after that flag changes. If no entry targets LoginPage, FirstOrDefault returns null. The
        /// property set then throws and the error is only reported.
        /// </summary>
        public static void SetMainMenu()
        {
            try
            {
                // Mettre à jour Login/Logout
                MasterPageItem lRefItem = arrMasterPageItems.Where(i => i.TargetType == typeof(LoginPage)).FirstOrDefault();
                if (IsLoggedIn)
                {
                    lRefItem.Title = AppResource.strLogout;
                    lRefItem.IconSource = STR_SIGNOUT_ICON;
                }
                else
                {
                    lRefItem.Title = AppResource.strLogin;
                    lRefItem.IconSource = STR_SIGNIN_ICON;
                }
            }
            catch (Exception lEx)
            {
                masterPage.SetStatusMessage(lEx.Message, true, lEx);
            }



        }

        /// <summary>
        /// Tests HTTPS support against the stored server, whatever the UseSSL setting is. It
        /// requests Images/ping.gif over https and returns true only for status 200. With no
        /// network access it returns false without sending a request. Shared state is not changed.
        /// </summary>
        public static async Task<bool> IsServerSupportSSL()
        {
            try
            {
                bool blnResult = false;

                if (Connectivity.NetworkAccess != NetworkAccess.None)
                {
                    using (HttpClient httpClient = new HttpClient())
                    {
                        string lServerURL = Settings.ServerURL;
                        string uri = "https://" + lServerURL + "/Images/ping.gif";
                        try
                        {
                            using (HttpResponseMessage response = await httpClient.GetAsync(uri))
                            {
                                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    blnResult = true;
                                }
                            }
                        }
                        catch (Exception lEx)
                        {
                            // Any request failure, such as a TLS or DNS error or a timeout, is
                            // read as no HTTPS support.
                            blnResult = false;
                        }
                    }
                }

                return blnResult;
            }
            catch (Exception lEx)
            {
                masterPage.SetStatusMessage(lEx.Message, true, lEx);
                return false;
            }
        }

        /// <summary>
        /// Pings Images/ping.gif on the stored server, using https when UseSSL is set and http
        /// otherwise. It stores the outcome in IsConnected and updates the network indicator on the
        /// main menu. The result is true only for a 200 response.
        /// </summary>
        public static async Task<bool> IsServerReachable()
        {
            try
            {
                // The previous value is kept so that the code can detect a change from
                // disconnected to connected.
                bool blnLastIsConnected = IsConnected;

                var current = Connectivity.NetworkAccess;
                // The network indicator's position in arrMasterPageItems is 2, except for an admin
                // on UWP where it is 3. HandleConnectivityChanged always uses 2.
                int IntParamItemMenu = 2;
                if (IsAdmin && Device.RuntimePlatform == Device.UWP) IntParamItemMenu = 3;

                if (current != NetworkAccess.None)
                {
                    using (HttpClient httpClient = new HttpClient())
                    {
                        string lServerURL = Settings.ServerURL;
                        string lURL = "http";
                        if (Settings.UseSSL)
                        {
                            lURL = lURL + "s";
                        }
                        lURL = lURL + "://";
                        lURL = lURL + Settings.ServerURL;
                        lURL = lURL + "/Images/ping.gif";
                        try
                        {
                            using (HttpResponseMessage response = await httpClient.GetAsync(lURL))
                            {
                                IsConnected = response.StatusCode == System.Net.HttpStatusCode.OK;
                            }
                        }
                        catch (Exception lEx)
                        {
                            IsConnected = false;
                        }
                    }

                    // Maintenant, si on était déconnecté et que l'on est connecté: changement d'état (On enlève la mise en gris)
                    if (IsConnected && !blnLastIsConnected)
                    {
                        // Runs only on a false-to-true change. Repeated successful pings do not
                        // recolor the icon again or repeat CheckForUpdate. For example, false then
                        // true triggers one update check, and true then true triggers none.
                        arrMasterPageItems[IntParamItemMenu].SecondIconColor = Color.Green;
                        arrMasterPageItems[IntParamItemMenu].SecondIconSource = STR_NETWORK_ICON;
                        masterPage.CheckForUpdate();
                    }
                    else if (!IsConnected)
                    {
                        // Every failed ping sets the indicator to red, even when it was already
                        // red.
                        arrMasterPageItems[IntParamItemMenu].SecondIconColor = Color.Red;
                        arrMasterPageItems[IntParamItemMenu].SecondIconSource = STR_NONETWORK_ICON;
                    }

                    return IsConnected;
                }
                else
                {
                    // With no network access, the code marks the app disconnected without sending
                    // a request.
                    IsConnected = false;
                    arrMasterPageItems[IntParamItemMenu].SecondIconColor = Color.Red;
                    arrMasterPageItems[IntParamItemMenu].SecondIconSource = STR_NONETWORK_ICON;
                    return false;
                }
            }
            catch (Exception lEx)
            {
                masterPage.SetStatusMessage(lEx.Message, true, lEx);
                return false;
            }
        }

        /// <summary>
        /// Works like the parameterless overload but probes the given host instead of the stored
        /// one. It writes no shared state.
        /// </summary>
        public static async Task<bool> IsServerSupportSSL(string serverURL)
        {
            try
            {
                bool blnResult = false;

                if (Connectivity.NetworkAccess != NetworkAccess.None)
                {
                    using (HttpClient httpClient = new HttpClient())
                    {
                        string uri = "https://" + serverURL + "/Images/ping.gif";
                        try
                        {
                            using (HttpResponseMessage response = await httpClient.GetAsync(uri))
                            {
                                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    blnResult = true;
                                }
                            }
                        }
                        catch (Exception lEx)
                        {
                            blnResult = false;
                        }
                    }
                }

                return blnResult;
            }
            catch (Exception lEx)
            {
                masterPage.SetStatusMessage(lEx.Message, true, lEx);
                return false;
            }
        }

        /// <summary>
        /// Probes the given host with the scheme chosen by the stored UseSSL setting. Unlike the
        /// parameterless overload, it leaves IsConnected and the menu indicator untouched and
        /// returns true only for status 200.
        /// </summary>
        public static async Task<bool> IsServerReachable(string serverURL)
        {
            try
            {
                bool blnResult = false;

                if (Connectivity.NetworkAccess != NetworkAccess.None)
                {
                    using (HttpClient httpClient = new HttpClient())
                    {
                        string lURL = "http";
                        if (Settings.UseSSL)
                        {
                            lURL = lURL + "s";
                        }
                        lURL = lURL + "://";
                        lURL = lURL + serverURL;
                        lURL = lURL + "/Images/ping.gif";
                        try
                        {
                            using (HttpResponseMessage response = await httpClient.GetAsync(lURL))
                            {
                                if (response.StatusCode == System.Net.HttpStatusCode.OK) blnResult = true;
                            }
                        }
                        catch (Exception lEx)
                        {
                            blnResult = false;
                        }
                    }
                }
                return blnResult;
            }
            catch (Exception lEx)
            {
                masterPage.SetStatusMessage(lEx.Message, true, lEx);
                return false;
            }
        }

        /// <summary>
        /// Reads one named value from the level's Properties JSON object. The key match is exact
        /// and case-sensitive. For example, Properties {"Color":"Red"} with strProperty "Color"
        /// returns "Red", while "color" or a missing key returns strDefaultValue. An empty string
        /// value also yields the default. A JSON null value comes back as null, not as the default.
        /// </summary>
        public static string GetExtendedProperties(Niveau item, string strProperty, string strDefaultValue)
        {
            try
            {
                string lResult = "";
                Dictionary<string, object> dico = JsonConvert.DeserializeObject<Dictionary<string, object>>(item.Properties);
                foreach (string key in dico.Keys)
                {
                    if (key == strProperty)
                    {
                        // The cast needs a JSON string. A number or nested object deserializes to
                        // another type and makes the cast throw, so the catch returns the default.
                        lResult = (string)dico[strProperty];
                        break;
                    }
                }

                if (lResult == "") lResult = strDefaultValue;

                return lResult;
            }
            catch(Exception lEx)
            {
                // Invalid or null Properties also end here. The error is reported and the caller
                // still gets strDefaultValue.
                masterPage.SetStatusMessage(lEx.Message, true, lEx);
                return strDefaultValue;
            }

        }

        /// <summary>
        /// Adds only error reporting around the base start handling.
        /// </summary>
        protected override void OnStart()
        {
            try
            {
                // Handle when your app starts
                base.OnStart();
            }
            catch (Exception lEx)
            {
                masterPage.SetStatusMessage(lEx.Message, true, lEx);
            }
        }

        /// <summary>
        /// Sets IsConnected only from device network access, without pinging the server, and always
        /// recolors menu item 2. Unlike IsServerReachable, it does not call CheckForUpdate when the
        /// connection returns.
        /// </summary>
        private void HandleConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            try
            {
                IsConnected = !(e.NetworkAccess == NetworkAccess.None);
                if (IsConnected)
                {
                    arrMasterPageItems[2].SecondIconColor = Color.Green;
                    arrMasterPageItems[2].SecondIconSource = STR_NETWORK_ICON;
                }
                else
                {
                    arrMasterPageItems[2].SecondIconColor = Color.Red;
                    arrMasterPageItems[2].SecondIconSource = STR_NONETWORK_ICON;
                }
            }
            catch (Exception lEx)
            {
                masterPage.SetStatusMessage(lEx.Message, true, lEx);
            }
        }

        /// <summary>
        /// Nothing runs on sleep, so no state is saved here.
        /// </summary>
        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        /// <summary>
        /// Nothing runs on resume, so connectivity is not rechecked here when the app returns.
        /// </summary>
        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
