using Xamarin.Forms;

namespace DaldaNor.XAML
{
    /// <summary>
    /// Marks the menu's Quit item: MasterPage closes the app instead of opening this page.
    /// </summary>
    public class QuitPage : ContentPage
    {
    }
}
