namespace Strings {
    using System.Drawing;
    using System.Globalization;

    /// <summary>
    /// Texts shown to the user, in each language the program supports, picked by the current UI
    /// culture, and the window icon embedded in the program.
    /// </summary>
    internal static class UiResources {
        /// <summary>
        /// The languages these texts exist in; the first is the default.
        /// </summary>
        internal static readonly string[] Languages = { "en", "ko" };

        private static string Text(string en, string ko) {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ko" ? ko : en;
        }

        public static string GetTextSix() {
            return Text("Error", "오류");
        }

        public static string GetTextEight() {
            return Text("Cannot connect to the helper service.", "도우미 서비스에 연결할 수 없습니다.");
        }

        public static string GetTextNine() {
            return Text("Local authorization was refused.", "로컬 권한이 거부되었습니다.");
        }

        public static Icon GetIconTwo() {
            return new Icon(typeof(UiResources).Assembly.GetManifestResourceStream("Strings.icon_two.ico"));
        }
    }
}
