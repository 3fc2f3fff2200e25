// Stand-in for the Xamarin.Essentials package: VersionTracking.CurrentVersion, taken from the
// entry assembly.
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        public static string CurrentVersion
        {
            get
            {
                return Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? string.Empty;
            }
        }
    }
}
