namespace Common.js_bridge {
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using DeepLink;
    using Microsoft.Web.WebView2.WinForms;

    /// <summary>
    /// The host object that page script reaches as "bridge": the page reports its interface
    /// language and asks for a remote connection through it, and the form posts service events
    /// back to the page.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class JS_Bridge {
        private readonly DeepLinkSession session;

        public event JS_Bridge_Language_Changed Language_Changed;

        internal JS_Bridge(DeepLinkSession session) {
            this.session = session;
        }

        public Form MainForm { get; set; }

        public bool DevelopMode { get; set; }

        public string WebViewUDFPath { get; set; }

        /// <summary>
        /// Called by the page with the interface language the user picked.
        /// </summary>
        public void set_language(string language) {
            if (Language_Changed != null) { Language_Changed(language); }
        }

        /// <summary>
        /// Called by the page to control the remote device remote_id with the session key.
        /// </summary>
        public void connect_remote(string key, string remote_id, bool use_relay, bool use_tcp) {
            session.SendControlRequest(key, remote_id, use_relay, use_tcp);
        }

        /// <summary>
        /// Posts json to the page on the web view's UI thread; called from the pipe threads too.
        /// Nothing is posted while the page isn't ready.
        /// </summary>
        public void send_event(WebView2 web_view, string json) {
            if (web_view == null || !web_view.IsHandleCreated) { return; }
            web_view.BeginInvoke(new Action(() => {
                if (web_view.CoreWebView2 != null) { web_view.CoreWebView2.PostWebMessageAsJson(json); }
            }));
        }
    }
}
