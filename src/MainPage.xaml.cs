/*
 * Chooses how the master pane is shown on each platform: on UWP a stored setting picks a portrait
 * or landscape split, while other platforms reset that setting to Popover and split on portrait,
 * and iOS also gets a menu icon.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldaNor
{
    public partial class MainPage : MasterDetailPage
    {
		public MainPage()
        {
            try
            {
                InitializeComponent();

                if (Device.RuntimePlatform == Device.UWP)
                {
                    // A stored value of Popover maps to SplitOnPortrait, and any other value gives
                    // SplitOnLandscape.
                    if (Helpers.Settings.MasterBehaviorValue == "Popover")
                        MasterBehavior = MasterBehavior.SplitOnPortrait;
                    else
                        MasterBehavior = MasterBehavior.SplitOnLandscape;
                }
                else
                {
                    Helpers.Settings.MasterBehaviorValue = "Popover";
                    MasterBehavior = MasterBehavior.SplitOnPortrait;
                }
                if (Device.RuntimePlatform == Device.iOS)
                    IconImageSource = "3bar.png";
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
    }
}
