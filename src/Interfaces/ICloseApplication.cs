namespace DaldaNor.Interfaces
{
    /// <summary>
    /// Implemented by each platform: ends the app (the menu's Quit item).
    /// </summary>
    public interface ICloseApplication
    {
        void closeApplication();
    }
}
