/*
 * Builds a login form in code and, when the button is pressed, checks the typed password against
 * the matching stored user record. Success sets the app-wide login and admin flags and the logged
 * user, rebuilds the main menu, saves the email and auto-connect choice to settings, and pops this
 * page. Failures show an alert; exceptions go to the master page's status line.
 */
using System;
using Xamarin.Forms;


using Plugin.Settings;
using Plugin.Settings.Abstractions;

using DaldaNor.Helpers;
using DaldaNor.Models;
using DaldaNor.Resx;
using DaldaNor.Interfaces;
using Plugin.Iconize;

namespace DaldaNor.XAML
{
    public class LoginPage : ContentPage
    {

        public LoginPage()
        {
            try
            {
                Title = AppResource.strLoginPage;
                // Pre-filled with the email saved at the last successful login, and the checkbox
                // restores the last auto-connect choice.
                Entry email = new Entry() { Placeholder = AppResource.strEmail, Text = Settings.UserName };
                Entry password = new Entry() { Placeholder = AppResource.strPassword, IsPassword = true };
                CheckBox chkautoconnect = new CheckBox() { HorizontalOptions = LayoutOptions.Start, WidthRequest = 30, IsChecked = Settings.AutoConnect };
                Label lbl = new Label() { Text = AppResource.strAutoConnect, HorizontalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center };
                StackLayout stk = new StackLayout() { Children = { chkautoconnect, lbl }, HorizontalOptions = LayoutOptions.Start, Orientation = StackOrientation.Horizontal };

                Button btn = new Button() { Text = AppResource.strLogin };
                btn.Clicked += async (sender, e) =>
                {
                    try
                    {

                        Usager user = App.planRepository.GetUsager(email.Text);
                        if(user!=null)
                        {
                            // The decrypted hash is split on ';': field 0 is compared with the
                            // typed password and field 1 is parsed as a rights number.
                            string[] strUserInfo = MyEncryption.DecryptHash(user.Hash).Split(';');
                            if(strUserInfo[0]== password.Text)
                            {
                                App.IsLoggedIn = true;
                                App.IsAdmin = MyEncryption.IsAdmin(user.Hash);
                                // Management mode needs all three: admin, the UWP platform and a
                                // desktop idiom. The "Gestion" entry goes in at index 0 before
                                // SetMainMenu, so the rebuilt menu includes it.
                                if(App.IsAdmin && Device.RuntimePlatform=="UWP" && Device.Idiom== TargetIdiom.Desktop)
                                {
                                    App.IsManagementMode = true;
                                    App.arrMasterPageItems.Insert(0, new MasterPageItem("Gestion", "fas-suitcase", "fas-wifi", null, Color.White, false));
                                }
                                App.loggedUsager = user;
                                App.SetMainMenu();
                                // This second admin check runs after SetMainMenu and the
                                // management-mode decision, so it only changes App.IsAdmin. A
                                // decrypted value with no ';' or a non-numeric rights field throws
                                // here; the catch reports it, and the flags and user set above
                                // stay set while the page is not popped.
                                if ((int.Parse(strUserInfo[1]) & MyEncryption.ADMIN_RIGHT) == MyEncryption.ADMIN_RIGHT)
                                    App.IsAdmin = true;
                                App.masterPage.SetStatusMessage(AppResource.strWelcome + " " + user.Nom, false, new Exception());
                                Settings.UserName = user.Email;
                                Settings.AutoConnect = chkautoconnect.IsChecked;
                                // Returns to whichever page pushed the login page.
                                await Navigation.PopAsync();
                            }
                            else
                            {
                                // The wrong-password case and the unknown-email case show the same
                                // alert text.
                                await DisplayAlert(AppResource.strAuthenticationError, AppResource.strMsgAuthenticationError, AppResource.strOk);
                            }
                        }
                        else
                        {
                            await DisplayAlert(AppResource.strAuthenticationError, AppResource.strMsgAuthenticationError, AppResource.strOk);
                        }
                    }catch(Exception ex)
                    {
                        App.masterPage.SetStatusMessage(ex.Message, true, ex);
                    }
                };

                // Visibility is read once, when the page is built, and is not updated if
                // connectivity changes later.
                Button btnsignup = new Button() { Text = AppResource.strSignup, IsVisible = App.IsConnected };
                btnsignup.Clicked += async (sender, e) =>
                {
                    try
                    {
                        await App.masterPage.OpenDetailContentPageAsync(new SignupPage(), true);
                    }
                    catch (Exception ex)
                    {
                        App.masterPage.SetStatusMessage(ex.Message, true, ex);
                    }
                };


                ScrollView svp = new ScrollView() { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                svp.Content = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 30,
                    Spacing = 10,
                    Children = {
                    new Label(){Text= AppResource.strLoginUsingCredentials,FontSize=Device.GetNamedSize(NamedSize.Large,typeof(Label)),HorizontalOptions=LayoutOptions.Center},
                    email,
                    password,
                    stk,
                    btn,
                    btnsignup
                }
                };
                Content = svp;

            }
            catch(Exception ex)
            {
                // If building the UI throws, Content may never be set, and the page shows empty
                // apart from the status message.
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }

        }
    }
}
