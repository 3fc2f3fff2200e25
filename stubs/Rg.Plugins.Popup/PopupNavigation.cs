// Stand-in for the Rg.Plugins.Popup package: popups shown as modal pages of the application's
// main page.
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public sealed class PopupNavigation
    {
        private static readonly PopupNavigation instance = new PopupNavigation();

        private PopupNavigation()
        {
        }

        public static PopupNavigation Instance
        {
            get
            {
                return instance;
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            // The popup is pushed onto the main page's modal stack, so it also shows up in
            // ModalStack; the package keeps popups on a popup stack of its own instead.
            return MainNavigation().PushModalAsync(page, animate);
        }

        /// <summary>
        /// Closes the top popup; the top modal page must be one.
        /// </summary>
        public Task PopAsync(bool animate = true)
        {
            INavigation navigation = MainNavigation();
            if (!(navigation.ModalStack.LastOrDefault() is PopupPage))
            {
                throw new InvalidOperationException("No popup page is open.");
            }
            return navigation.PopModalAsync(animate);
        }

        private static INavigation MainNavigation()
        {
            Page main = Application.Current?.MainPage;
            if (main == null)
            {
                throw new InvalidOperationException("The application has no main page to show popups on.");
            }
            return main.Navigation;
        }
    }
}
