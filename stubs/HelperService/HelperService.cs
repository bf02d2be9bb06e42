// A stand-in for the helper service, the Windows service that drives remote sessions and sits at
// the other end of Login_UI's named pipes. That service is not rebuilt here; this console program
// takes its place so Login_UI can be run and tested under Mono. It serves the local pipe, answers
// the handshake, control, session-stop, prompt and status requests, opens a fresh remote pipe for
// each control session, sends the lines typed on stdin ("local <json>" or "remote <json>") to the
// program, prints every line in both directions, and, given a URL prefix, prints the bodies posted
// to the telemetry collector.
//
// Usage: HelperService.exe <pipe_name> <device_name> <device_id> [telemetry_url_prefix]
namespace HelperService {
    using System;
    using System.IO;
    using System.IO.Pipes;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Strings;

    /// <summary>
    /// Server end of one named pipe. Each client's lines are printed as "label> line" and handed
    /// to onLine; lines sent are printed as "label< line". One client at a time.
    /// </summary>
    internal class PipePeer {
        public readonly string Name;
        private readonly string label;
        private readonly Action<string> onLine;
        private readonly object sync = new object();
        private NamedPipeServerStream stream;
        private StreamWriter writer;
        private bool closed;

        public PipePeer(string label, string name, Action<string> onLine) {
            this.label = label;
            this.Name = name;
            this.onLine = onLine;
        }

