/*
 * Builds the sign-up form in code and wires its one button. Nothing is read or saved until that
 * button is tapped. Any exception, whether from building the form or from the click, the server
 * call included, is shown through the master page's status message and does not escape.
 */
using System;
using Xamarin.Forms;
using DaldaNor.Helpers;
using DaldaNor.Models;
using DaldaNor.Resx;

namespace DaldaNor.XAML
{
    /// <summary>
    /// Makes a plain user (rights 0), stores it on the device and sends it to the server.
    /// </summary>
    public class SignupPage : ContentPage
    {
        public SignupPage()
        {
            try
            {
                Title = AppResource.strSignup;
                Entry nom = new Entry() { Placeholder = AppResource.strName };
                Entry email = new Entry() { Placeholder = AppResource.strEmail };
                Entry password = new Entry() { Placeholder = AppResource.strPassword, IsPassword = true };

                Button btn = new Button() { Text = AppResource.strSignup };
                // The event gives this handler an async void body, so the try inside is the only
                // place its failures are caught. The entries are read at click time, not when the
                // page is built.
                btn.Clicked += async (sender, e) =>
                {
                    try
                    {
                        Usager user = new Usager
                        {
                            UsagerGuid = Guid.NewGuid().ToString(),
                            Nom = nom.Text,
                            Email = email.Text,
                            Hash = MyEncryption.EncryptHash(password.Text, 0),
                            Action = "insert"
                        };
                        // The user goes into the local repository before the server call. If
                        // SaveUsagerToServer throws, the user has already been added with Action
                        // insert, and the page stays open showing the error.
                        App.planRepository.AddNewUsager(user);
                        await App.planManager.SaveUsagerToServer(user);
                        // Reached only when both the local add and the server save succeed.
                        await Navigation.PopAsync();
                    }
                    catch (Exception ex)
                    {
                        App.masterPage.SetStatusMessage(ex.Message, true, ex);
                    }
                };

                Content = new ScrollView()
                {
                    Content = new StackLayout()
                    {
                        VerticalOptions = LayoutOptions.Center,
                        Padding = 30,
                        Spacing = 10,
                        Children = { nom, email, password, btn }
                    }
                };
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
    }
}
