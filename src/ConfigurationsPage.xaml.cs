/*
 * Shows and edits the app's server address, SSL flag, language and menu style, and checks a typed
 * server address before accepting it. The constructor wires the buttons and copies stored settings
 * into the controls. It then subscribes to the master page's OnStatus, OnCancel and OnSave
 * messages. OnAppearing subscribes again and OnDisappearing unsubscribes, so the handlers run only
 * while the page is shown. The shared blnNoconnection flag starts true, is cleared only by a
 * successful server test, and is set back whenever a test fails or there is no network. OnSave
 * stores the typed server fields only while that flag is false.
 */
namespace DaldaNor {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ConfigurationsPage : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Gates whether OnSave stores the typed server URL and SSL toggle; it starts true, so an
        /// address that has not passed TestServerURLAsync is not written to settings.
        /// </summary>
        private bool blnNoconnection = true;
        
        /// <summary>
        /// Maps the display names listed in the language picker to the culture names kept in
        /// settings; the save handler looks up the selected display name here.
        /// </summary>
        private global::System.Collections.Generic.Dictionary<string, string> dicLanguage = new global::System.Collections.Generic.Dictionary<string, string>() {
                {"English", "en-US"},
                {"Français", "fr-CA"},
                {"Español", "es-ES"}};
        
