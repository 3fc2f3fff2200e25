/*
 * Gives the terminal platform its versions of the app's service interfaces, which Program
 * registers with DependencyService: culture switching, orientation, quitting, JPEG rotation, file
 * saving and printing. SaveFile is the shared file writer. PrintService calls it directly to put
 * the PDF in the print folder under LocalApplicationData, then disposes the caller's stream and
 * reports the path on the console.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DaldaNor.Interfaces;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Terminal;

namespace DaldaNor.Terminal
{
    /// <summary>
    /// This machine's implementations of the app's platform interfaces.
    /// </summary>
    public class Localise : ILocalise
    {
        public void SetLocale(CultureInfo ci)
        {
            // The two defaults cover threads started afterwards. The next two lines switch the
            // calling thread, which is already running.
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }

    public class DeviceOrientation : IDeviceOrientation
    {
        public string GetOrientation()
        {
            // Gives the name of the Xamarin.Essentials orientation value, so Unknown can come back
            // besides Portrait and Landscape.
            return DeviceDisplay.MainDisplayInfo.Orientation.ToString();
        }
    }

    public class CloseApplication : ICloseApplication
    {
        public void closeApplication()
        {
            TerminalHost.Current.Quit();
        }
    }

    public class Dependency : IDependency
    {
        public Task<byte[]> RotateImage(byte[] imageData)
        {
            using (SKBitmap source = SKBitmap.Decode(imageData))
            using (SKBitmap rotated = new SKBitmap(source.Height, source.Width))
            {
                using (SKCanvas canvas = new SKCanvas(rotated))
                {
                    // Moving the canvas right by the new width and then turning it 90 degrees
                    // turns the picture clockwise. For a 400x300 source drawn into a 300x400
                    // target, the top-left corner (0,0) lands at (300,0) and the bottom-left
                    // (0,300) at (0,0).
                    canvas.Translate(rotated.Width, 0);
                    canvas.RotateDegrees(90);
                    canvas.DrawBitmap(source, 0, 0);
                }
                // The result is re-encoded as JPEG at quality 90 whatever the input was. All the
                // work is done before the already-completed Task is returned.
                using (SKData data = rotated.Encode(SKEncodedImageFormat.Jpeg, 90))
                {
                    return Task.FromResult(data.ToArray());
                }
            }
        }

        public string SaveFile(Stream data, string fileName, string folder)
        {
            string strFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), folder);
            Directory.CreateDirectory(strFolder);
            string strPath = Path.Combine(strFolder, fileName);
            // File.Create replaces any file of the same name, and copying starts at the stream's
            // current position.
            using (FileStream output = File.Create(strPath))
            {
                data.CopyTo(output);
            }
            return strPath;
        }
    }

    /// <summary>
    /// A printer is a device this machine has not: the PDF is spooled to
    /// LocalApplicationData/print/{file}.
    /// </summary>
    public class PrintService : IPrintService
    {
        public void Print(Stream inputStream, string fileName)
        {
            string strPath = new Dependency().SaveFile(inputStream, fileName, "print");
            // The stream is disposed here, so the caller must not use it after Print.
            inputStream.Dispose();
            Console.WriteLine("Printed: " + strPath);
        }
    }
}