        /// <summary>Serves clients one after another until the process ends.</summary>
        public void RunForever() {
            while (true) {
                try {
                    Serve(Create());
                } catch (Exception e) {
                    Program.Print($"# {label} pipe {Name} not created: {e.Message}");
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Creates the pipe before returning, so a client may connect at once, then serves one
        /// client on a background thread.
        /// </summary>
        public void StartOnce() {
            NamedPipeServerStream s = Create();
            new Thread(() => Serve(s)) { IsBackground = true }.Start();
        }

        public void Send(string line) {
            lock (sync) {
                if (writer == null) {
                    Program.Print($"# {label} pipe has no client, not sent: {line}");
                    return;
                }
                Program.Print(label + "< " + line);
                try {
                    writer.WriteLine(line);
                } catch (Exception e) {
                    Program.Print($"# {label} write failed: {e.Message}");
                }
            }
        }

        public void Close() {
            lock (sync) { closed = true; if (stream != null) { stream.Dispose(); } }
        }

        private NamedPipeServerStream Create() {
            lock (sync) {
                if (closed) { throw new ObjectDisposedException(Name); }
                stream = new NamedPipeServerStream(Name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                Program.Print($"# {label} pipe {Name} waiting");
                return stream;
            }
        }

        private void Serve(NamedPipeServerStream s) {
            try {
                s.WaitForConnection();
                lock (sync) { writer = new StreamWriter(s, new UTF8Encoding(false)) { AutoFlush = true }; }
                Program.Print($"# {label} client connected");
                StreamReader reader = new StreamReader(s, Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null) {
                    Program.Print(label + "> " + line);
                    try {
                        if (onLine != null) { onLine(line); }
                    } catch (Exception e) {
                        Program.Print($"# {label} line not handled: {e.Message}");
                    }
                }
            } catch (Exception e) {
                // The peer left or Close disposed the pipe; either way this client is done.
                if (!closed) { Program.Print($"# {label} pipe error: {e.Message}"); }
            }
            lock (sync) {
                writer = null;
                if (stream == s) { stream = null; }
                s.Dispose();
            }
            Program.Print($"# {label} pipe {Name} closed");
        }
    }

    internal static class Program {
        private static readonly object printSync = new object();
        private static readonly object remoteSync = new object();
        private static string pipeName, deviceName, deviceId;
        private static PipePeer local;
        private static PipePeer remote;
        private static int remoteCount;
        private static int serverState = 0;
        private static string promptValue = ResourceKeyTable.GetString150();

        public static void Print(string line) {
            lock (printSync) { Console.Out.WriteLine(line); }
        }

        private static int Main(string[] args) {
            if (args.Length < 3 || args.Length > 4) {
                Console.Error.WriteLine("usage: HelperService.exe <pipe_name> <device_name> <device_id> [telemetry_url_prefix]");
                return 2;
            }
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true });
            pipeName = args[0];
            deviceName = args[1];
            deviceId = args[2];
            if (args.Length == 4) {
                try {
                    StartTelemetry(args[3]);
                } catch (Exception e) {
                    Console.Error.WriteLine($"telemetry listener on {args[3]} not started: {e.Message}");
                    return 2;
                }
            }
            local = new PipePeer("local", pipeName, OnLocalLine);
            new Thread(ReadInput) { IsBackground = true }.Start();
            local.RunForever();
            return 0;
        }

        private static void OnLocalLine(string line) {
            JObject msg = Parse(line);
            if (msg == null) { return; }
            string type = Text(msg, ResourceKeyTable.GetString135());
            JObject data = msg[ResourceKeyTable.GetString137()] as JObject ?? new JObject();
            if (type == ResourceKeyTable.GetString136()) {
                bool ok = Text(data, ResourceKeyTable.GetString133()) == deviceName
                    && Text(data, ResourceKeyTable.GetString134()) == deviceId;
                local.Send(Reply(type, ok ? 0 : 1, ok ? null : "device name or id does not match", null));
            } else if (type == ResourceKeyTable.GetString144()) {
                string name = pipeName + "_remote_" + Interlocked.Increment(ref remoteCount);
                ReplaceRemote(name);
                local.Send(Reply(type, 0, Environment.MachineName, new JObject { { ResourceKeyTable.GetString181(), name } }));
            } else if (type == ResourceKeyTable.GetString146()) {
                ReplaceRemote(null);
                local.Send(Reply(type, 0, null, null));
            } else if (type == ResourceKeyTable.GetString167()) {
                string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                local.Send(Reply(type, 0, null, new JObject { { ResourceKeyTable.GetString68(), version } }));
            } else if (type == ResourceKeyTable.GetString169()) {
                local.Send(Reply(type, 0, null, new JObject { { ResourceKeyTable.GetString74(), serverState } }));
            } else if (type == ResourceKeyTable.GetString171()) {
                local.Send(Reply(type, 0, null, new JObject {
                    { ResourceKeyTable.GetString56(), deviceName }, { ResourceKeyTable.GetString141(), deviceId } }));
            } else if (type == ResourceKeyTable.GetString152()) {
                string value = Text(data, ResourceKeyTable.GetString36());
                if (value != null) { promptValue = value; }
                local.Send(Reply(type, 0, null, null));
            } else if (type == ResourceKeyTable.GetString154()) {
                local.Send(Reply(type, 0, null, new JObject { { ResourceKeyTable.GetString36(), promptValue } }));
            }
        }

        /// <summary>
        /// Closes the current remote pipe, if any, and starts serving the named one (none when
        /// name is null).
        /// </summary>
        private static void ReplaceRemote(string name) {
            lock (remoteSync) {
                if (remote != null) { remote.Close(); }
                remote = null;
                if (name == null) { return; }
                PipePeer peer = new PipePeer("remote", name, null);
                try {
                    peer.StartOnce();
                    remote = peer;
                } catch (Exception e) {
                    Print($"# remote pipe {name} not created: {e.Message}");
                }
            }
        }

        private static void ReadInput() {
            string line;
            while ((line = Console.In.ReadLine()) != null) {
                int space = line.IndexOf(' ');
                string target = space < 0 ? line.Trim() : line.Substring(0, space);
                string json = space < 0 ? string.Empty : line.Substring(space + 1);
                if (target == "local" && json.Trim().Length > 0) {
                    // A control reply typed here names a remote pipe; serve it before the program
                    // reads the reply and tries to connect.
                    JObject msg = Parse(json);
                    JObject data = msg == null ? null : msg[ResourceKeyTable.GetString137()] as JObject;
                    if (data != null && Text(msg, ResourceKeyTable.GetString135()) == ResourceKeyTable.GetString144()) {
                        string name = Text(data, ResourceKeyTable.GetString181());
                        if (!string.IsNullOrEmpty(name)) { ReplaceRemote(name); }
                    }
                    local.Send(json);
                } else if (target == "remote" && json.Trim().Length > 0) {
                    PipePeer peer = remote;
                    if (peer == null) {
                        Print("# no remote pipe open");
                    } else {
                        peer.Send(json);
                    }
                } else if (line.Trim().Length > 0) {
                    Print("# usage: local <json> | remote <json>");
                }
            }
            // Standard input ended: stop reading it and keep serving the pipes.
        }

        private static void StartTelemetry(string prefix) {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Print($"# telemetry listening on {prefix}");
            new Thread(() => {
                while (listener.IsListening) {
                    try {
                        HttpListenerContext context = listener.GetContext();
                        using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) {
                            Print("telemetry> " + reader.ReadToEnd());
                        }
                        context.Response.StatusCode = 200;
                        context.Response.Close();
                    } catch (Exception e) {
                        Print("# telemetry error: " + e.Message);
                    }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Returns null, after printing why, for a line that is not a JSON object.
        /// </summary>
        private static JObject Parse(string line) {
            try {
                return JObject.Parse(line);
            } catch (JsonException e) {
                Print("# not a JSON object: " + e.Message);
                return null;
            }
        }

        private static string Text(JObject obj, string key) {
            JValue value = obj[key] as JValue;
            return value == null || value.Value == null ? null : value.ToString();
        }

        private static string Reply(string type, int code, string message, JObject data) {
            JObject obj = new JObject();
            obj.Add(ResourceKeyTable.GetString135(), type);
            obj.Add(ResourceKeyTable.GetString174(), code);
            if (message != null) { obj.Add(ResourceKeyTable.GetString175(), message); }
            if (data != null) { obj.Add(ResourceKeyTable.GetString137(), data); }
            return obj.ToString(Formatting.None);
        }
    }
}
