using System.Globalization;

namespace DaldaNor.Interfaces
{
    /// <summary>
    /// Implemented by each platform: makes ci the culture of the app's threads.
    /// </summary>
    public interface ILocalise
    {
        void SetLocale(CultureInfo ci);
    }
}
