// Stand-in for Microsoft's WebView2 control, a renderer whose native loader runs on Windows only
// (under Mono it fails with DllNotFoundException: WebView2Loader.dll). It holds the types and
// members Login_UI uses and no more: a plain control that draws the current address and every
// message posted to the page, and raises the navigation events as a browser would.
namespace Microsoft.Web.WebView2.Core {
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class CoreWebView2CreationProperties {
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs {
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs {
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs {
        public bool Handled { get; set; }
    }

    public class CoreWebView2Environment {
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null, object options = null) {
            return Task.FromResult(new CoreWebView2Environment());
        }
    }

    public class CoreWebView2Settings {
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool IsStatusBarEnabled { get; set; } = true;
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
        public bool IsPasswordAutosaveEnabled { get; set; } = true;
        public bool AreBrowserAcceleratorKeysEnabled { get; set; } = true;
    }

    public class CoreWebView2Profile {
        public Task ClearBrowsingDataAsync() {
            return Task.FromResult(0);
        }
    }

    public class CoreWebView2 {
        private readonly Action changed;

        internal CoreWebView2(Action changed) {
            this.changed = changed;
        }

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();

        public CoreWebView2Profile Profile { get; } = new CoreWebView2Profile();

        /// <summary>
        /// Objects handed to page script, by the name script reaches them under.
        /// </summary>
        public Dictionary<string, object> HostObjects { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Every message posted to the page, oldest first.
        /// </summary>
        public List<string> PostedMessages { get; } = new List<string>();

        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;

        public void AddHostObjectToScript(string name, object rawObject) {
            HostObjects[name] = rawObject;
        }

        public void PostWebMessageAsJson(string webMessageAsJson) {
            lock (PostedMessages) { PostedMessages.Add(webMessageAsJson); }
            changed();
        }

        /// <summary>
        /// What the page does when its script opens a window.
        /// </summary>
        public bool OpenWindow() {
            CoreWebView2NewWindowRequestedEventArgs args = new CoreWebView2NewWindowRequestedEventArgs();
            if (NewWindowRequested != null) { NewWindowRequested(this, args); }
            return !args.Handled;
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Microsoft.Web.WebView2.Core;

    public class WebView2 : Control, ISupportInitialize {
        private Uri source;

        public bool AllowExternalDrop { get; set; }

        public CoreWebView2CreationProperties CreationProperties { get; set; }

        public Color DefaultBackgroundColor {
            get { return BackColor; }
            set { BackColor = value; }
        }

        public double ZoomFactor { get; set; } = 1d;

        public CoreWebView2 CoreWebView2 { get; private set; }

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        /// <summary>
        /// Setting it raises NavigationStarting, requests the address off the UI thread as a
        /// browser loads it, and when the answer or the failure comes raises NavigationCompleted
        /// on the UI thread.
        /// </summary>
        public Uri Source {
            get { return source; }
            set {
                source = value;
                Invalidate();
                if (NavigationStarting != null) { NavigationStarting(this, new CoreWebView2NavigationStartingEventArgs()); }
                Action completed = () => { if (NavigationCompleted != null) { NavigationCompleted(this, new CoreWebView2NavigationCompletedEventArgs()); } };
                ThreadPool.QueueUserWorkItem(state => {
                    try { using (WebRequest.Create(value).GetResponse()) { } } catch (Exception) { }
                    // Closed before the page answered: no window is left to tell.
                    try { BeginInvoke(completed); } catch (InvalidOperationException) { }
                });
            }
        }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null) {
            if (CoreWebView2 == null) { CoreWebView2 = new CoreWebView2(() => { if (IsHandleCreated) { BeginInvoke(new Action(Invalidate)); } }); }
            return Task.FromResult(0);
        }

        public void Stop() {
        }

        public void BeginInit() {
        }

        public void EndInit() {
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            string text = source == null ? string.Empty : source.ToString();
            if (CoreWebView2 != null) {
                lock (CoreWebView2.PostedMessages) { text += Environment.NewLine + string.Join(Environment.NewLine, CoreWebView2.PostedMessages); }
            }
            TextRenderer.DrawText(e.Graphics, text, Font, ClientRectangle, Color.Black, TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix);
        }
    }
}
