/*
 * Builds the page from its compiled XAML and reports any loading failure through App.masterPage's
 * status message instead of throwing it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldaNor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageOne : ContentPage
	{
		public PageOne()
		{
			try
			{
				InitializeComponent();
			}
			catch (Exception e)
			{
				App.masterPage.SetStatusMessage(e.Message, true, e);
			}
		}
	}
}
