/*
 * Fills a label with the whole text of log.txt from the local application data folder, or with a
 * no-logs resource string when that file is missing.
 */
using System;
using System.IO;
using DaldaNor.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldaNor
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class LogPage : ContentPage
	{
		public LogPage ()
		{
            try
            {
                InitializeComponent ();
                if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "log.txt")))
                    using (StreamReader _StreamReader = new StreamReader(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "log.txt")))
                        lblLog.Text = _StreamReader.ReadToEnd();
                else lblLog.Text = AppResource.strNoLogs;
            }
            catch (Exception ex)
            {
                // Errors, including a failed read, go to the master page status message instead of
                // escaping the constructor.
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
	}
}