        /// <summary>
        /// Errors while building the interface are reported through the master page status message,
        /// and SetupMenu still runs because it sits outside the try.
        /// </summary>
        public ConfigurationsPage() {
            try {
                InitializeComponent();
                SetupUserInterfaceAsync();
            }
            catch (System.Exception ex) {
                DaldaNor.App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
            SetupMenu();
        }
        
        private void SetupMenu() {
            // Removing any earlier subscriptions first lets both the constructor and OnAppearing
            // call this while keeping one handler per message.
            global::Xamarin.Forms.MessagingCenter.Unsubscribe<DaldaNor.MasterPage>(this, "OnCancel");
            global::Xamarin.Forms.MessagingCenter.Unsubscribe<DaldaNor.MasterPage>(this, "OnSave");
            global::Xamarin.Forms.MessagingCenter.Unsubscribe<DaldaNor.MasterPage>(this, "OnStatus");
            global::Xamarin.Forms.MessagingCenter.Subscribe<DaldaNor.MasterPage, string>(this, "OnStatus", (sender, args) => {
                try {
                    // The payload is "text|flag"; for example "Saved|true" shows "Saved" in red,
                    // and any flag other than "true" uses the default colour. A payload without
                    // '|' sets the text, then fails at index 1 and is reported as a status
                    // message.
                    this.statusMessage.Text = args.Split('|')[0];
                    if (args.Split('|')[1] == "true") {
                        this.statusMessage.TextColor = global::Xamarin.Forms.Color.Red;
                    }
                    else {
                        this.statusMessage.TextColor = global::Xamarin.Forms.Color.Default;
                    }
                }
                catch (System.Exception ex) {
                    DaldaNor.App.masterPage.SetStatusMessage(ex.Message, true, ex);
                }
            }, null);
            global::Xamarin.Forms.MessagingCenter.Subscribe<DaldaNor.MasterPage>(this, "OnCancel", async (sender) => {
                try {
                    await Navigation.PopAsync();
                }
                catch (System.Exception ex) {
                    DaldaNor.App.masterPage.SetStatusMessage(ex.Message, true, ex);
                }
            }, null);
            global::Xamarin.Forms.MessagingCenter.Subscribe<DaldaNor.MasterPage>(this, "OnSave", async (sender) => {
                try {
                    // Captured before any overwrite so the comparison below can tell whether the
                    // server changed.
                    string OldServerURL = DaldaNor.Helpers.Settings.ServerURL;
                    if (this.blnNoconnection == false) {
                        DaldaNor.Helpers.Settings.ServerURL = this.txtServerURL.Text;
                        DaldaNor.Helpers.Settings.UseSSL = this.chkUseSSL.IsToggled;
                    }
                    // The chosen display name becomes a culture that is applied both to the
                    // platform locale and to resource lookups, so resource strings read afterwards
                    // use the new language.
                    string strSelected = this.lstLanguages.Items[this.lstLanguages.SelectedIndex];
                    DaldaNor.Helpers.Settings.Language = this.dicLanguage[strSelected];
                    System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(Helpers.Settings.Language);
                    Xamarin.Forms.DependencyService.Get<Interfaces.ILocalise>().SetLocale(ci);
                    Resx.AppResource.Culture = ci;
                    // Toggle on stores "Popover" and off stores "Split", matching the check that
                    // sets the toggle on load.
                    if (this.chkMenuStyle.IsToggled == true) {
                        DaldaNor.Helpers.Settings.MasterBehaviorValue = "Popover";
                    }
                    else {
                        DaldaNor.Helpers.Settings.MasterBehaviorValue = "Split";
                    }
                    // The bound flag follows only whether a stored URL is non-empty, which may be
                    // an address kept from before.
                    DaldaNor.App.IsServerBinded = DaldaNor.Helpers.Settings.ServerURL != "";
                    // This check takes no address argument, unlike the one in TestServerURLAsync.
                    this.chkUseSSL.IsEnabled = await DaldaNor.App.IsServerSupportSSL();
                    // Local data is reset only when the stored URL really changed, which can
                    // happen only if a test succeeded and cleared blnNoconnection.
                    if (OldServerURL != DaldaNor.Helpers.Settings.ServerURL) {
                        DaldaNor.App.masterPage.ResetAllData();
                    }
                    // The result is not used; the call is awaited before returning to the root
                    // page.
                    await DaldaNor.App.IsServerReachable();
                    await this.Navigation.PopToRootAsync();
                }
                catch (System.Exception ex) {
                    DaldaNor.App.masterPage.SetStatusMessage(ex.Message, true, ex);
                }
            }, null);
        }
        
        /// <summary>
        /// Runs synchronously: it attaches click handlers, fills the language picker and copies the
        /// stored settings into the controls.
        /// </summary>
        private void SetupUserInterfaceAsync() {
            try {
                this.btnUseDemoServer.Clicked += async (object sender, System.EventArgs args) => {
                    // The demo button fills a fixed address with SSL on and runs the same test, so
                    // the address is only saved if that server answers.
                    this.txtServerURL.Text = "www.svc.demo-vendor.example";
                    this.chkUseSSL.IsToggled = true;
                    await this.TestServerURLAsync();
                };
                
                this.btnTestURL.Clicked += async (object sender, System.EventArgs args) => {
                    await this.TestServerURLAsync();
                };
                
                this.btnViewLog.Clicked += async (object sender, System.EventArgs args) => {
                    await DaldaNor.App.masterPage.OpenDetailContentPageAsync(new DaldaNor.LogPage(), true);
                };
                
                this.btnEmptyLog.Clicked += (object sender, System.EventArgs args) => {
                    DaldaNor.App.masterPage.DeleteFile(@"log.txt", "");
                };
                // The picker is rebuilt from the dictionary keys, so picker indexes line up with
                // the dictionary order used in the loop below.
                this.lstLanguages.Items.Clear();
                foreach (string key in this.dicLanguage.Keys) {
                    this.lstLanguages.Items.Add(key);
                }
                // Selects the entry whose culture equals the stored language; if none matches, the
                // picker keeps its default selection.
                for (int i = 0; i < this.lstLanguages.Items.Count; i++) {
                    if (DaldaNor.Helpers.Settings.Language == this.dicLanguage[this.lstLanguages.Items[i]]) {
                        this.lstLanguages.SelectedIndex = i;
                        break;
                    }
                }
                this.btnResetData.Clicked += (object sender, System.EventArgs args) => {
                    DaldaNor.App.masterPage.ResetAllData();
                };
                this.txtServerURL.Text = DaldaNor.Helpers.Settings.ServerURL;
                this.chkUseSSL.IsToggled = DaldaNor.Helpers.Settings.UseSSL;
                // Only "Popover" turns the toggle on; any other stored value leaves it off.
                if (DaldaNor.Helpers.Settings.MasterBehaviorValue == "Popover") {
                    this.chkMenuStyle.IsToggled = true;
                }
                this.stkMenuStyle.IsVisible = global::Xamarin.Forms.Device.RuntimePlatform == "UWP";
                this.lblVersion.Text = Xamarin.Essentials.VersionTracking.CurrentVersion;
                // At construction the flag still holds its initial true, so the controls are reset
                // to the stored settings and marked untested.
                if (this.blnNoconnection == true) {
                    this.SetServerDepartementNoConnection();
                }
            }
            catch (System.Exception ex) {
                DaldaNor.App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        
        /// <summary>
        /// Clears both labels, then, if there is network and a non-empty URL, probes the typed
        /// address for reachability and SSL. Either probe succeeding counts as success; for
        /// example, reachable without SSL passes but disables and turns off the SSL switch.
        /// </summary>
        private async System.Threading.Tasks.Task TestServerURLAsync() {
            try {
                Xamarin.Essentials.NetworkAccess status = Xamarin.Essentials.Connectivity.NetworkAccess;
                this.lblServerURLIcon.Text = "";
                this.lblServerURLStatus.Text = "";
                if (status != Xamarin.Essentials.NetworkAccess.None && this.txtServerURL.Text != "") {
                    bool blnReachable = await DaldaNor.App.IsServerReachable(this.txtServerURL.Text);
                    bool blnSupportSSL = await DaldaNor.App.IsServerSupportSSL(this.txtServerURL.Text);
                    if (blnReachable == true || blnSupportSSL == true) {
                        this.blnNoconnection = false;
                        this.lblServerURLIcon.Text = "fas-check";
                        this.lblServerURLIcon.TextColor = global::Xamarin.Forms.Color.Green;
                        this.lblServerURLStatus.Text = Resx.AppResource.strValidationSuccessfull;
                        this.chkUseSSL.IsEnabled = blnSupportSSL;
                        this.chkUseSSL.IsToggled = blnSupportSSL;
                    }
                    else {
                        // On failure the SSL switch is enabled again and the fields revert to the
                        // stored settings, so the typed address is dropped.
                        this.lblServerURLIcon.Text = "fas-times";
                        this.lblServerURLIcon.TextColor = global::Xamarin.Forms.Color.Red;
                        this.lblServerURLStatus.Text = Resx.AppResource.strValidationFailed;
                        this.chkUseSSL.IsEnabled = true;
                        this.SetServerDepartementNoConnection();
                    }
                }
                else {
                    // With network but an empty URL, both labels stay blank and blnNoconnection is
                    // left as it was.
                    if (status == Xamarin.Essentials.NetworkAccess.None) {
                        this.lblServerURLIcon.Text = "fas-broadcast-tower";
                        this.lblServerURLIcon.TextColor = global::Xamarin.Forms.Color.Red;
                        this.lblServerURLStatus.Text = Resx.AppResource.strNoNetwork;
                        this.SetServerDepartementNoConnection();
                    }
                }
                this.txtServerURL.Focus();
            }
            catch (System.Exception ex) {
                DaldaNor.App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        
        /// <summary>
        /// Puts the stored URL and SSL values back into the controls and marks the connection
        /// untested, so OnSave will not overwrite the server settings.
        /// </summary>
        private void SetServerDepartementNoConnection() {
            this.txtServerURL.Text = DaldaNor.Helpers.Settings.ServerURL;
            this.chkUseSSL.IsToggled = DaldaNor.Helpers.Settings.UseSSL;
            this.blnNoconnection = true;
        }
        
        protected override void OnDisappearing() {
            try {
                // Without these, save, cancel and status messages sent while another page is
                // showing would still reach this page; the base call is made whether or not this
                // fails.
                global::Xamarin.Forms.MessagingCenter.Unsubscribe<DaldaNor.MasterPage>(this, "OnCancel");
                global::Xamarin.Forms.MessagingCenter.Unsubscribe<DaldaNor.MasterPage>(this, "OnSave");
                global::Xamarin.Forms.MessagingCenter.Unsubscribe<DaldaNor.MasterPage>(this, "OnStatus");
                base.OnDisappearing();
            }
            catch (System.Exception ex) {
                DaldaNor.App.masterPage.SetStatusMessage(ex.Message, true, ex);
                base.OnDisappearing();
            }
        }
        
        protected override void OnAppearing() {
            try {
                // Subscribes again each time the page appears, for example after returning from
                // the log page, pairing with the unsubscribe in OnDisappearing.
                this.SetupMenu();
                base.OnAppearing();
            }
            catch (System.Exception ex) {
                DaldaNor.App.masterPage.SetStatusMessage(ex.Message, true, ex);
                base.OnAppearing();
            }
        }
    }
}
