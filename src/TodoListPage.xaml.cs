/*
 * Shows the to-do list page and wires its Go button to open a new map page as the master page's
 * detail content.
 */
using System;
using DaldaNor.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldaNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TodoListPage : ContentPage
    {
        public TodoListPage()
        {
            try
            {
                InitializeComponent();
                btnGo.Clicked += BtnGo_Clicked;
            }
            catch(Exception ex)
            {
                // Construction errors are shown as a master page status message instead of being
                // thrown.
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        private async void BtnGo_Clicked(object sender, EventArgs e)
        {
            try
            {
                var mp = new MapPage();
                // Registers the map page in the master page's menu before opening it.
                App.masterPage.SetPageMenu(mp.GetType(), mp);
                await App.masterPage.OpenDetailContentPageAsync(mp, true);
            }
            catch(Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
    }
}
