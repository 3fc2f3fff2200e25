/*
 * Wraps the platform's key-value settings store in typed static properties. Each property reads
 * with a default when nothing was saved and writes straight through on set. GetFileURL builds
 * server addresses from two of them.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace DaldaNor.Helpers
{
    /// <summary>
    /// The app's settings, kept by the platform through Plugin.Settings.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Fetched on every access rather than kept, so each get and set goes to the current store.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        public static string ServerURL
        {
            // Each key is the property's own name through nameof, so renaming a property makes its
            // earlier saved value unreachable.
            get { return AppSettings.GetValueOrDefault(nameof(ServerURL), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(ServerURL), value); }
        }

        public static bool UseSSL
        {
            get { return AppSettings.GetValueOrDefault(nameof(UseSSL), false); }
            set { AppSettings.AddOrUpdateValue(nameof(UseSSL), value); }
        }

        public static string Language
        {
            get { return AppSettings.GetValueOrDefault(nameof(Language), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(Language), value); }
        }

        public static string UserName
        {
            get { return AppSettings.GetValueOrDefault(nameof(UserName), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(UserName), value); }
        }

        public static bool AutoConnect
        {
            get { return AppSettings.GetValueOrDefault(nameof(AutoConnect), false); }
            set { AppSettings.AddOrUpdateValue(nameof(AutoConnect), value); }
        }

        public static string MasterBehaviorValue
        {
            // Stored as text, giving Popover when nothing was saved.
            get { return AppSettings.GetValueOrDefault(nameof(MasterBehaviorValue), "Popover"); }
            set { AppSettings.AddOrUpdateValue(nameof(MasterBehaviorValue), value); }
        }

        public static bool TitlesVisible
        {
            get { return AppSettings.GetValueOrDefault(nameof(TitlesVisible), true); }
            set { AppSettings.AddOrUpdateValue(nameof(TitlesVisible), value); }
        }

        /// <summary>
        /// One of 8, 14 or 20 (small, medium, large).
        /// </summary>
        public static int MapIconsSize
        {
            // The default of 14 is the medium size.
            get { return AppSettings.GetValueOrDefault(nameof(MapIconsSize), 14); }
            set { AppSettings.AddOrUpdateValue(nameof(MapIconsSize), value); }
        }

        /// <summary>
        /// The address of a file that the server keeps in folder, e.g. documents or cartes.
        /// </summary>
        public static string GetFileURL(string file, string folder)
        {
            // The scheme is https when UseSSL is set and http otherwise. ServerURL, folder and
            // file are joined with slashes exactly as stored, with no encoding, so a ServerURL
            // ending in a slash gives a doubled slash.
            return "http" + (UseSSL ? "s" : "") + "://" + ServerURL + "/" + folder + "/" + file;
        }
    }
}
