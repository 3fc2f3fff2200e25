/*
 * Builds the page from XAML, then adds two icon toolbar items: a primary one whose click shows an
 * alert, and a secondary one whose click pops the navigation stack back to its root page.
 * Exceptions in the constructor and in both handlers go to App.masterPage.SetStatusMessage rather
 * than being rethrown.
 */
using Plugin.Iconize;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldaNor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageTwo : ContentPage
	{
		public PageTwo()
		{
			try
			{
				InitializeComponent();

				IconToolbarItem tbi = new IconToolbarItem()
				{
					IconImageSource = "fas-home",
					Text = "Home",
					IconColor = Color.DarkBlue,
					Order = ToolbarItemOrder.Primary,
				};
				tbi.Clicked += Tbi_Clicked;
				this.ToolbarItems.Add(tbi);



				// Secondary order puts this item in the toolbar's secondary area, apart from the
				// primary item.
				IconToolbarItem tbi2 = new IconToolbarItem()
				{
					IconImageSource = "fas-times-circle",
					Text = "test",
					IconColor = Color.DarkBlue,
					Order = ToolbarItemOrder.Secondary,
				};
				tbi2.Clicked += tbi2_Clicked;
				this.ToolbarItems.Add(tbi2);

			}
			catch (Exception e)
			{
				App.masterPage.SetStatusMessage(e.Message, true, e);
			}
		}

		private void tbi2_Clicked(object sender, EventArgs e)
		{
			try
			{
				this.Navigation.PopToRootAsync();
			}
			catch (Exception ex)
			{
				App.masterPage.SetStatusMessage(ex.Message, true, ex);
			}
		}

		private void Tbi_Clicked(object sender, EventArgs e)
		{
			try
			{
				DisplayAlert("asd","asd","Ok");
			}
			catch (Exception ex)
			{
				App.masterPage.SetStatusMessage(ex.Message, true, ex);
			}
		}
	}
}
