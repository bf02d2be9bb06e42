namespace Common.utils {
    using System.Windows.Forms;

    /// <summary>
    /// Keeps the user inside the fullscreen window: while engaged, an application message filter
    /// swallows Alt+F4, Alt+Tab, Alt+Esc, Ctrl+Esc and the Windows keys.
    /// </summary>
    internal class KioskGuard : IMessageFilter {
        internal const int WM_KEYDOWN = 0x0100;
        internal const int WM_SYSKEYDOWN = 0x0104;

        public void Engage() {
            Application.AddMessageFilter(this);
        }

        public void Release() {
            Application.RemoveMessageFilter(this);
        }

        public bool PreFilterMessage(ref Message m) {
            if (m.Msg != WM_KEYDOWN && m.Msg != WM_SYSKEYDOWN) { return false; }
            Keys key = (Keys)(int)m.WParam & Keys.KeyCode;
            if (key == Keys.LWin || key == Keys.RWin) { return true; }
            bool alt = (Control.ModifierKeys & Keys.Alt) != 0 || m.Msg == WM_SYSKEYDOWN;
            bool ctrl = (Control.ModifierKeys & Keys.Control) != 0;
            return (alt && (key == Keys.F4 || key == Keys.Tab || key == Keys.Escape)) || (ctrl && key == Keys.Escape);
        }
    }
}
