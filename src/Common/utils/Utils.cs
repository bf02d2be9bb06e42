namespace Common.utils {
    using System;
    using System.Globalization;
    using System.Threading;
    using Microsoft.Win32;
    using Strings;

    internal static class Utils {
        /// <summary>
        /// Reads HKCU\path\name. The default comes back when the key or value is absent or the
        /// value is not of T.
        /// </summary>
        public static T ReadRegistry<T>(string path, string name, T default_value) {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path)) {
                object value = key?.GetValue(name);
                return value is T ? (T)value : default_value;
            }
        }

        /// <summary>
        /// Writes path\name under HKLM when local_machine is true, else under HKCU.
        /// </summary>
        public static void WriteRegistry<T>(string path, string name, T value, bool local_machine) {
            RegistryKey root = local_machine ? Registry.LocalMachine : Registry.CurrentUser;
            using (RegistryKey key = root.CreateSubKey(path)) {
                key.SetValue(name, value);
            }
        }

        public static bool Support_Language(string language) {
            return Array.IndexOf(UiResources.Languages, language) >= 0;
        }

        /// <summary>
        /// Sets the UI culture of this thread and the default of every other, since the pipe
        /// threads raise handlers that show texts too.
        /// </summary>
        public static void SetLanguage(string language) {
            CultureInfo culture = new CultureInfo(language);
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}
