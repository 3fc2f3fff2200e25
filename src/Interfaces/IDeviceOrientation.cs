namespace DaldaNor.Interfaces
{
    /// <summary>
    /// Implemented by each platform: "Portrait" or "Landscape".
    /// </summary>
    public interface IDeviceOrientation
    {
        string GetOrientation();
    }
}
