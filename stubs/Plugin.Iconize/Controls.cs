// Stand-in for the Plugin.Iconize package: the icon controls. No renderer draws the icon; they
// are plain Forms views and pages that carry the icon key.
using Xamarin.Forms;

namespace Plugin.Iconize
{
    /// <summary>
    /// A label whose Text is an icon key.
    /// </summary>
    public class IconLabel : Label
    {
    }

    /// <summary>
    /// A toolbar item whose IconImageSource is an icon key, drawn in IconColor.
    /// </summary>
    public class IconToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty IconColorProperty =
            BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(IconToolbarItem), Color.Default);

        public Color IconColor
        {
            get { return (Color)GetValue(IconColorProperty); }
            set { SetValue(IconColorProperty, value); }
        }
    }

    /// <summary>
    /// A navigation page whose pages may carry IconToolbarItems.
    /// </summary>
    public class IconNavigationPage : NavigationPage
    {
        public IconNavigationPage()
        {
        }

        public IconNavigationPage(Page root) : base(root)
        {
        }
    }
}
