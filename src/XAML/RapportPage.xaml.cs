/*
 * Shows the reports grouped by type in an accordion. There is one item per distinct type from the
 * plan repository, each holding a list of the matching entries of App.arrRapports. The display is
 * built on construction and rebuilt whenever PlanManager sends OnUpdateRapport, while OnStatus
 * messages from MasterPage fill the status label. Tapping a report stores it in App.selectedPDF
 * and asks MasterPage to open it by Nom. Build errors go to the status message.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using DaldaNor.Models;
using Syncfusion.XForms.Accordion;
using Xamarin.Forms.Xaml;

namespace DaldaNor.XAML
{
    /// <summary>
    /// DevisPage's twin for the reports: one accordion item per Type2 with its reports.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RapportPage : ContentPage
    {
        public RapportPage()
        {
            try
            {
                InitializeComponent();
                BuildDisplay();

                // Each such message rebuilds the whole accordion from scratch through
                // BuildDisplay.
                MessagingCenter.Subscribe<PlanManager>(this, "OnUpdateRapport", (sender) =>
                {
                    BuildDisplay();
                });

                MessagingCenter.Subscribe<MasterPage, string>(this, "OnStatus", (sender, args) =>
                {
                    // Messages have the form text|more, and only the part before the first bar is
                    // shown. Text without a bar is shown whole.
                    string[] args2 = args.Split('|');
                    statusMessage.Text = args2[0];
                });
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        private void GenerateAccordionRapports()
        {
            List<string> lstTypes = App.planRepository.GetDistinctRapportTypes();

            // Cleared first so that a rebuild replaces the old items instead of adding to them. If
            // building fails partway, the items added before the failure stay on screen.
            accordion.Items.Clear();

            foreach (string strType in lstTypes)
            {
                List<Rapport> lstTemp = new List<Rapport>();
                foreach (Rapport obj in App.arrRapports)
                {
                    // Type2 must match exactly, including case. A type with no matching report
                    // still gets an item, with an empty list.
                    if (obj.Type2 == strType)
                        lstTemp.Add(obj);
                }

                Grid grdHeader = new Grid() { Margin = new Thickness(3), Padding = new Thickness(3), BackgroundColor = Color.WhiteSmoke };
                Frame frHeader = new Frame() { CornerRadius = 10, BackgroundColor = Color.FromHex("#2196F3"), Margin = new Thickness(3), Padding = new Thickness(3) };
                frHeader.Content = new Label() { Text = strType, VerticalTextAlignment = TextAlignment.Center, FontSize = 20 };
                grdHeader.Children.Add(frHeader);

                // The fixed height of 400 gives each open item the same size, and a longer list
                // scrolls inside it.
                StackLayout sl = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.Start, Padding = new Thickness(20, 5, 40, 5), Margin = new Thickness(10), HeightRequest = 400 };

                DataTemplate rapportTemplate = new DataTemplate(() =>
                {
                    Frame frRapport = new Frame { CornerRadius = 2, BackgroundColor = Color.White, Margin = new Thickness(5), Padding = new Thickness(3) };
                    StackLayout sl1a = new StackLayout { Orientation = StackOrientation.Vertical, Padding = new Thickness(5) };

                    Label lblDesc = new Label() { FontAttributes = FontAttributes.Bold };
                    lblDesc.SetBinding(Label.TextProperty, "Description");
                    sl1a.Children.Add(lblDesc);

                    StackLayout sl2 = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
                    Label lblFichier = new Label() { HorizontalOptions = LayoutOptions.StartAndExpand };
                    lblFichier.SetBinding(Label.TextProperty, "NomFichier");
                    sl2.Children.Add(lblFichier);
                    Label lbldate = new Label() { HorizontalOptions = LayoutOptions.EndAndExpand };
                    lbldate.SetBinding(Label.TextProperty, "DateCreation");
                    sl2.Children.Add(lbldate);
                    sl1a.Children.Add(sl2);
                    frRapport.Content = sl1a;

                    TapGestureRecognizer tgr = new TapGestureRecognizer();
                    frRapport.GestureRecognizers.Add(tgr);
                    tgr.Tapped += (object sender, EventArgs args) =>
                    {
                        // The frame inherits the ViewCell's binding context, which is the tapped
                        // Rapport.
                        Rapport obj = (Rapport)((Frame)sender).BindingContext;
                        if (obj != null)
                        {
                            // The report is stored in App.selectedPDF before OpenRapport is called
                            // with its Nom.
                            App.selectedPDF = obj;
                            App.masterPage.OpenRapport(obj.Nom);
                        }
                    };

                    return new ViewCell { View = new StackLayout { Children = { frRapport } } };
                });

                // HasUnevenRows lets each row take its frame's height. The footer template adds an
                // empty label after the last report.
                ListView lvRapports = new ListView
                {
                    SeparatorColor = Color.Transparent,
                    BackgroundColor = Color.Transparent,
                    ItemTemplate = rapportTemplate,
                    FooterTemplate = new DataTemplate(() => new Label()),
                    ItemsSource = lstTemp,
                    HasUnevenRows = true,
                    Margin = new Thickness(5)
                };
                sl.Children.Add(lvRapports);

                accordion.Items.Add(new AccordionItem { Header = grdHeader, Content = sl });
            }
        }

        private void BuildDisplay()
        {
            try
            {
                GenerateAccordionRapports();
            }
            catch (Exception ex)
            {
                // Catches errors from every build, both at construction and on OnUpdateRapport,
                // and passes them to App.masterPage.SetStatusMessage.
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
    }
}
