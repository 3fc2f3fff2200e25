/*
 * Shows one user's name, email, password and an administrator switch, and saves or deletes that
 * user when the master page sends OnSave or OnDelete through MessagingCenter. The password and the
 * rights number both come from the user's hash: decrypted, it splits at ';' into the two. A save
 * re-encrypts them together. The page listens only while it is shown: OnAppearing subscribes to
 * five master-page messages and OnDisappearing drops them, so these handlers do not run for
 * messages sent while another page is shown.
 */
using System;
using Xamarin.Forms;
using DaldaNor.Helpers;
using DaldaNor.Models;
using DaldaNor.Resx;

namespace DaldaNor.XAML
{
    /// <summary>
    /// Edits one user: the logged user's profile, or for an administrator any user, a new one
    /// included. Saving marks the user pending and lets PlanManager send it to the server.
    /// </summary>
    public class UsagerItemPage : ContentPage
    {
        readonly Usager usager;
        readonly bool blnNew;
        readonly Entry txtNom;
        readonly Entry txtEmail;
        readonly Entry txtPassword;
        readonly Switch chkAdmin;

        /// <summary>
        /// The parameterless form edits the logged user's own profile as an existing record.
        /// </summary>
        public UsagerItemPage() : this(App.loggedUsager, false)
        {
        }

        public UsagerItemPage(Usager u, bool isNew)
        {
            usager = u;
            blnNew = isNew;
            Title = isNew ? AppResource.strAdding : AppResource.strProfile;
            txtNom = new Entry() { Placeholder = AppResource.strName, Text = u.Nom };
            txtEmail = new Entry() { Placeholder = AppResource.strEmail, Text = u.Email };
            // A save re-encrypts whatever this entry holds, so leaving it untouched keeps the
            // current password.
            txtPassword = new Entry() { Placeholder = AppResource.strPassword, IsPassword = true, Text = MyEncryption.DecryptHash(u.Hash).Split(';')[0] };
            chkAdmin = new Switch() { IsToggled = MyEncryption.IsAdmin(u.Hash) };
            // Visible only to administrators. For other users the switch is still built and set,
            // but Save ignores it.
            StackLayout stkAdmin = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                IsVisible = App.IsAdmin,
                Children = { chkAdmin, new Label() { Text = AppResource.strAdministrator, VerticalTextAlignment = TextAlignment.Center } }
            };
            Content = new ScrollView()
            {
                Content = new StackLayout()
                {
                    Padding = 30,
                    Spacing = 10,
                    Children = { txtNom, txtEmail, txtPassword, stkAdmin }
                }
            };
        }

        async void Save()
        {
            try
            {
                // Rights start from the stored hash, so bits other than the admin one pass through
                // unchanged. For an administrator, toggling the switch on ORs in ADMIN_RIGHT, and
                // toggling it off masks out only that bit.
                int rights = int.Parse(MyEncryption.DecryptHash(usager.Hash).Split(';')[1]);
                if (App.IsAdmin)
                    rights = chkAdmin.IsToggled ? rights | MyEncryption.ADMIN_RIGHT : rights & ~MyEncryption.ADMIN_RIGHT;
                usager.Nom = txtNom.Text;
                usager.Email = txtEmail.Text;
                // The hash is rebuilt from the entry's current text and the merged rights, so
                // password and rights changes are stored together.
                usager.Hash = MyEncryption.EncryptHash(txtPassword.Text, rights);
                usager.Action = blnNew ? "insert" : "update";
                // The same repository call serves new and existing users; Action carries the
                // difference (insert or update).
                App.planRepository.AddNewUsager(usager);
                // Editing your own record also replaces the session copy in App.loggedUsager and
                // stores the new email as Settings.UserName.
                if (App.loggedUsager != null && App.loggedUsager.UsagerGuid == usager.UsagerGuid)
                {
                    App.loggedUsager = usager;
                    Settings.UserName = usager.Email;
                }

                // The cache is reloaded twice: before UpdateUsager, so it holds the local save,
                // and after it, to pick up whatever UpdateUsager changed in the repository.
                App.arrUsagers = App.planRepository.GetAllUsager();
                await App.planManager.UpdateUsager();
                App.arrUsagers = App.planRepository.GetAllUsager();
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        async void Delete()
        {
            try
            {
                // A new user was never stored, so deleting one only closes the page.
                if (!blnNew)
                {
                    App.planRepository.DeleteUsager(usager);
                    App.arrUsagers = App.planRepository.GetAllUsager();
                    await App.planManager.UpdateUsager();
                }
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Dropping the subscriptions first stops a repeated OnAppearing from registering a
            // second handler per message, which would run Save or Delete twice.
            Unsubscribe();
            MessagingCenter.Subscribe<MasterPage>(this, "OnSave", (sender) => Save());
            MessagingCenter.Subscribe<MasterPage>(this, "OnDelete", (sender) => Delete());
            MessagingCenter.Subscribe<MasterPage>(this, "OnCancel", async (sender) => await Navigation.PopAsync());
            MessagingCenter.Subscribe<MasterPage>(this, "OnUsagers", (sender) => App.masterPage.OpenUsagers());
            MessagingCenter.Subscribe<MasterPage>(this, "OnRefresh", (sender) => App.masterPage.CheckForUpdate());
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Unsubscribe();
        }

        void Unsubscribe()
        {
            foreach (string strMessage in new[] { "OnSave", "OnDelete", "OnCancel", "OnUsagers", "OnRefresh" })
                MessagingCenter.Unsubscribe<MasterPage>(this, strMessage);
        }
    }
}
