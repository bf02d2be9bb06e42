/*
 * Runs the login program inside the test process and plays the parties it talks to. PipeServer
 * stands in for the helper service on a named pipe of newline-separated JSON. App writes the
 * program's registry settings, starts Form_Login or Program.Main on its own STA thread and tears
 * it down afterwards. Collector accepts telemetry posts over HTTP, and Helpers supplies polling,
 * message building, setting encryption and reflection on private fields. Tests run one at a time
 * because every App shares one registry key and Application.OpenForms. A typical test builds an
 * App, calls loaded() to take the handshake and then connect_remote() to get a second PipeServer
 * for the remote pipe.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Common.crypto;
using Login_UI.Forms;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Strings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Login_UI.Tests
{
    /// <summary>
    /// One named pipe served as the helper service serves it: every message received is kept,
    /// and a handshake is answered at once with handshake_code.
    /// </summary>
    internal class PipeServer : IDisposable
    {
        /// <summary>
        /// connect_remote derives the remote pipe name from this, and a reconnect test reopens a
        /// pipe under the same name.
        /// </summary>
        public readonly string Name;
        /// <summary>
        /// Written by the serve thread and polled by tests to see that the program closed its end.
        /// </summary>
        public volatile bool Ended;
        /// <summary>
        /// Null leaves the handshake unanswered; the tests treat 0 as accepted and 5 as refused.
        /// </summary>
        public int? handshake_code;
        private readonly NamedPipeServerStream pipe;
        /// <summary>
        /// Shared between the serve thread and test threads, so every access locks it.
        /// </summary>
        private readonly List<JObject> received = new List<JObject>();
        /// <summary>
        /// Stays null until a client connects; send waits for it.
        /// </summary>
        private StreamWriter writer;

        public PipeServer(string name, int? handshake_code = null)
        {
            Name = name;
            this.handshake_code = handshake_code;
            // A single instance in byte mode, so messages are framed only by newlines.
            pipe = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            // Background thread, so a pipe that never gets a client does not keep the test process
            // alive.
            new Thread(serve) { IsBackground = true }.Start();
        }

        private void serve()
        {
            try
            {
                // Blocks until the program connects; disposing the pipe makes this throw, which
                // also ends the thread.
                pipe.WaitForConnection();
                // UTF8Encoding(false) writes no byte order mark, so the first line starts with
                // '{'; AutoFlush sends each line at once.
                writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
                StreamReader reader = new StreamReader(pipe);
                string line;
                // ReadLine returns null once the client closes its end, which ends the loop.
                while ((line = reader.ReadLine()) != null)
                {
                    JObject message = JObject.Parse(line);
                    // The handshake is answered before the message is stored, so the program never
                    // waits on the test. With code 0 the reply is {"type":"device_info","code":0}.
                    if (handshake_code.HasValue && (string)message[ResourceKeyTable.GetString135()] == ResourceKeyTable.GetString136())
                        send(Helpers.msg(ResourceKeyTable.GetString136(), handshake_code));
                    // Kept even when answered, so loaded() can still take the handshake.
                    lock (received) received.Add(message);
                }
            }
            catch (Exception) { }
            // Reached after a normal end and after any exception, such as a parse failure or
            // Dispose.
            Ended = true;
        }

        /// <summary>
        /// Takes the first message of that type not taken yet.
        /// </summary>
        public JObject take(string type, int timeout_ms = 5000)
        {
            // Search and removal happen under one lock, so repeated takes of one type return
            // successive messages in arrival order; the wait throws TimeoutException after
            // timeout_ms.
            JObject found = null;
            Helpers.wait_until(() =>
            {
                lock (received)
                {
                    found = received.FirstOrDefault(m => (string)m[ResourceKeyTable.GetString135()] == type);
                    if (found != null) received.Remove(found);
                }
                return found != null;
            }, timeout_ms, "message " + type + " on " + Name);
            return found;
        }

        /// <summary>
        /// Unlike take, this leaves the message in place.
        /// </summary>
        public bool has(string type)
        {
            lock (received) return received.Any(m => (string)m[ResourceKeyTable.GetString135()] == type);
        }

        /// <summary>
        /// The lock on pipe keeps a test thread and the serve thread's handshake reply from
        /// interleaving lines.
        /// </summary>
        public void send(string json)
        {
            Helpers.wait_until(() => writer != null, 5000, "client on " + Name);
            lock (pipe) writer.WriteLine(json);
        }

        /// <summary>
        /// Closing the pipe breaks the program's connection; tests use this to make the service or
        /// remote pipe go away.
        /// </summary>
        public void Dispose()
        {
            pipe.Dispose();
        }
    }

    /// <summary>
    /// The program as Program.Main starts it, on its own UI thread, with its settings in the
    /// registry and a PipeServer playing the helper service.
    /// </summary>
    internal class App : IDisposable
    {
        public const string Url = "http://localhost/login";
        /// <summary>
        /// A fresh folder for each App holds the log, stats and web view data.
        /// </summary>
        public readonly string dir = Path.Combine(Path.GetTempPath(), "login_ui_" + Guid.NewGuid().ToString("N"));
        public readonly PipeServer service;
        public PipeServer remote;
        public JObject control;
        public Form_Login form;
        public readonly Thread thread;
        /// <summary>
        /// Signalled on the UI thread once the form exists, so the constructor returns only after
        /// that.
        /// </summary>
        private readonly ManualResetEvent created = new ManualResetEvent(false);

        /// <summary>
        /// A settings entry overrides a default and a null value removes it; serve false leaves no
        /// service, and non-null args run Program.Main instead of building the form.
        /// </summary>
        public App(Dictionary<string, object> settings = null, int? handshake_code = 0, bool dev_mode = false, bool serve = true, string[] args = null)
        {
            // Points per-user configuration at the private folder before the registry is touched.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            string pipe_name = "login_ui_test_" + Guid.NewGuid().ToString("N");
            // Clears what an earlier test left; false means a missing key is not an error.
            Registry.CurrentUser.DeleteSubKeyTree(Form_Login._registry_path, false);
            // Secrets and device values go through encrypt because the settings are stored in that
            // form.
            Dictionary<string, object> values = new Dictionary<string, object>
            {
                { ResourceKeyTable.GetString20(), Url },
                { ResourceKeyTable.GetString21(), 0 },
                { ResourceKeyTable.GetString22(), dir },
                { ResourceKeyTable.GetString30(), Helpers.encrypt(pipe_name) },
                { ResourceKeyTable.GetString31(), Helpers.encrypt("device-name") },
                { ResourceKeyTable.GetString32(), Helpers.encrypt("device-id") },
                { ResourceKeyTable.GetString267(), Path.Combine(dir, "webview") },
                { "ExitPassword", Helpers.encrypt("secret") },
            };
            // A null override survives the merge and is skipped at write time, so for example
            // PipeName null leaves no pipe setting.
            foreach (KeyValuePair<string, object> pair in settings ?? new Dictionary<string, object>())
                values[pair.Key] = pair.Value;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Form_Login._registry_path))
                foreach (KeyValuePair<string, object> pair in values.Where(pair => pair.Value != null))
                    key.SetValue(pair.Key, pair.Value);

            // Forms already open are recorded so the Main path can pick out the newly created
            // Form_Login.
            List<Form> before = Helpers.open_forms();
            // The pipe exists before the program starts, so its first connect can succeed.
            if (serve)
                service = new PipeServer(pipe_name, handshake_code);
            thread = new Thread(() =>
            {
                if (args != null)
                {
                    // Main is non-public and static, so it is invoked through reflection with args
                    // as its only argument.
                    typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
                    return;
                }
                // Built directly, without Main, when no args are given.
                form = new Form_Login(null, dev_mode);
                // The service answers before the page has loaded, as it does outside the tests.
                if (handshake_code == 0)
                    try { Helpers.wait_until(() => Helpers.get<DeepLink.DeepLinkSession>(form, "m_deeplink_session")?.IsConnected() != false); } catch (TimeoutException) { }
                created.Set();
                Application.Run(form);
            });
            // WinForms and WebView2 need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            // With Main the form is never handed back, so the constructor polls up to 10 s for a
            // new Form_Login, an ended thread or a message box shown instead.
            if (args == null)
                created.WaitOne(10000);
            else
                Helpers.wait_until(() => (form = Helpers.open_forms().OfType<Form_Login>().Except(before.OfType<Form_Login>()).FirstOrDefault()) != null
                    || !thread.IsAlive || Helpers.open_forms().Any(box => box.GetType().Name == "MessageBoxForm"), 10000, "form");
        }

        public WebView2 web_view => Helpers.get<WebView2>(form, "webView2");

        /// <summary>
        /// PostedMessages is filled from another thread, so a copy is taken under its lock.
        /// </summary>
        public List<string> page_messages()
        {
            List<string> messages = web_view.CoreWebView2.PostedMessages;
            lock (messages) return messages.ToList();
        }

        /// <summary>
        /// Invoke runs the action synchronously on the UI thread, which bridge calls need.
        /// </summary>
        public void on_ui(Action action) => form.Invoke(action);

        /// <summary>
        /// Waits for the first navigation to complete and the local handshake to be answered.
        /// </summary>
        public App loaded()
        {
            // Taking both messages here means later takes only see newer ones.
            service.take(ResourceKeyTable.GetString136());
            service.take(ResourceKeyTable.GetString167());
            return this;
        }

        /// <summary>
        /// The page asks for a remote session; the service answers with a remote pipe and host.
        /// </summary>
        public App connect_remote(string host = "remote-host")
        {
            // Called the way the page would call it, on the UI thread.
            on_ui(() => bridge.connect_remote("session-key", "remote-id", false, false));
            control = service.take(ResourceKeyTable.GetString144())[ResourceKeyTable.GetString137()].ToObject<JObject>();
            // Named after the service pipe, so it is unique to this test.
            remote = new PipeServer(service.Name + "_remote");
            JObject data = new JObject { { ResourceKeyTable.GetString181(), remote.Name } };
            // The control reply carries code 0, data.pipe and the host as message, after which the
            // program opens the remote pipe.
            service.send(Helpers.msg(ResourceKeyTable.GetString144(), 0, data, host));
            return this;
        }

        public Common.js_bridge.JS_Bridge bridge => (Common.js_bridge.JS_Bridge)web_view.CoreWebView2.HostObjects["bridge"];

        /// <summary>
        /// Readable while the program still holds the log open.
        /// </summary>
        public string log() => Helpers.read(Path.Combine(dir, ResourceKeyTable.GetString24()));

        /// <summary>
        /// True when the UI thread ended within the timeout.
        /// </summary>
        public bool ended(int timeout_ms = 10000) => thread.Join(timeout_ms);

        public void Dispose()
        {
            if (thread.IsAlive && form != null && form.IsHandleCreated && !form.IsDisposed)
            {
                Helpers.set(form, "m_launch_mode", 0);
                // Posted rather than invoked, so Dispose does not block on the UI thread.
                form.BeginInvoke(new Action(form.Close));
            }
            // An already disposed form gets a short join; otherwise the wait is up to 10 s.
            thread.Join(form != null && form.IsDisposed ? 500 : 10000);
            service?.Dispose();
            remote?.Dispose();
            // Under Mono a form that Application.Exit ended during Load stays listed, and the
            // next program's Application.Exit would stumble on it.
            MethodInfo remove = typeof(FormCollection).GetMethod("Remove", BindingFlags.NonPublic | BindingFlags.Instance);
            // Locks the same object that open_forms locks.
            lock (Application.OpenForms)
                foreach (Form closed in Helpers.open_forms().Where(open => open.IsDisposed))
                    remove.Invoke(Application.OpenForms, new object[] { closed });
        }
    }

    internal static class Helpers
    {
        /// <summary>
        /// Polls every 10 ms and checks the condition at least once; on timeout it throws
        /// TimeoutException naming what was awaited.
        /// </summary>
        public static void wait_until(Func<bool> condition, int timeout_ms = 5000, string what = "condition")
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout_ms);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("waited for " + what);
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Mono adds and removes open forms under a lock on the collection.
        /// </summary>
        public static List<Form> open_forms()
        {
            // The copy lets callers enumerate while UI threads open and close forms.
            lock (Application.OpenForms) return Application.OpenForms.Cast<Form>().ToList();
        }

        /// <summary>
        /// Builds one compact line such as {"type":"device_info","code":0}, with fields in the
        /// order type, code, message, data, each only when given; the pipe is newline-framed, so no
        /// indentation.
        /// </summary>
        public static string msg(string type, int? code = null, JObject data = null, string message = null)
        {
            JObject obj = new JObject { { ResourceKeyTable.GetString135(), type } };
            if (code.HasValue) obj.Add(ResourceKeyTable.GetString174(), code.Value);
            if (message != null) obj.Add(ResourceKeyTable.GetString175(), message);
            if (data != null) obj.Add(ResourceKeyTable.GetString137(), data);
            return obj.ToString(Formatting.None);
        }

        /// <summary>
        /// AES with the library's default mode and padding, the Crypto.KEY and Crypto.IV strings as
        /// ASCII bytes, and Base64 output.
        /// </summary>
        public static string encrypt(string text)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(Encoding.ASCII.GetBytes(Crypto.KEY), Encoding.ASCII.GetBytes(Crypto.IV)))
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// A missing file gives an empty string; the sharing flags let reading proceed while the
        /// program writes or deletes the file.
        /// </summary>
        public static string read(string path)
        {
            if (!File.Exists(path)) return string.Empty;
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (StreamReader reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Looks up the private instance field on the runtime type; a wrong name makes GetField
        /// return null and the call throw.
        /// </summary>
        public static V get<V>(object target, string name)
        {
            return (V)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static void set(object target, string name, object value)
        {
            FieldInfo field = target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
            // Enum.ToObject converts the value, so the field must be of an enum type.
            field.SetValue(target, Enum.ToObject(field.FieldType, value));
        }

        /// <summary>
        /// Waits for an open form of that type, hands it to answer on its own thread, and returns
        /// its caption.
        /// </summary>
        public static string answer(Func<Form, bool> which, Action<Form> answer)
        {
            Form found = null;
            // A form must be both listed and visible; the wait lasts up to 10 s.
            wait_until(() => (found = open_forms().FirstOrDefault(which)) != null && found.Visible, 10000, "dialog");
            string caption = null;
            // The caption is read and the action run on the dialog's own thread.
            found.Invoke(new Action(() => { caption = found.Text; answer(found); }));
            return caption;
        }

        public static string close_message_box()
        {
            // Matches message boxes by type name.
            return answer(form => form.GetType().Name == "MessageBoxForm", form => form.Close());
        }

        public static void answer_password(string text, bool ok = true)
        {
            answer(form => form is Form_Passwd, form =>
            {
                // Controls are found by their designer names; PerformClick closes the dialog
                // through the button's DialogResult.
                form.Controls.Find("textBox_Passwd", true)[0].Text = text;
                ((Button)form.Controls.Find(ok ? "button_OK" : "button_Cancel", true)[0]).PerformClick();
            });
        }
    }

    /// <summary>
    /// Plays the telemetry collector: keeps the body of each request.
    /// </summary>
    internal class Collector : IDisposable
    {
        /// <summary>
        /// A random port between 20000 and 59999.
        /// </summary>
        public readonly string Url = "http://127.0.0.1:" + new Random().Next(20000, 60000) + "/";
        private readonly List<string> events = new List<string>();
        private readonly HttpListener listener = new HttpListener();

        public Collector()
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // Requests are served one at a time; each body is stored whole and an
                        // empty response is sent.
                        HttpListenerContext context = listener.GetContext();
                        using (StreamReader reader = new StreamReader(context.Request.InputStream))
                            lock (events) events.Add(reader.ReadToEnd());
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Substring match against any stored body.
        /// </summary>
        public bool has(string text)
        {
            lock (events) return events.Any(e => e.Contains(text));
        }

        public void Dispose() => listener.Close();
    }
}
