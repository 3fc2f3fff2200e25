/*
 * Lists the users held in App.arrUsagers through AllUsagersViewModel, whose UsagerListObservable
 * is the ListView's binding source. It opens UsagerItemPage for a tapped user, or for a fresh one
 * when the master page sends OnAjouter. The list is reloaded from the repository when the page
 * appears and whenever PlanManager sends OnUpdateUsager. That handler is marshalled with
 * Device.BeginInvokeOnMainThread, so the rebuild runs on the UI thread whichever thread sends the
 * message.
 */
using System;
using Xamarin.Forms;
using DaldaNor.Models;
using DaldaNor.Resx;

namespace DaldaNor.XAML
{
    /// <summary>
    /// The users of the device's cache, for an administrator: tap one to edit it, Ajouter to add
    /// one. Rebuilt when PlanManager has updated the users.
    /// </summary>
    public class UsagersPage : ContentPage
    {
        AllUsagersViewModel usagersViewModel = new AllUsagersViewModel();

        public UsagersPage()
        {
            try
            {
                Title = AppResource.strUsers;
                BindingContext = usagersViewModel;

                ListView lvUsagers = new ListView()
                {
                    HasUnevenRows = true,
                    ItemTemplate = new DataTemplate(() =>
                    {
                        Label lblNom = new Label() { FontAttributes = FontAttributes.Bold };
                        lblNom.SetBinding(Label.TextProperty, "Nom");
                        Label lblEmail = new Label();
                        lblEmail.SetBinding(Label.TextProperty, "Email");
                        return new ViewCell { View = new StackLayout { Padding = new Thickness(5), Children = { lblNom, lblEmail } } };
                    })
                };
                lvUsagers.SetBinding(ListView.ItemsSourceProperty, "UsagerListObservable");
                lvUsagers.ItemSelected += (sender, e) =>
                {
                    if (e.SelectedItem is Usager usager)
                    {
                        // Clearing the selection raises ItemSelected again with null, which the
                        // pattern test skips. It also lets the same user be tapped again after
                        // returning.
                        lvUsagers.SelectedItem = null;
                        OpenUsager(usager, false);
                    }
                };
                Content = lvUsagers;

                RefreshUsagers();
                // Unlike the toolbar messages, this subscription is made once in the constructor
                // and is not tied to OnAppearing. The list therefore follows PlanManager updates
                // even while an edit page is on top.
                MessagingCenter.Subscribe<PlanManager>(this, "OnUpdateUsager", (sender) =>
                {
                    Device.BeginInvokeOnMainThread(RefreshUsagers);
                });
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        void RefreshUsagers()
        {
            // Reloads the shared App.arrUsagers cache as well, so other code reading it sees the
            // same users as this list.
            App.arrUsagers = App.planRepository.GetAllUsager();
            usagersViewModel.UsagerListObservable = App.arrUsagers;
        }

        async void OpenUsager(Usager usager, bool blnNew)
        {
            try
            {
                UsagerItemPage uip = new UsagerItemPage(usager, blnNew);
                App.masterPage.SetPageMenu(uip.GetType(), uip);
                await App.masterPage.OpenDetailContentPageAsync(uip, true);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            RefreshUsagers();
            // Unsubscribing before subscribing keeps repeated appearances from stacking duplicate
            // handlers, which would open two edit pages per OnAjouter.
            MessagingCenter.Unsubscribe<MasterPage>(this, "OnAjouter");
            MessagingCenter.Unsubscribe<MasterPage>(this, "OnRefresh");
            MessagingCenter.Subscribe<MasterPage>(this, "OnAjouter", (sender) =>
            {
                // A new user starts with only a fresh Guid and is opened in insert mode; Save
                // fills in the rest.
                OpenUsager(new Usager { UsagerGuid = Guid.NewGuid().ToString() }, true);
            });
            MessagingCenter.Subscribe<MasterPage>(this, "OnRefresh", (sender) =>
            {
                App.masterPage.CheckForUpdate();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<MasterPage>(this, "OnAjouter");
            MessagingCenter.Unsubscribe<MasterPage>(this, "OnRefresh");
        }
    }
}
