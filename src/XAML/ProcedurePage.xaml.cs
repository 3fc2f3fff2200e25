/*
 * Shows procedures grouped by type in an accordion, with one item per distinct type returned by
 * App.planRepository. Each item holds a ListView of Procedure records. Tapping or selecting a
 * procedure stores it in App.selectedPDF and asks App.masterPage to open it by its Nom. The
 * accordion is rebuilt whenever PlanManager sends "OnUpdateProcedure", and "OnStatus" messages
 * update the status label. Menu message handlers are registered when the page appears and removed
 * when it disappears. Exceptions are reported through App.masterPage.SetStatusMessage instead of
 * being rethrown.
 */
using DaldaNor.Models;
using Syncfusion.XForms.Accordion;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldaNor.XAML
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProcedurePage : ContentPage
    {
        public ProcedurePage()
        {
            try
            {
                // InitializeComponent must run first because BuildDisplay and the status handler
                // use the accordion and statusMessage elements it creates.
                InitializeComponent();
                BuildDisplay();
                #region EVENTS
                // This subscription is made once, in the constructor, and OnDisappearing does not
                // remove it. The accordion is therefore rebuilt on every "OnUpdateProcedure"
                // message, even while the page is not visible.
                MessagingCenter.Subscribe<PlanManager>(this, "OnUpdateProcedure", (sender) =>
                {
                    BuildDisplay();
                });
                MessagingCenter.Subscribe<MasterPage, String>(this, "OnStatus", (sender, args) =>
                {
                    // The message is read as pipe-separated fields, and only the first field is
                    // shown. For example, "Sync done|extra" displays "Sync done"; text without a
                    // pipe is shown whole.
                    String[] tstParams = args.Split('|');
                    statusMessage.Text = tstParams[0];
                });
                #endregion
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }

        }

        private void MasterPage_statusCallEvent(object sender, EventArgs e) //Pour informer la page des evenement de mastepage ou d'une autre page
        {
            try
            {
                // The status text arrives as the sender object rather than in the event args. It
                // follows the same pipe rule as the "OnStatus" handler.
                String txt = (String)sender;
                String[] tstParams = txt.Split('|');
                statusMessage.Text = tstParams[0];
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Builds one accordion item per distinct procedure type, in the order
        /// GetDistinctProcedureTypes returns them. A type whose lookup returns null gets no item.
        /// An empty list still gets an item with an empty ListView.
        /// </summary>
        private void GenerateAccordionProcedure()
        {
            List<string> lstTypes = App.planRepository.GetDistinctProcedureTypes();
            List<Procedure> lstProcedures = null;
            // Clearing first makes each rebuild replace the existing items instead of appending
            // duplicates after them.
            accordion.Items.Clear();
            for (int i = 0; i < lstTypes.Count; i++)
            {
                lstProcedures = App.planRepository.GetProcedureByTypes(lstTypes[i]); //Obtenir la liste des Procedures
                if (lstProcedures != null)
                {
                    AccordionItem item = new AccordionItem();
                    // The header is a grid holding a blue rounded frame that shows the type name.
                    Grid grid = new Grid { Margin = new Thickness(3), Padding = new Thickness(3), BackgroundColor = Color.WhiteSmoke  }; //global grid
                    Frame frame = new Frame //Header title frame
                    {
                        BackgroundColor = Color.FromHex("#2196F3"),
                        Margin = new Thickness(3),
                        Padding = new Thickness(3),
                        CornerRadius = 10,
                        Content = new Label
                        {
                            Text = lstTypes[i],
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = 20
                        }
                    };
                    grid.Children.Add(frame);
                    // The fixed 400 height sets the space each type's list gets when its item is
                    // expanded.
                    StackLayout listContainer = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.Start, Padding = new Thickness(20, 5, 40, 5), Margin = new Thickness(10), HeightRequest = 400 }; //List container

                    #region Listview de la procedure
                    var listview = new ListView();

                    // The footer is an empty label, so the list ends with a blank footer row.
                    DataTemplate FooterTemplates = new DataTemplate(() => //Template footer
                    {
                        Label footerLabel = new Label { };

                        return footerLabel;
                    });
                    // The ListView calls this factory for each row. The bindings resolve against
                    // that row's Procedure, reading Description, NomFichier and DateCreation.
                    DataTemplate CellTemplates = new DataTemplate(() => //Template des cellules
                    {
                        StackLayout stkLayout = new StackLayout();

                        Frame cellFrame = new Frame
                        {
                            BackgroundColor = Color.White,
                            CornerRadius = 2,
                            Margin = new Thickness(5),
                            Padding = new Thickness(3.0),
                        };
                        StackLayout stkContent = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = new Thickness(5) };
                        Label lblDesc = new Label { FontAttributes = FontAttributes.Bold };
                        lblDesc.SetBinding(Label.TextProperty, "Description");
                        stkContent.Children.Add(lblDesc);
                        StackLayout stkFichierDate = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
                        Label lblFichier = new Label { };
                        lblFichier.SetBinding(Label.TextProperty, "NomFichier");
                        lblFichier.HorizontalOptions = LayoutOptions.StartAndExpand;
                        stkFichierDate.Children.Add(lblFichier);
                        Label lblDate = new Label { };
                        lblDate.SetBinding(Label.TextProperty, "DateCreation");
                        lblDate.HorizontalOptions = LayoutOptions.EndAndExpand;
                        stkFichierDate.Children.Add(lblDate);
                        // Only iOS gets explicit font sizes; other platforms keep the default
                        // label sizes.
                        if (Device.RuntimePlatform == "iOS")
                        {
                            lblDate.FontSize = 14;
                            lblFichier.FontSize = 14;
                            lblDesc.FontSize = 16;
                        }
                        stkContent.Children.Add(stkFichierDate);
                        cellFrame.Content = stkContent;

                        var tapGestureRecognizer = new TapGestureRecognizer();
                        tapGestureRecognizer.NumberOfTapsRequired = 1;
                        cellFrame.GestureRecognizers.Add(tapGestureRecognizer);
                        // The frame inherits the row's Procedure as its BindingContext.
                        // App.selectedPDF is set before OpenProcedure is called with that
                        // procedure's Nom.
                        tapGestureRecognizer.Tapped += async (object sender, EventArgs args) =>
                        {
                            Procedure procedure = (Procedure)((Frame)sender).BindingContext;
                            if (procedure != null)
                            {
                                App.selectedPDF = procedure;
                                App.masterPage.OpenProcedure(procedure.Nom);
                            }
                        };
                        stkLayout.Children.Add(cellFrame);
                        return new ViewCell { View = stkLayout };
                    });

                    // Transparent separators and background leave the white cell frames as the
                    // only visible row boundaries.
                    listview.SeparatorColor = Color.Transparent;
                    listview.BackgroundColor = Color.Transparent;
                    listview.ItemTemplate = CellTemplates;
                    listview.FooterTemplate = FooterTemplates;

                    listview.ItemsSource = lstProcedures;
                    // Uneven rows let each cell take the height of its framed, multi-line content.
                    listview.HasUnevenRows = true;
                    listview.Margin = new Thickness(5);
                    listContainer.Children.Add(listview);
                    #endregion

                    // The grid becomes the always-visible header, and the list container becomes
                    // the content shown when the item expands.
                    item.Header = grid;
                    item.Content = listContainer;
                    accordion.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Wraps generation so a failure shows a status message instead of throwing. The accordion
        /// is cleared first, so it may be left partly filled.
        /// </summary>
        private void BuildDisplay()
        {
            try
            {
                GenerateAccordionProcedure();

            }
            catch (Exception e)
            {
                App.masterPage.SetStatusMessage(e.Message, true, e);
            }


        }
        /// <summary>
        /// Uses the same open path as the cell tap. Resetting SelectedItem to null lets the same
        /// procedure be selected again. The null reset raises this event once more with a null
        /// item, which the null check ignores.
        /// </summary>
        private void ProcedurePage_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                Procedure item = (Procedure)e.SelectedItem;
                if (item != null)
                {
                    ListView lv = (ListView)sender;
                    App.selectedPDF = item;
                    App.masterPage.OpenProcedure(item.Nom);
                    lv.SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        private void SetupMenu()
        {
            try
            {
                // Removing any existing subscriptions first keeps repeated OnAppearing calls from
                // registering each menu handler twice.
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnProfile");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnUsagers");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnRefresh");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnReinitialiser");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnCancel");
                MessagingCenter.Unsubscribe<App, Xamarin.Essentials.DisplayInfoChangedEventArgs>(this, "OnOrientationChange");

                MessagingCenter.Subscribe<App, Xamarin.Essentials.DisplayInfoChangedEventArgs>(this, "OnOrientationChange", (sender, args) =>
                {
                });



                #region Manage Menu

                // Each menu message delegates to the matching App.masterPage action while this
                // page is visible.
                MessagingCenter.Subscribe<MasterPage>(this, "OnProfile", async (sender) =>
                {
                    App.masterPage.OpenProfile();
                });
                MessagingCenter.Subscribe<MasterPage>(this, "OnUsagers", async (sender) =>
                {
                    App.masterPage.OpenUsagers();
                });
                MessagingCenter.Subscribe<MasterPage>(this, "OnRefresh", async (sender) =>
                {
                    App.masterPage.CheckForUpdate();
                });
                MessagingCenter.Subscribe<MasterPage>(this, "OnReinitialiser", async (sender) =>
                {
                    App.masterPage.ResetAllData();
                });
                MessagingCenter.Subscribe<MasterPage>(this, "OnCancel", async (sender) =>
                {
                    // Cancel removes this page from the navigation stack.
                    await Navigation.PopAsync();
                });
                #endregion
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
                // Menu subscriptions are set up on each appearance, so the page reacts to menu
                // messages only while shown.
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
                // Removes the same six subscriptions SetupMenu made. The constructor's
                // "OnUpdateProcedure" and "OnStatus" subscriptions are left in place.
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnProfile");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnUsagers");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnRefresh");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnReinitialiser");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnCancel");
                MessagingCenter.Unsubscribe<App, Xamarin.Essentials.DisplayInfoChangedEventArgs>(this, "OnOrientationChange");
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                base.OnDisappearing();
            }
        }

    }
}
