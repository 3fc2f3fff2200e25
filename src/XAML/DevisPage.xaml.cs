/*
 * Shows the quotes (Devis) as an accordion with one section for each distinct type from
 * App.planRepository, filled from App.arrDevis by matching Type2. The constructor builds the
 * accordion once. It rebuilds it whenever PlanManager sends "OnUpdateDevis", and it mirrors
 * MasterPage "OnStatus" text into statusMessage. Tapping or selecting a row stores the Devis in
 * App.selectedPDF and then calls App.masterPage.OpenDevis with its Nom. OnAppearing registers the
 * menu and orientation subscriptions through SetupMenu, and OnDisappearing removes them.
 * Exceptions are reported through App.masterPage.SetStatusMessage.
 */
using System;
using System.Collections.Generic;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Essentials;
using DaldaNor.Models;
using Syncfusion.XForms.Accordion;
using Xamarin.Forms.Xaml;

namespace DaldaNor.XAML
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevisPage : ContentPage
    {
        #region --- constructeurs ---
        /// <summary>
        /// InitializeComponent must run first, because it creates the XAML elements (accordion,
        /// statusMessage) that BuildDisplay and the handlers use. Unlike the ones in SetupMenu, the
        /// two subscriptions made here are not removed in OnDisappearing, so they stay active while
        /// the page is hidden.
        /// </summary>
        public DevisPage()
        {
            try
            { 
                InitializeComponent();
                BuildDisplay();

                MessagingCenter.Subscribe<PlanManager>(this, "OnUpdateDevis", (sender) =>
                {
                    BuildDisplay();
                });

                MessagingCenter.Subscribe<MasterPage, string>(this, "OnStatus", (sender, args) =>
                {
                    // Only the text before the first '|' is shown. For example, "Envoi termine|x"
                    // displays "Envoi termine", and a message with no '|' is shown whole.
                    string[] args2 = args.Split('|');
                    statusMessage.Text = args2[0];
                });
            }
            catch (System.Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        private void MasterPage_statusCallEvent(object sender, EventArgs e)
        {
            try
            {
                // The status text arrives as the sender itself, so a sender that is not a string
                // throws InvalidCastException, and that exception is then reported by the catch
                // below.
                string st = (string)sender;
                string[] args = st.Split('|');
                statusMessage.Text = args[0];
             
            }
            catch (System.Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Clearing the items first means each rebuild replaces all sections instead of appending
        /// duplicates. Sections follow the order of GetDistinctDevisTypes. Each type scans all of
        /// App.arrDevis, so the work grows with the number of types times the number of quotes.
        /// </summary>
        private void GenerateAccordionDevis()
        {
            List <string> lstTypes = App.planRepository.GetDistinctDevisTypes();
            List<Devis> lstTemp = new List<Devis>();

            accordion.Items.Clear();

            for (int j = 0; j < lstTypes.Count; j++)
            {
                // A fresh list for each type gives every ListView its own source. Reusing a single
                // list would make all sections show the same items.
                lstTemp = new List<Devis>();

                foreach (Devis obj in App.arrDevis)
                {
                    // The match is exact, case-sensitive string equality. A type with no matching
                    // Devis still gets a section, with an empty list.
                    if (obj.Type2 == lstTypes[j])
                        lstTemp.Add(obj);
                }

                if (lstTemp != null)
                {
                    AccordionItem item = new AccordionItem();

                    Grid grdHeader = new Grid()
                    {
                        Margin = new Thickness(3),
                        Padding = new Thickness(3),
                        BackgroundColor = Color.WhiteSmoke
                    };

                    Frame frHeader = new Frame()
                    {
                        CornerRadius = 10,
                        BackgroundColor = Color.FromHex("#2196F3"),
                        Margin = new Thickness(3),
                        Padding = new Thickness(3)
                    };

                    Label lblType = new Label()
                    {
                        Text = lstTypes[j],
                        VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                        FontSize = 20
                    };

                    frHeader.Content = lblType;

                    grdHeader.Children.Add(frHeader);

                    // HeightRequest of 400 caps the section body, so a long list of quotes scrolls
                    // inside its ListView instead of stretching the accordion.
                    StackLayout sl = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        VerticalOptions = LayoutOptions.Start,
                        Padding = new Thickness(20, 5, 40, 5),
                        Margin = new Thickness(10),
                        HeightRequest = 400,
                    };

                    ListView lvDevis = new ListView();

                    // Gives each list a footer that is only an empty Label.
                    DataTemplate footerTemp = new DataTemplate(() =>
                    {
                        return new Label();
                    });

                    // This factory runs once per created cell. The bindings Description,
                    // NomFichier and DateCreation resolve against the Devis that the ListView sets
                    // as the cell's BindingContext. Inside the row, the file name is pushed left
                    // and the date right.
                    DataTemplate devisTemplate = new DataTemplate(() =>
                    {
                        StackLayout sl1 = new StackLayout();


                        Frame frPlans = new Frame
                        {
                            CornerRadius = 2,
                            BackgroundColor = Color.White,
                            Margin = new Thickness(5),
                            Padding = new Thickness(3)
                        };

                        StackLayout sl1a = new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            Padding = new Thickness(5)
                        };

                        Label lblDesc = new Label()
                        {
                            FontAttributes = FontAttributes.Bold

                        };
                        lblDesc.SetBinding(Label.TextProperty, "Description");
                        sl1a.Children.Add(lblDesc);

                        StackLayout sl2 = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };

                        Label lblFichier = new Label();
                        lblFichier.SetBinding(Label.TextProperty, "NomFichier");
                        lblFichier.HorizontalOptions = LayoutOptions.StartAndExpand;
                        sl2.Children.Add(lblFichier);

                        Label lbldate = new Label();
                        lbldate.SetBinding(Label.TextProperty, "DateCreation");
                        lbldate.HorizontalOptions = LayoutOptions.EndAndExpand;
                        sl2.Children.Add(lbldate);


                        // *** pour adapter les items au iOS 
                        if (Device.RuntimePlatform == "iOS")
                        {
                            lbldate.FontSize = 14;
                            lblFichier.FontSize = 14;
                            lblDesc.FontSize = 16;
                        }

                        sl1a.Children.Add(sl2);


                        frPlans.Content = sl1a;


                        // The frame inherits the cell's BindingContext, so the sender's
                        // BindingContext is the row's Devis. App.selectedPDF is set before
                        // OpenDevis is called, in the same order as DevisPage_ItemSelected.
                        TapGestureRecognizer tgr = new TapGestureRecognizer();
                        tgr.NumberOfTapsRequired = 1;
                        frPlans.GestureRecognizers.Add(tgr);
                        tgr.Tapped += (object sender, EventArgs args) =>
                        {
                            Devis obj = (Devis)((Frame)sender).BindingContext;
                            if (obj != null)
                            {
                                App.selectedPDF = obj;

                                App.masterPage.OpenDevis(obj.Nom);
                            }
                        };

                        sl1.Children.Add(frPlans);

                        return new ViewCell { View = sl1 };
                    });

                    // hides the separator between the rows
                    lvDevis.SeparatorColor = Color.Transparent;
                    lvDevis.BackgroundColor = Color.Transparent;
                    lvDevis.ItemTemplate = devisTemplate;
                    lvDevis.FooterTemplate = footerTemp;
                    // ItemsSource is a plain List, which sends no change notifications. Later
                    // content changes therefore reach the screen only through a full rebuild in
                    // GenerateAccordionDevis.
                    lvDevis.ItemsSource = lstTemp;
                    lvDevis.HasUnevenRows = true;
                    lvDevis.Margin = new Thickness(5);
                    sl.Children.Add(lvDevis);

                    item.Header = grdHeader;
                    item.Content = sl;
                    accordion.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// The wrapper keeps a failure in the build from escaping the constructor or the
        /// "OnUpdateDevis" handler. Sections added before the failure remain in the accordion.
        /// </summary>
        private void BuildDisplay()
        {
            try
            {
                GenerateAccordionDevis();

            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        #endregion

        private void DevisPage_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var item = (Devis)e.SelectedItem;
                if (item != null)
                {
                    ListView lstView = (ListView)sender;

                    // Setting SelectedItem to null afterwards lets the same row be chosen again.
                    // That reset raises ItemSelected once more with a null item, which the null
                    // check above ignores.
                    App.selectedPDF = item;

                    App.masterPage.OpenDevis(item.Nom);

                    lstView.SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Every subscription is removed before it is added again. Since OnAppearing can run many
        /// times, this keeps one handler per message instead of stacking a new one on each
        /// appearance.
        /// </summary>
        private void SetupMenu()
        {
            try
            {
                //*** unregister les msg center    
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnPrint");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnShare");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnDownload");

                // pour la rotation de l'ecran
                MessagingCenter.Unsubscribe<App, DisplayInfoChangedEventArgs>(this, "OnOrientationChange");
                MessagingCenter.Subscribe<App, DisplayInfoChangedEventArgs>(this, "OnOrientationChange", (sender, args) =>
                {
                    // The handler acts only when the new orientation is not Portrait and the
                    // device idiom is Tablet.
                    if (args.DisplayInfo.Orientation != Xamarin.Essentials.DisplayOrientation.Portrait)
                    {
                        if (Device.Idiom == TargetIdiom.Tablet)
                        {
                        }
                    }
                });

                MessagingCenter.Subscribe<MasterPage>(this, "OnPrint", (sender) =>
                {
                });

                MessagingCenter.Subscribe<MasterPage>(this, "OnShare", (sender) =>
                {
                });

                MessagingCenter.Subscribe<MasterPage>(this, "OnDownload", (sender) =>
                {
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

                // base.OnAppearing runs before SetupMenu, so the subscriptions are registered only
                // after the base page has handled appearing.
                SetupMenu();
            }
            catch (System.Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                base.OnAppearing();
            }
        }

        /// <summary>
        /// Removes the same four subscriptions that SetupMenu adds. This pairs each OnAppearing
        /// registration with a removal when the page is hidden.
        /// </summary>
        protected override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();

                // Clear subscribes
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnPrint");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnShare");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnDownload");
  
                // pour la rotation de l'ecran
                MessagingCenter.Unsubscribe<App, DisplayInfoChangedEventArgs>(this, "OnOrientationChange");
            }
            catch (System.Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                base.OnDisappearing();
            }
        }
    }
}
