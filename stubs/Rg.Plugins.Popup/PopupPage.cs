// Stand-in for the Rg.Plugins.Popup package: the popup page, a plain content page.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}
