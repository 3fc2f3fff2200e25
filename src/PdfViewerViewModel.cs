/*
 * Supplies a PDF as a Stream for binding: the file is looked up in a folder under the local
 * application data directory and opened if present, otherwise fetched over HTTP, written to that
 * same path and reopened from disk. The SetStreamAsync overloads pick the folder, either the fixed
 * "documents" folder or one the caller gives, and assign the result to PdfDocumentStream, whose
 * setter disposes the previous stream and raises PropertyChanged. Download errors are reported
 * through App.masterPage rather than thrown, and a failed download sets the property to null.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DaldaNor.Helpers;

namespace DaldaNor
{
    public class PdfViewerViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The current document stream, owned by this view model: replacing it through the property
        /// disposes the old one.
        /// </summary>
        private Stream _pdfDocumentStream;

        public event PropertyChangedEventHandler PropertyChanged;

        public Stream PdfDocumentStream
        {
            get
            {
                return _pdfDocumentStream;
            }

            set
            {
                // Assigning the same instance again does nothing, so the current stream is never
                // disposed while still in use. Any new value, including null, disposes the
                // previous stream before the change is announced.
                if (value != _pdfDocumentStream)
                {
                    _pdfDocumentStream?.Dispose();
                    this._pdfDocumentStream = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PdfDocumentStream"));
                }
            }
        }

        /// <summary>
        /// Notifies listeners of a change; if a handler throws, the exception is shown as a status
        /// message instead of propagating.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            try
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            catch(Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        public PdfViewerViewModel()
        {
        }

        /// <summary>
        /// When the file is already on disk, the stream is set before the constructor returns.
        /// Otherwise it arrives later through PropertyChanged, once the awaited download finishes.
        /// </summary>
        public PdfViewerViewModel(string strfileName)
        {

            try
            {
                SetStreamAsync(strfileName);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        public void SetStreamAsync()
        {
        }

        /// <summary>
        /// Looks for strfileName in the "documents" folder, e.g.
        /// LocalApplicationData/documents/manual.pdf. An existing file is opened directly;
        /// otherwise it is downloaded and cached there first. Either way the result goes through
        /// the PdfDocumentStream setter.
        /// </summary>
        public async void SetStreamAsync(string strfileName)
        {
            try
            {
                if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strfileName)))
                    PdfDocumentStream = File.OpenRead(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strfileName));

                else
                    PdfDocumentStream = await DownloadPdfStream(strfileName);

            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Works like the single-argument overload, but strdestination names the folder under local
        /// application data. The same strdestination is also passed to Settings.GetFileURL to build
        /// the download address.
        /// </summary>
        public async void SetStreamAsync(string strdestination,string strfileName)
        {
            try
            { 
                if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), strdestination, strfileName)))
                    PdfDocumentStream = File.OpenRead(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), strdestination, strfileName));
                else
                    PdfDocumentStream = await DownloadPdfStream(strdestination, strfileName);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Downloads strfilename from the URL that Settings.GetFileURL builds and saves the body to
        /// LocalApplicationData/strdestination/strfilename, replacing any file already there. It
        /// then returns a new read stream over the saved file. Returns null after showing an alert
        /// when App.IsServerReachable reports false, or after a status message when any step
        /// throws.
        /// </summary>
        public async Task<Stream> DownloadPdfStream(string strdestination, string strfilename)
        {
            try
            {

                if (await App.IsServerReachable())
                {
                    Stream strObject;
                    string strURL = Settings.GetFileURL(strfilename, strdestination);

                    using var httpClient = new HttpClient();
                    using var response = await httpClient.GetAsync(strURL);

                    // Only a 302 Found is followed, by one extra GET to the absolute URI in the
                    // Location header. Any other status takes the branch below, where an error status
                    // is not cached and ends in the catch.
                    if (response.StatusCode == HttpStatusCode.Found)
                    {
                        strObject = await (await httpClient.GetAsync(response.Headers.Location.AbsoluteUri)).Content.ReadAsStreamAsync();
                        using (Stream output = File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), strdestination, strfilename)))
                        {
                            CopyStream(strObject, output);
                        }
                        // The saved file is reopened instead of handing back the network stream.
                        // The caller gets a seekable FileStream over the cached copy, and the
                        // write handle is already closed by the using block above.
                        return File.OpenRead(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), strdestination, strfilename));
                    }
                    else
                    {
                        strObject = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync();
                        using (Stream output = File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), strdestination, strfilename)))
                        {
                            CopyStream(strObject, output);
                        }
                        return File.OpenRead(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), strdestination, strfilename));
                    }
                }
                else
                {
                    await App.masterPage.DisplayAlert(DaldaNor.Resx.AppResource.strServerUnavailableError, DaldaNor.Resx.AppResource.strMsgServerUnavailableDocumentError, DaldaNor.Resx.AppResource.strOk);
                    return null;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// The same download-and-cache flow as the public overload, fixed to the "documents" folder
        /// for both the URL and the local path. It is called by the single-argument SetStreamAsync.
        /// </summary>
        private async Task<Stream> DownloadPdfStream(string strfilename)
        {
            try
            {
                if (await App.IsServerReachable())
                {
                    Stream strObject;
                    string strURL = Settings.GetFileURL(strfilename, "documents");

                    using var httpClient = new HttpClient();
                    using var response = await httpClient.GetAsync(strURL);

                    if (response.StatusCode == HttpStatusCode.Found)
                    {
                        strObject = await (await httpClient.GetAsync(response.Headers.Location.AbsoluteUri)).Content.ReadAsStreamAsync();
                        using (Stream output = File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strfilename)))
                        {
                            CopyStream(strObject, output);
                        }
                        return File.OpenRead(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strfilename));
                    }
                    else
                    {
                        strObject = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync();
                        using (Stream output = File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strfilename)))
                        {
                            CopyStream(strObject, output);
                        }
                        return File.OpenRead(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents", strfilename));
                    }
                }
                else
                {
                    await App.masterPage.DisplayAlert(DaldaNor.Resx.AppResource.strServerUnavailableError, DaldaNor.Resx.AppResource.strMsgServerUnavailableDocumentError, DaldaNor.Resx.AppResource.strOk);
                    return null;
                }
            }
            catch(Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        // Mimics the .NET 4 Stream.CopyTo method
        public static void CopyStream(Stream input, Stream output)
        {
            // A read or write failure is shown as a status message and ends the copy without
            // rethrowing, so the caller continues with whatever bytes were already written.
            try
            {
                // Copies in 8192-byte chunks until Read returns 0 at the end of input. For
                // example, a 20,000-byte body whose reads fill the buffer is written as 8192 +
                // 8192 + 3616 bytes.
                byte[] buffer = new byte[8 * 1024];
                int len;
                while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, len);
                }
            }
            catch(Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
    }
}
