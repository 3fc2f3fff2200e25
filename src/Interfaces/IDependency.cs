using System.IO;
using System.Threading.Tasks;

namespace DaldaNor.Interfaces
{
    /// <summary>
    /// Implemented by each platform: file and image work done with the platform's own APIs.
    /// </summary>
    public interface IDependency
    {
        /// <summary>
        /// Turns a JPEG a quarter turn and gives back the new JPEG.
        /// </summary>
        Task<byte[]> RotateImage(byte[] imageData);

        /// <summary>
        /// Writes the stream to LocalApplicationData/{folder}/{fileName} and gives back that path.
        /// </summary>
        string SaveFile(Stream data, string fileName, string folder);
    }
}
