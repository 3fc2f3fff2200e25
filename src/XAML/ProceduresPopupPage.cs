/*
 * Builds, in code, a popup that lists App.arrProcedures, with each procedure's description in bold
 * above its file name. Selecting a row closes the popup, records the procedure in App.selectedPDF
 * and asks MasterPage to open it by Nom. Any failure, while building or on selection, is passed to
 * the status message.
 */
using System;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using DaldaNor.Models;
using DaldaNor.Resx;

namespace DaldaNor.XAML
{
    /// <summary>
    /// Lists the procedures; choosing one closes the popup and opens its PDF.
    /// </summary>
    public class ProceduresPopupPage : PopupPage
    {
        public ProceduresPopupPage()
        {
            try
            {
                Title = AppResource.strProcedures;
                // The list is read from App.arrProcedures once, when the popup is built.
                ListView lvProcedures = new ListView()
                {
                    ItemsSource = App.arrProcedures,
                    ItemTemplate = new DataTemplate(() =>
                    {
                        Label lblDesc = new Label() { FontAttributes = FontAttributes.Bold };
                        lblDesc.SetBinding(Label.TextProperty, "Description");
                        Label lblFichier = new Label();
                        lblFichier.SetBinding(Label.TextProperty, "NomFichier");
                        return new ViewCell { View = new StackLayout { Padding = new Thickness(5), Children = { lblDesc, lblFichier } } };
                    })
                };
                lvProcedures.ItemSelected += async (sender, e) =>
                {
                    try
                    {
                        // The pattern test skips selections that are not a Procedure, including
                        // the null sent when a selection is cleared.
                        if (e.SelectedItem is Procedure procedure)
                        {
                            // The popup is awaited closed before the selection is stored and the
                            // procedure is opened.
                            await PopupNavigation.Instance.PopAsync();
                            App.selectedPDF = procedure;
                            App.masterPage.OpenProcedure(procedure.Nom);
                        }
                    }
                    catch (Exception ex)
                    {
                        App.masterPage.SetStatusMessage(ex.Message, true, ex);
                    }
                };
                // The 40-unit margin leaves the page beneath visible around the white frame.
                Content = new Frame()
                {
                    Margin = new Thickness(40),
                    BackgroundColor = Color.White,
                    Content = new StackLayout() { Children = { new Label() { Text = AppResource.strProcedures, FontSize = 20 }, lvProcedures } }
                };
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
    }
}
