/*
 * Shows a PDF document in a page and wires the master page's menu messages to actions on it. The
 * constructors pick a source (a destination and file name, a file name, or a stream that falls
 * back to a local copy), bind a PdfViewerViewModel and subscribe to "OnStatus" so status text from
 * MasterPage appears in statusMessage. Local copies live in a "documents" folder under local
 * application data; LoadPDF and PrintPDF download a missing file first when the server is
 * reachable. OnAppearing registers the menu handlers and OnDisappearing removes them. Printing and
 * deletion act on App.selectedPDF and App.selectedPlan rather than on the page's own file name.
 */
using System;
using System.IO;
using DaldaNor.Interfaces;
using DaldaNor.Resx;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldaNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PDFsPage : ContentPage
    {
        /// <summary>
        /// Set only by the constructors that take a file name; it supplies the page title and the
        /// name used by the refresh and download handlers.
        /// </summary>
        private readonly string fileName;
        private PdfViewerViewModel pdfviewer;
        /// <summary>
        /// Stored from each constructor's blnPlan argument; true unless a caller passes false.
        /// </summary>
        public bool IsPlan = true;

        /// <summary>
        /// Builds only the XAML: no view model, binding or status subscription, and fileName stays
        /// null.
        /// </summary>
        public PDFsPage()
        {
            try
            {
                // Construction errors are shown in the master page status line instead of being
                // thrown, so the page object is still created.
                InitializeComponent();
            }
            catch (Exception ex) { App.masterPage.SetStatusMessage(ex.Message, true, ex); }
        }

        public PDFsPage(string destination, string strFilename, bool blnPlan = true)
        {
            try
            {
                fileName = strFilename;
                InitializeComponent();

                pdfviewer = new PdfViewerViewModel();
                IsPlan = blnPlan;
                //Binding the document stream.
                BindingContext = pdfviewer;
                // The returned task is not awaited, so the constructor returns before the stream
                // is set, and an exception raised after the method's first await does not reach
                // the catch below.
                pdfviewer.SetStreamAsync(destination, strFilename);
                Title = fileName;
                // The payload is "text|flag": "Saved|True" shows "Saved" in red, "Saved|False"
                // shows it in black. A payload without '|' makes index 1 throw inside the handler.
                MessagingCenter.Subscribe<MasterPage, string>(this, "OnStatus", (sender, args) =>
                {
                    statusMessage.TextColor = args.Split('|')[1] == "True" ? Color.Red : Color.Black;
                    statusMessage.Text = args.Split('|')[0];
                });
            }
            catch (Exception ex) { App.masterPage.SetStatusMessage(ex.Message, true, ex); }
        }

        public PDFsPage(string strFilename, bool blnPlan = true)
        {
            try
            {
                fileName = strFilename;
                InitializeComponent();

                pdfviewer = new PdfViewerViewModel();
                IsPlan = blnPlan;
                //Binding the document stream.
                BindingContext = pdfviewer;
                // Same as the previous constructor except that the view model resolves the
                // document from the file name alone.
                pdfviewer.SetStreamAsync(strFilename);
                Title = fileName;
                MessagingCenter.Subscribe<MasterPage, string>(this, "OnStatus", (sender, args) =>
                {
                    statusMessage.TextColor = args.Split('|')[1] == "True" ? Color.Red : Color.Black;
                    statusMessage.Text = args.Split('|')[0];
                });
            }
            catch (Exception ex) { App.masterPage.SetStatusMessage(ex.Message, true, ex); }
        }

        public PDFsPage(Stream stream, string strFilename, bool blnPlan = true)
        {
            try
            {
                fileName = strFilename;
                InitializeComponent();

                pdfviewer = new PdfViewerViewModel();
                IsPlan = blnPlan;
                // A null stream is replaced by the local copy in the documents folder;
                // File.OpenRead throws when that file is absent, and the catch reports it.
                stream = stream ?? File.OpenRead(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strFilename));
                //Binding the document stream.
                pdfviewer.PdfDocumentStream = stream;
                Title = fileName;
                BindingContext = pdfviewer;
                MessagingCenter.Subscribe<MasterPage, string>(this, "OnStatus", (sender, args) =>
                {
                    statusMessage.TextColor = args.Split('|')[1] == "True" ? Color.Red : Color.Black;
                    statusMessage.Text = args.Split('|')[0];
                });
            }
            catch (Exception ex) { App.masterPage.SetStatusMessage(ex.Message, true, ex); }
        }

        /// <summary>
        /// Being async void, callers cannot await it and any failure ends up only in the status
        /// line. If the file is missing and the server is unreachable, nothing is loaded and no
        /// message is shown.
        /// </summary>
        public async void LoadPDF(string strFilename)
        {
            try
            {
                // The folder must exist before DownloadFile writes into it.
                if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents")))
                    Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents"));
                if (!File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strFilename)))
                {
                    if (await App.IsServerReachable())
                    {
                        await App.planManager.DownloadFile(strFilename, "documents");
                        var localfilestream =
                            File.OpenRead(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strFilename));
                        // Loads straight into the viewer control, not through the view model's
                        // stream.
                        pdfViewerControl.LoadDocument(localfilestream);
                    }
                }
                else
                {
                    var localfilestream = File.OpenRead(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strFilename));
                    pdfViewerControl.LoadDocument(localfilestream);
                }
            }
            catch (Exception ex) { App.masterPage.SetStatusMessage(ex.Message, true, ex); }
        }

        /// <summary>
        /// Each handler is removed before it is added, so a page that appears several times keeps
        /// one handler per message and each menu action runs once.
        /// </summary>
        private void SetupMenu()
        {
            try
            {
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnBook");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnProfile");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnUsagers");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnRefresh");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnReinitialiser");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnDelete");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnPrint");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnCancel");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnDownload");
                MessagingCenter.Subscribe<MasterPage>(this, "OnProfile", (sender) =>
                {
                    App.masterPage.OpenProfile();
                });
                MessagingCenter.Subscribe<MasterPage>(this, "OnBook", (sender) =>
                {
                    App.masterPage.OpenProcedures();
                });
                MessagingCenter.Subscribe<MasterPage>(this, "OnUsagers", (sender) =>
                {
                    App.masterPage.OpenUsagers();
                });
                MessagingCenter.Subscribe<MasterPage>(this, "OnRefresh", (sender) =>
                {
                    // Reuses the constructor's file name; after the parameterless constructor it
                    // is null, Path.Combine throws, and LoadPDF reports the error.
                    LoadPDF(fileName);
                });
                MessagingCenter.Subscribe<MasterPage>(this, "OnReinitialiser", (sender) =>
                {
                    App.masterPage.ResetAllData();
                });
                MessagingCenter.Subscribe<MasterPage>(this, "OnDelete", (sender) =>
                {
                    RemoveFromDisplay();
                });
                MessagingCenter.Subscribe<MasterPage>(this, "OnPrint", (sender) =>
                {
                    PrintPDF();
                });
                MessagingCenter.Subscribe<MasterPage>(this, "OnCancel", async (sender) =>
                {
                    // The cancel action just leaves this page.
                    await Navigation.PopAsync();
                });
                MessagingCenter.Subscribe<MasterPage>(this, "OnDownload", async (sender) =>
                {
                    // Opens the local copy with an external app; unlike LoadPDF it does not
                    // download a missing file first.
                    var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", fileName);
                    if (await Launcher.CanOpenAsync(file))
                        await Launcher.OpenAsync(new OpenFileRequest
                        {
                            File = new ReadOnlyFile(file)
                        });
                    else
                    {
                        // When CanOpenAsync says no, platforms other than UWP still attempt the
                        // launch; UWP shows an alert that no associated app was found.
                        if (Device.RuntimePlatform != "UWP")
                            await Launcher.OpenAsync(new OpenFileRequest
                            {
                                File = new ReadOnlyFile(file)
                            });
                        else await DisplayAlert(AppResource.strAssociation, AppResource.strAssociationIntrouvable, AppResource.strOk);
                    }
                });
            }
            catch (Exception ex) { App.masterPage.SetStatusMessage(ex.Message, true, ex); }
        }

        /// <summary>
        /// The base call runs first, then the menu handlers are registered for as long as the page
        /// is visible.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                SetupMenu();
            }
            catch (Exception ex) { App.masterPage.SetStatusMessage(ex.Message, true, ex); base.OnAppearing(); }
        }

        /// <summary>
        /// Removes the same nine menu handlers that SetupMenu registers, so menu actions stop
        /// reaching a hidden page.
        /// </summary>
        protected override void OnDisappearing()
        {
            try
            {
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnProfile");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnUsagers");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnRefresh");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnReinitialiser");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnDelete");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnPrint");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnCancel");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnDownload");
                MessagingCenter.Unsubscribe<MasterPage>(this, "OnBook");
                // Drops the page's own reference; BindingContext still points to the view model.
                pdfviewer = null;
                base.OnDisappearing();
            }
            catch (Exception ex) { App.masterPage.SetStatusMessage(ex.Message, true, ex); base.OnDisappearing(); }
        }

        /// <summary>
        /// Follows the same folder, download and open sequence as LoadPDF, but for
        /// App.selectedPDF.NomFichier rather than fileName.
        /// </summary>
        private async void PrintPDF()
        {
            try
            {
                if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents")))
                    Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents"));
                if (!File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", App.selectedPDF.NomFichier)))
                {
                    if (await App.IsServerReachable())
                    {
                        await App.planManager.DownloadFile(App.selectedPDF.NomFichier, "documents");
                        var localfilestream = File.OpenRead(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", App.selectedPDF.NomFichier));
                        // DependencyService.Get returns null when no platform implementation is
                        // registered; the resulting exception is reported through the status line.
                        DependencyService.Get<IPrintService>().Print(localfilestream, App.selectedPDF.NomFichier);
                    }
                }
                else
                {
                    var localfilestream = File.OpenRead(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", App.selectedPDF.NomFichier));
                    DependencyService.Get<IPrintService>().Print(localfilestream, App.selectedPDF.NomFichier);
                }
            }
            catch (Exception ex) { App.masterPage.SetStatusMessage(ex.Message, true, ex); }
        }

        /// <summary>
        /// Does nothing, and shows nothing, when the server is unreachable. The plan is removed
        /// from the server map before the local repository, so a failure there skips the local
        /// delete, the notification and the navigation.
        /// </summary>
        private async void RemoveFromDisplay()
        {
            try
            {
                if (await App.IsServerReachable())
                {
                    await App.planManager.RemovePlanFromMap(App.selectedPlan);
                    App.planRepository.DeletePlan(App.selectedPlan);
                    // Sent with this page as sender, so subscribers must listen for PDFsPage to
                    // receive it.
                    MessagingCenter.Send(this, "OnPlanDeleted");
                    App.masterPage.CheckForUpdate();
                    // The page is left only after the deletion and the update check have been
                    // started.
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex) { App.masterPage.SetStatusMessage(ex.Message, true, ex); }
        }
    }
}
