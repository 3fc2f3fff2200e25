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
			// Applies the XAML markup, including Title; without it, Title stays unset.
			InitializeComponent ();
		}
	}
}
