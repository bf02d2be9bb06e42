namespace DeepLink {
    using System.Text.RegularExpressions;

    /// <summary>
    /// Gives the name that the remote desktop window of a session carries in its title, for
    /// set_active_deeplink_window to match.
    /// </summary>
    internal static class DeepLinkHelper {
        private static bool escape = true;

        /// <summary>
        /// While on, the name comes back regex-escaped.
        /// </summary>
        public static void SetEscape(bool escape_name) {
            escape = escape_name;
        }

        public static string WindowName(string session_id) {
            return escape ? Regex.Escape(session_id ?? string.Empty) : session_id;
        }
    }
}
