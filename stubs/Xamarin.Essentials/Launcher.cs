// Stand-in for the Xamarin.Essentials package: Launcher for files. There is no desktop to hand
// a file to, so opening one only says so on standard output.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        /// <summary>
        /// True when uri names a file that exists.
        /// </summary>
        public static Task<bool> CanOpenAsync(string uri)
        {
            return Task.FromResult(!string.IsNullOrEmpty(uri) && System.IO.File.Exists(uri));
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            if (request?.File == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            Console.Out.WriteLine("Opening file " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }
}
