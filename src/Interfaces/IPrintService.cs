using System.IO;

namespace DaldaNor.Interfaces
{
    /// <summary>
    /// Implemented by each platform: sends a PDF to the printer.
    /// </summary>
    public interface IPrintService
    {
        void Print(Stream inputStream, string fileName);
    }
}
