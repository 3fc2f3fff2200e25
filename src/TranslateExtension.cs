using System;
using DaldaNor.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaldaNor
{
    /// <summary>
    /// {local:Translate key} gives the AppResource text of that key in the app's language, or the
    /// key itself when there is no such text.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return string.Empty;
            return AppResource.ResourceManager.GetString(Text, AppResource.Culture) ?? Text;
        }
    }
}
