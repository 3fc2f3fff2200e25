/*
 * Shows the chosen level's map from the local "cartes" folder and, while the page is visible,
 * answers MasterPage's "OnDownload" message by having the master page download that level's map
 * file.
 */
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldaNor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MapPage : ContentPage
	{
		public MapPage ()
		{
			InitializeComponent ();
			// la carte du niveau choisi, téléchargée dans cartes/
			if (App.selectedNiveauItem != null)
				imgMap.Source = ImageSource.FromFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cartes", App.selectedNiveauItem.fileName));
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Clearing any earlier subscription first keeps repeated appearances from registering
			// the handler twice, which would start two downloads per message.
			MessagingCenter.Unsubscribe<MasterPage>(this, "OnDownload");
			MessagingCenter.Subscribe<MasterPage>(this, "OnDownload", (sender) =>
			{
				// The selected level is read when the message arrives, not when subscribing.
				App.masterPage.DownloadMap(App.selectedNiveauItem.fileName);
			});
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			MessagingCenter.Unsubscribe<MasterPage>(this, "OnDownload");
		}
	}
}
