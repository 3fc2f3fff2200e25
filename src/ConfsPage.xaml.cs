/*
 * Settings page that loads saved preferences into its controls, tests the server URL, and writes
 * the choices back when the master page sends "OnSave". The constructor fills the controls,
 * subscribes to master-page messages and schedules one server test three seconds later. Each test
 * either clears blnNoconnection or calls SetServerDepartementNoConnection, which restores the
 * saved URL and SSL values and sets the flag again. The save handler only writes the server URL
 * and SSL setting while the flag is false. SetupMenu subscribes on construction and on every
 * appearance, and OnDisappearing removes the same four subscriptions.
 */
using DaldaNor.Helpers;
using DaldaNor.Interfaces;
using DaldaNor.Resx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldaNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfsPage : ContentPage
    {

        /// <summary>
        /// Starts true and becomes false only after a successful TestServerURLAsync, so an untested
        /// or failed URL is never saved.
        /// </summary>
        bool blnNoconnection = true;

        /// <summary>
        /// Maps each picker label to the culture name stored in Settings.Language; its keys fill
        /// lstLanguages, and OnSave reads the culture back through the selected label.
        /// </summary>
        Dictionary<string,string> dicLanguage = new Dictionary<string, string>()
        {
            { "English", "en-US" },
            { "Français", "fr-CA" },
            { "Español", "es-ES" }
        };

        /// <summary>
        /// Maps a stored icon size to its localized label. OnSave looks it up the other way by
        /// label, so Medium saves 14.
        /// </summary>
        Dictionary<int, string> dicMapIconsSize = new Dictionary<int, string>()
        {
            { 8, AppResource.strSmall },
            { 14, AppResource.strMedium },
            { 20, AppResource.strLarge }
        };
        public ConfsPage()
        {
            try
            {
                InitializeComponent();
                SetupUserInterfaceAsync();

                SetupMenu();
                // The one-shot delay lets the page finish loading before a network test runs on
                // the field's saved value.
                Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                    this.IsBusy = true;
                    await TestServerURLAsync();

                    // Nothing has succeeded yet (the flag starts true), so the text box and SSL
                    // switch go back to the saved settings.
                    if (blnNoconnection)
                    {
                        SetServerDepartementNoConnection();
                    }

                    this.IsBusy = false;
                    });
                    // Returning false stops the timer, so this callback runs only once.
                    return false; // false = return true on demand to repeate 3 seconds later.
                });


            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }


        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // Subscriptions are rebuilt on each appearance because OnDisappearing removes them
                // when the page leaves the screen.
                SetupMenu();
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                base.OnAppearing();
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
                // These names match the four subscriptions made in SetupMenu, so a hidden page
                // stops reacting to master-page buttons and rotation.
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnCancel");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnSave");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnStatus");
                MessagingCenter.Unsubscribe<App, DisplayInfoChangedEventArgs>(this, "OnOrientationChange");


            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                base.OnDisappearing();
            }
        }

        private void SetupMenu()
        {
            // Unsubscribing first keeps calls from the constructor and OnAppearing from
            // registering the same handler twice, which would run each handler twice, for example
            // saving twice.
            MessagingCenter.Unsubscribe<MasterPage>(this, "OnCancel");
            MessagingCenter.Unsubscribe<MasterPage>(this, "OnSave");
            MessagingCenter.Unsubscribe<MasterPage>(this, "OnStatus");
            MessagingCenter.Unsubscribe<App, DisplayInfoChangedEventArgs>(this, "OnOrientationChange");

            // Lays out the URL-test, URL-text and log rows according to orientation, platform and
            // device type whenever App reports a display change.
            MessagingCenter.Subscribe<App,DisplayInfoChangedEventArgs>(this, "OnOrientationChange", (sender, args) =>
            {
                // In landscape, Android stacks the rows vertically with no icon margin, and other
                // platforms place them horizontally with a 30-unit left margin on the icon.
                if ((args.DisplayInfo.Orientation == DisplayOrientation.Landscape))
                {
                    if (Device.RuntimePlatform == "Android")
                    {
                        stkServerUrlTest.Orientation = StackOrientation.Vertical;
                        lblServerURLIcon.Margin = new Thickness(0, 0, 0, 0);
                        stkServerUrlText.Orientation = StackOrientation.Vertical;
                        stkConfLogs.Orientation = StackOrientation.Vertical;
                    }
                    else
                    {
                        stkServerUrlTest.Orientation = StackOrientation.Horizontal;
                        lblServerURLIcon.Margin = new Thickness(30, 0, 0, 0);
                        stkServerUrlText.Orientation = StackOrientation.Horizontal;
                        stkConfLogs.Orientation = StackOrientation.Horizontal;

                    }
                }
                else if ((Device.Idiom != TargetIdiom.Tablet))
                {
                    // In portrait on phones the platforms swap: Android goes horizontal and the
                    // others go vertical.
                    if (Device.RuntimePlatform == "Android")
                    {
                        stkServerUrlTest.Orientation = StackOrientation.Horizontal;
                        lblServerURLIcon.Margin = new Thickness(30, 0, 0, 0);
                        stkServerUrlText.Orientation = StackOrientation.Horizontal;
                        stkConfLogs.Orientation = StackOrientation.Horizontal;
                    }
                    else
                    {
                        stkServerUrlTest.Orientation = StackOrientation.Vertical;
                        lblServerURLIcon.Margin = new Thickness(0, 0, 0, 0);
                        stkServerUrlText.Orientation = StackOrientation.Vertical;
                        stkConfLogs.Orientation = StackOrientation.Vertical;
                    }
                }
                else
                {
                    // Tablets in portrait always use the vertical layout.
                    stkServerUrlTest.Orientation = StackOrientation.Vertical;
                    lblServerURLIcon.Margin = new Thickness(0, 0, 0, 0);
                    stkServerUrlText.Orientation = StackOrientation.Vertical;
                    stkConfLogs.Orientation = StackOrientation.Vertical;
                }
            });

            MessagingCenter.Subscribe<MasterPage,string>(this, "OnStatus", (sender,args) =>
            {
                try
                {
                    // The message arrives as "text|flag", for example "Saved|True" shows "Saved"
                    // in red. If no '|' is present, indexing [1] throws and the error goes to
                    // SetStatusMessage.
                    string[] strMessage = args.Split('|');
                    this.statusMessage.Text = strMessage[0];
                    if (strMessage[1] == "True")
                    {
                        this.statusMessage.TextColor = Color.Red;
                    }
                    else
                    {
                        this.statusMessage.TextColor = Color.Default;
                    }
                }
                catch (Exception ex)
                {
                    App.masterPage.SetStatusMessage(ex.Message, true, ex);
                }
            });

            // The master page's cancel action leaves the page without writing any setting.
            MessagingCenter.Subscribe<MasterPage>(this, "OnCancel", async (sender) =>
            {
                try
                {
                    await Navigation.PopAsync();
                }
                catch (Exception ex)
                {
                    App.masterPage.SetStatusMessage(ex.Message, true, ex);
                }
            });

            MessagingCenter.Subscribe<MasterPage>(this, "OnSave", async (sender) =>
            {
                try
                {
                    // The URL before saving is kept so that stored data is reset only when the
                    // server actually changes.
                    var oldServerURL = Settings.ServerURL;

                    if (!(blnNoconnection))
                    {
                        Settings.ServerURL = this.txtServerURL.Text;
                        Settings.UseSSL = chkUseSSL.IsToggled;
                    }
                    // SelectedIndex is always set during setup, either to the saved language or to
                    // index 1, so this lookup has a valid item.
                    string value = lstLanguages.Items[lstLanguages.SelectedIndex];

                    Settings.Language = dicLanguage[value];
                    // If no label matches the selection, SingleOrDefault returns a default pair
                    // and its Key of 0 is saved.
                    Settings.MapIconsSize = dicMapIconsSize.SingleOrDefault(x => x.Value == (string)lstMapIconsSize.SelectedItem).Key;
                    // The chosen culture, for example "fr-CA", is applied to the platform locale
                    // through ILocalise and to the resource strings.
                    var ci = new System.Globalization.CultureInfo(Settings.Language);
                    DependencyService.Get<ILocalise>().SetLocale(ci);
                    AppResource.Culture = ci;
                    if (chkMenuStyle.IsToggled == true)
                    {
                        Settings.MasterBehaviorValue = "Popover";
                    }
                    else
                    {
                        Settings.MasterBehaviorValue = "Split";
                    }

                    // An empty ServerURL marks the app as not bound to any server.
                    App.IsServerBinded = (Settings.ServerURL != "");

                    chkUseSSL.IsEnabled = await App.IsServerSupportSSL();


                    if (oldServerURL != Settings.ServerURL)
                    {
                        App.masterPage.ResetAllData();
                    }

                    // Reachability is checked again against the saved settings before returning to
                    // the root page.
                    await App.IsServerReachable();

                    await Navigation.PopToRootAsync();
                }
                catch (Exception ex)
                {
                    App.masterPage.SetStatusMessage(ex.Message, true, ex);
                }
            });

        }

        /// <summary>
        /// Runs synchronously from the constructor. It sets the initial layout, wires the buttons,
        /// fills both pickers and copies saved settings into the controls.
        /// </summary>
        private void SetupUserInterfaceAsync()
        {
            try
            {
                // Tablets and portrait screens start in the vertical layout. Other cases keep the
                // layout defined in XAML until an orientation message arrives.
                if ((Device.Idiom == TargetIdiom.Tablet) || (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait))
                {
                    stkServerUrlTest.Orientation = StackOrientation.Vertical;
                    lblServerURLIcon.Margin = new Thickness(0, 0, 0, 0);
                    stkServerUrlText.Orientation = StackOrientation.Vertical;
                    stkConfLogs.Orientation = StackOrientation.Vertical;
                }
                txtServerURL.Text = Settings.ServerURL;
                // Fills a fixed demo host, turns SSL on and tests it straight away, so a
                // successful test makes it savable.
                btnUseDemoServer.Clicked += async (object sender, EventArgs args) =>
                {
                    txtServerURL.Text = "www.svc.demo-server.example";
                    chkUseSSL.IsToggled = true;
                   await TestServerURLAsync();

                };

                btnTestURL.Clicked += async (object sender, EventArgs args) =>
                {
                    await TestServerURLAsync();
                };

                btnViewLog.Clicked += async (object sender, EventArgs args) =>
                {
                    await App.masterPage.OpenDetailContentPageAsync(new LogPage(), true);
                };
                // Asks the master page to delete "log.txt" with an empty second argument.
                btnEmptyLog.Clicked += (object sender, EventArgs args) =>
                {
                    App.masterPage.DeleteFile("log.txt", "");
                };

                lstLanguages.Items.Clear();
                foreach (var lan in dicLanguage.Keys)
                {
                    lstLanguages.Items.Add(lan);
                }
                // chargement des langues disponibles                

                //https://docs.microsoft.com/en-gb/xamarin/xamarin-forms/app-fundamentals/localization?tabs=vswin
                //https://docs.microsoft.com/en-gb/xamarin/xamarin-forms/app-fundamentals/localization?tabs=vswin
                // Find the index of the entry with Value matching the dictionary's value
                int i = 0;
                bool blnFound = false;
                // Selects the label whose culture equals the saved language, for example "es-ES"
                // selects "Español".
                for (i = 0; i < lstLanguages.Items.Count; i++)
                {
                    if (Settings.Language == dicLanguage[lstLanguages.Items[i]])
                    {
                        // Set SelectedIndex to match
                        lstLanguages.SelectedIndex = i;
                        blnFound = true;
                        break;
                    }
                }
                // An unknown or empty saved language falls back to index 1, the second label added
                // to the picker.
                if (!blnFound)
                {
                    lstLanguages.SelectedIndex = 1;
                }



                btnResetData.Clicked += (object sender, EventArgs args) =>
                {
                    App.masterPage.ResetAllData();
                };


                txtServerURL.Text = Settings.ServerURL;
                chkUseSSL.IsToggled = Settings.UseSSL;


                if (Settings.MasterBehaviorValue == "Popover")
                {
                    this.chkMenuStyle.IsToggled = true;
                }
                // The menu-style switch is shown only on UWP, but its value is still saved as
                // Popover or Split on every platform.
                stkMenuStyle.IsVisible = (Device.RuntimePlatform == "UWP");

                lblVersion.Text = VersionTracking.CurrentVersion;

                lblPrivatePolicy.Text = AppResource.strPrivatePolicy;
                // The privacy policy label acts as a link that opens the localized policy file
                // through the master page.
                TapGestureRecognizer tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) =>
                {
                    App.masterPage.OpenDocument("files", AppResource.strPPFilename);
                };
                lblPrivatePolicy.GestureRecognizers.Add(tap);


                lstMapIconsSize.Items.Clear();
                lstMapIconsSize.Items.Add(AppResource.strSmall);
                lstMapIconsSize.Items.Add(AppResource.strMedium);
                lstMapIconsSize.Items.Add(AppResource.strLarge);
                // A stored size other than 8, 14 or 20 throws KeyNotFoundException here, which the
                // catch below reports.
                lstMapIconsSize.SelectedItem = dicMapIconsSize[Settings.MapIconsSize];
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Tests the URL in the text box, not the saved one, and shows the result in the icon and
        /// status labels. Only success clears blnNoconnection.
        /// </summary>
        async Task TestServerURLAsync()
        {
            try
            {
                var current = Connectivity.NetworkAccess;

                // The labels are cleared first, so with network present and an empty URL they stay
                // blank and the flag is unchanged.
                lblServerURLIcon.Text = "";
                lblServerURLStatus.Text ="";

                if ((current != NetworkAccess.None)&&(this.txtServerURL.Text!=""))
                {
                    // Network access is available
                    var blnReachable = await App.IsServerReachable(txtServerURL.Text);
                    var blnUseSSL = await App.IsServerSupportSSL(txtServerURL.Text);
                    // Either check passing counts as success, so a host that answers only through
                    // SSL is still accepted.
                    if ((blnReachable || blnUseSSL))
                    {
                        blnNoconnection = false;
                        lblServerURLIcon.Text = "fas-check";
                        lblServerURLIcon.TextColor = Color.Green;
                        lblServerURLStatus.Text = AppResource.strValidationSuccessfull;
                        chkUseSSL.IsEnabled = blnUseSSL;
                        // The SSL switch follows the server: it is enabled and turned on only when
                        // SSL is supported.
                        chkUseSSL.IsToggled = blnUseSSL;   
                    }
                    else
                    {
                        // On failure the icon shows a red cross, SSL stays editable, and the
                        // fields revert to saved values.
                        lblServerURLIcon.Text = "fas-times";
                        lblServerURLIcon.TextColor = Color.Red;
                        lblServerURLStatus.Text = AppResource.strValidationFailed;
                        chkUseSSL.IsEnabled = true;
                        SetServerDepartementNoConnection();
                    }
                }
                else
                {
                    // With no network, a red tower icon is shown and the saved values are
                    // restored.
                    if (current == NetworkAccess.None)
                    {
                        lblServerURLIcon.Text = "fas-broadcast-tower";
                        lblServerURLIcon.TextColor = Color.Red;
                        lblServerURLStatus.Text = AppResource.strNoNetwork;
                        SetServerDepartementNoConnection();
                    }
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Restores the saved URL and SSL values and sets the flag. It is queued on the main
        /// thread, so these changes happen after the current UI work finishes.
        /// </summary>
        void SetServerDepartementNoConnection()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                txtServerURL.Text = Settings.ServerURL;
                chkUseSSL.IsToggled = Settings.UseSSL;
                blnNoconnection = true;
            });
            
        }

        private void lstMapIconsSize_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
    }
}
