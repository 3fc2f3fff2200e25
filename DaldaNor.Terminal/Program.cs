using System;
using System.IO;
using DaldaNor.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Terminal;

namespace DaldaNor.Terminal
{
    /// <summary>
    /// The platform head for this machine: it registers the platform's implementations of the
    /// app's interfaces, creates the App and hands it to the terminal host.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start().Run(Console.In, Console.Out);
        }

        /// <summary>
        /// Sets up the platform and the app (its data under LocalApplicationData) and gives back
        /// the host that shows it.
        /// </summary>
        public static TerminalHost Start()
        {
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            TerminalPlatform.Init();
            DependencyService.Register<ILocalise, Localise>();
            DependencyService.Register<IDeviceOrientation, DeviceOrientation>();
            DependencyService.Register<ICloseApplication, CloseApplication>();
            DependencyService.Register<IDependency, Dependency>();
            DependencyService.Register<IPrintService, PrintService>();
            App app = TerminalPlatform.Invoke(() => new App(""));
            return new TerminalHost(app);
        }
    }
}
