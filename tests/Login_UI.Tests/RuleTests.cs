/*
 * Checks the login program's rules with xUnit facts. Most facts stand up in-process PipeServer
 * peers on fresh pipe names and connect a DeepLinkSession or PipeConnection to them. They then
 * push JSON built by Helpers.msg and poll with Helpers.wait_until before asserting on the events
 * raised. The remote-pipe facts share remote_session, which brings the control pipe up and hands
 * the session a second pipe; what the session sends is checked by taking messages off that second
 * server. Other facts drive Form_Login through the App harness and reflection, use settings under
 * Form_Login._registry_path in the current user's registry, and call the crypto, log and kiosk
 * helpers directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Common.crypto;
using Common.log;
using Common.pipe;
using Common.utils;
using DeepLink;
using Login_UI.Forms;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Strings;
using Xunit;

namespace Login_UI.Tests
{
    /// <summary>
    /// The rules, branches and error paths the program rests on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Opens the session's control pipe to the given server and fails the fact at once if the
        /// connect call returns false. The handshake is not done yet, so callers that need it still
        /// wait on IsConnected.
        /// </summary>
        private static DeepLinkSession connect(PipeServer service)
        {
            DeepLinkSession session = new DeepLinkSession();
            Assert.True(session.ConnectIpc(service.Name, "device-name", "device-id"));
            return session;
        }

        /// <summary>
        /// Formatting the GUID as N gives 32 hex digits with no dashes, so each fact gets its own
        /// pipe name and never meets a server from another fact.
        /// </summary>
        private static string new_pipe() => "login_ui_rule_" + Guid.NewGuid().ToString("N");

        [Fact]
        public void Handshake_passes_only_on_code_0()
        {
            // Three handshake replies are tried, each on its own server: no code, code 3 and code
            // 0. Only 0 should report a passed handshake and leave the session connected.
            foreach (int? code in new int?[] { null, 3, 0 })
                using (PipeServer service = new PipeServer(new_pipe()))
                {
                    DeepLinkSession session = connect(service);
                    List<bool> results = new List<bool>();
                    session.AddLocalAuthCompleted(pass => results.Add(pass));
                    // The server first takes the session's handshake request off the pipe, then
                    // answers with the same message type carrying the code under test.
                    service.take(ResourceKeyTable.GetString136());
                    service.send(Helpers.msg(ResourceKeyTable.GetString136(), code));
                    Helpers.wait_until(() => results.Count == 1);
                    Assert.Equal(code == 0, results[0]);
                    Assert.Equal(code == 0, session.IsConnected());
                    session.DisconnectIpc();
                    // With the pipe dropped, a request sends nothing and returns.
                    session.RequestServerState();
                }
        }

        [Fact]
        public void Local_messages_without_type_code_or_payload()
        {
            // Unlike the handshake fact, this server gets a second argument of 0 and the fact
            // sends no reply before waiting on IsConnected, so the server answers the handshake
            // itself.
            using (PipeServer service = new PipeServer(new_pipe(), 0))
            {
                DeepLinkSession session = connect(service);
                Helpers.wait_until(session.IsConnected);
                List<string> raised = new List<string>();
                session.AddRemoteConnected((code, message) => raised.Add($"remote {code} {message}"));
                session.AddLocalDeviceInfoReceived((code, name, id) => raised.Add($"device {code} '{name}' '{id}'"));
                session.AddServerConnectionState((code, message, state) => raised.Add("state"));
                session.AddVersionInfoReceived(version => raised.Add("version " + version));

                // Each message lacks a type, code or payload in a different way. The version reply
                // goes last so that, once it is seen, every earlier message has been handled.
                service.send("{\"" + ResourceKeyTable.GetString174() + "\":0}");
                service.send(Helpers.msg(ResourceKeyTable.GetString169(), 0));
                service.send(Helpers.msg(ResourceKeyTable.GetString144(), 0, null, "no pipe"));
                service.send(Helpers.msg(ResourceKeyTable.GetString171(), null, new JObject { { ResourceKeyTable.GetString56(), "n" }, { ResourceKeyTable.GetString141(), "i" } }));
                service.send("not json");
                service.send(Helpers.msg(ResourceKeyTable.GetString167(), 0, new JObject { { ResourceKeyTable.GetString68(), "9" } }));
                Helpers.wait_until(() => raised.Contains("version 9"));
                // Only three events come out and no state event is raised. The remote message
                // without a payload still reports its code and text. The device message without a
                // code reports -1 with an empty name and id, even though its payload holds values.
                Assert.Equal(new[] { "remote 0 no pipe", "device -1 '' ''", "version 9" }, raised);
                session.DisconnectIpc();
            }
        }

        /// <summary>
        /// A session with its remote pipe up, as a control reply leaves it.
        /// </summary>
        private static DeepLinkSession remote_session(PipeServer service, PipeServer remote)
        {
            DeepLinkSession session = connect(service);
            Helpers.wait_until(session.IsConnected);
            bool up = false;
            session.AddRemoteIpcConnected((pipe, key) => up = true);
            // The control reply carries the remote pipe's name in its payload. The session
            // connects to that second server and raises RemoteIpcConnected, which sets the flag
            // being waited on.
            service.send(Helpers.msg(ResourceKeyTable.GetString144(), 0, new JObject { { ResourceKeyTable.GetString181(), remote.Name } }, "host"));
            Helpers.wait_until(() => up);
            return session;
        }

        [Fact]
        public void Error_codes_go_out_only_from_257_to_261_with_a_value()
        {
            // The remote server's name is built from the control pipe's name, so both stay unique
            // for each fact.
            string name = new_pipe();
            using (PipeServer service = new PipeServer(name, 0))
            using (PipeServer remote = new PipeServer(name + "_remote"))
            {
                DeepLinkSession session = remote_session(service, remote);
                // 256 and 262 lie just outside 257..261, and 258 has an empty value, so none of
                // the first three may send. Only the 257 and 261 sends should reach the remote
                // pipe, in that order.
                session.SendErrorCode(256, "1");
                session.SendErrorCode(262, "1");
                session.SendErrorCode(258, "");
                session.SendErrorCode(257, "1");
                session.SendErrorCode(261, "2");
                Assert.Equal(257, (int)remote.take(ResourceKeyTable.GetString157())[ResourceKeyTable.GetString137()][ResourceKeyTable.GetString156()]);
                Assert.Equal(261, (int)remote.take(ResourceKeyTable.GetString157())[ResourceKeyTable.GetString137()][ResourceKeyTable.GetString156()]);
                // The pause gives any message that should not have been sent time to arrive before
                // the queue is asserted empty.
                Thread.Sleep(200);
                Assert.False(remote.has(ResourceKeyTable.GetString157()));
                session.DisconnectIpc();
            }
        }

        [Fact]
        public void Remote_statistics_missing_read_minus_one_and_data_names_its_sender()
        {
            string name = new_pipe();
            using (PipeServer service = new PipeServer(name, 0))
            using (PipeServer remote = new PipeServer(name + "_remote"))
            {
                DeepLinkSession session = remote_session(service, remote);
                // Left null so that HasValue shows whether the video handler has run.
                VIDEO_INFO? info = null;
                string sender = null;
                SEND_DATA received = default(SEND_DATA);
                session.AddVideoInfoHandler(video => info = video);
                session.AddDataReceived((string from, ref SEND_DATA data) => { sender = from; received = data; });

                // The statistics message holds only two fields, so fields it lacks, such as
                // capture fps and codec, should read -1.
                remote.send(Helpers.msg(ResourceKeyTable.GetString189(), 0, new JObject { { ResourceKeyTable.GetString199(), 12.5 }, { ResourceKeyTable.GetString210(), 3 } }));
                JObject data = new JObject { { ResourceKeyTable.GetString159(), 101 }, { ResourceKeyTable.GetString160(), 1.5 }, { ResourceKeyTable.GetString161(), true }, { ResourceKeyTable.GetString162(), "text" } };
                // The data message is built by hand so that it names a sender next to the typed
                // values; the handler gets that name and the values by ref.
                remote.send(new JObject { { ResourceKeyTable.GetString135(), ResourceKeyTable.GetString176() }, { ResourceKeyTable.GetString182(), "peer" }, { ResourceKeyTable.GetString137(), data } }.ToString(Newtonsoft.Json.Formatting.None));
                Helpers.wait_until(() => info.HasValue && sender != null);
                Assert.Equal(12.5, info.Value._rtt);
                Assert.Equal(3, info.Value._time_stamp);
                Assert.Equal(-1, info.Value._capture_fps);
                Assert.Equal(-1, info.Value._codec);
                Assert.Equal("peer", sender);
                Assert.Equal(101, received._int_value);
                Assert.Equal(1.5, received._double_value);
                Assert.True(received._bool_value);
                Assert.Equal("text", received._string_value);
                session.DisconnectIpc();
            }
        }

        [Fact]
        public void Pipe_end_is_reported_once_whoever_closes_it()
        {
            // Both ways of ending the pipe are tried: the server is disposed, or the client closes
            // it.
            foreach (bool peer_closes in new[] { true, false })
                using (PipeServer service = new PipeServer(new_pipe()))
                {
                    PipeConnection pipe = new PipeConnection();
                    int ended = 0;
                    pipe.AddDisconnected(() => Interlocked.Increment(ref ended));
                    Assert.True(pipe.Connect(service.Name, 3000));
                    // A second Connect to a pipe that is already open must also return true.
                    Assert.True(pipe.Connect(service.Name, 3000));
                    service.send("{}");
                    if (peer_closes) service.Dispose(); else pipe.Close();
                    Helpers.wait_until(() => ended == 1);
                    // Closing again after the end was reported, then pausing, checks that
                    // Disconnected fires exactly once whichever side ended the pipe.
                    pipe.Close();
                    Thread.Sleep(200);
                    Assert.Equal(1, ended);
                    Assert.False(pipe.IsConnected());
                }
        }

        [Fact]
        public void Error_results_map_their_type_to_a_code()
        {
            using (App app = new App().loaded().connect_remote())
            {
                // Four messages from the form are already queued on the remote pipe after
                // connect_remote. Draining them leaves only what the sends below produce.
                for (int i = 0; i < 4; i++)
                    app.remote.take(ResourceKeyTable.GetString157());
                // send_error_result is a private instance method, so it is reached by reflection
                // and run on the harness form with the JSON string as its only argument.
                MethodInfo send_error_result = typeof(Form_Login).GetMethod("send_error_result", BindingFlags.NonPublic | BindingFlags.Instance);
                Action<string> send = json => send_error_result.Invoke(app.form, new object[] { json });
                // Each error type string maps to the code its result must send, all within the
                // 257..261 range that SendErrorCode accepts.
                Dictionary<string, int> codes = new Dictionary<string, int>
                {
                    { ResourceKeyTable.GetString38(), 258 }, { ResourceKeyTable.GetString39(), 257 }, { ResourceKeyTable.GetString40(), 261 },
                    { ResourceKeyTable.GetString41(), 259 }, { ResourceKeyTable.GetString42(), 260 },
                };
                foreach (KeyValuePair<string, int> pair in codes)
                {
                    // The value goes in as the number 4, and the assertion below expects it to
                    // come out as the string "4".
                    send(new JObject { { ResourceKeyTable.GetString35(), pair.Key }, { ResourceKeyTable.GetString36(), 4 } }.ToString());
                    JObject sent = app.remote.take(ResourceKeyTable.GetString157())[ResourceKeyTable.GetString137()].ToObject<JObject>();
                    Assert.Equal(pair.Value, (int)sent[ResourceKeyTable.GetString156()]);
                    Assert.Equal("4", (string)sent[ResourceKeyTable.GetString36()]);
                }

                // An unknown type gets code 0, which SendErrorCode drops; bad input sends nothing.
                send(new JObject { { ResourceKeyTable.GetString35(), "other" }, { ResourceKeyTable.GetString36(), 4 } }.ToString());
                // One result lacks the value, the next has a value that is not a number, and the
                // last is not valid JSON; none of them may send anything.
                send(new JObject { { ResourceKeyTable.GetString35(), ResourceKeyTable.GetString38() } }.ToString());
                send(new JObject { { ResourceKeyTable.GetString35(), ResourceKeyTable.GetString38() }, { ResourceKeyTable.GetString36(), "x" } }.ToString());
                send("{ not json");
                Thread.Sleep(200);
                Assert.False(app.remote.has(ResourceKeyTable.GetString157()));
                // The log must contain one known message and exactly two lines with another, so
                // rejected input is logged and not merely dropped.
                Assert.Contains(ResourceKeyTable.GetString37(), app.log());
                Assert.Equal(2, app.log().Split('\n').Count(line => line.Contains(ResourceKeyTable.GetString44())));
            }
        }

        [Fact]
        public void An_unsupported_language_falls_back_to_the_default()
        {
            using (App app = new App().loaded())
            {
                // The setter runs on the form's UI thread. An unsupported language must leave the
                // default both on the form and in the stored setting.
                app.on_ui(() => app.form.Language = "fr");
                Assert.Equal(ResourceKeyTable.GetString17(), app.form.Language);
                Assert.Equal(ResourceKeyTable.GetString17(), Utils.ReadRegistry(Form_Login._registry_path, ResourceKeyTable.GetString18(), ""));
            }
        }

        [Fact]
        public void Settings_of_another_type_or_absent_read_as_the_default()
        {
            // A string is stored under a name the reader expects as an int. Reading it with an int
            // default must give that default, as must a missing value name and a missing key path.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Form_Login._registry_path))
                key.SetValue(ResourceKeyTable.GetString34(), "1");
            Assert.Equal(0, Utils.ReadRegistry(Form_Login._registry_path, ResourceKeyTable.GetString34(), 0));
            Assert.Equal("d", Utils.ReadRegistry(Form_Login._registry_path, "absent", "d"));
            Assert.Equal(5, Utils.ReadRegistry(@"SOFTWARE\absent_" + Guid.NewGuid().ToString("N"), "x", 5));
        }

        [Fact]
        public void Exit_password_refuses_a_wrong_one_and_cancel()
        {
            // The exit password is stored encrypted with Helpers.encrypt, as the dialog reads it.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Form_Login._registry_path))
                key.SetValue("ExitPassword", Helpers.encrypt("secret"));
            // Each entry pairs the typed text with the flag passed to Helpers.answer_password.
            // Neither the wrong password nor the right one with that flag cleared may leave the
            // dialog matched.
            foreach (Tuple<string, bool> entry in new[] { Tuple.Create("wrong", true), Tuple.Create("secret", false) })
            {
                Form_Passwd dialog = null;
                // The modal dialog runs on its own STA thread because ShowDialog blocks it. The
                // test thread answers the dialog, then Join makes sure it closed within five
                // seconds.
                Thread thread = new Thread(() => { dialog = new Form_Passwd(); dialog.ShowDialog(); });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                Helpers.answer_password(entry.Item1, entry.Item2);
                Assert.True(thread.Join(5000));
                Assert.False(dialog.IsMatchPasswd);
            }
        }

        [Fact]
        public void Text_that_does_not_decrypt_gives_empty()
        {
            // Text that is not base64, valid base64 of sixteen zero bytes, and null must all
            // return an empty string rather than throw.
            Assert.Equal(string.Empty, Crypto.AESDecrypt256("not base64!"));
            Assert.Equal(string.Empty, Crypto.AESDecrypt256(Convert.ToBase64String(new byte[16])));
            Assert.Equal(string.Empty, Crypto.AESDecrypt256(null));
        }

        [Fact]
        public void Log_writes_at_or_above_its_level_and_fails_on_a_bad_path()
        {
            string dir = Path.Combine(Path.GetTempPath(), "login_ui_log_" + Guid.NewGuid().ToString("N"));
            string path = Path.Combine(dir, "a", "test.log");
            // The nested directory a does not exist yet, and init at WARN must still succeed.
            Assert.True(Log.init(Log.Logging_Level.WARN, path, false));
            Log.INFO("info line");
            Log.ERROR("error line");
            // Pointing init at a directory instead of a file must fail, and the file from the
            // first init must keep what was written to it.
            Assert.False(Log.init(Log.Logging_Level.WARN, dir, false));
            string text = Helpers.read(path);
            // INFO is below the WARN level, so its line is dropped while the ERROR line is written
            // with its level tag.
            Assert.DoesNotContain("info line", text);
            Assert.Contains("[ERROR] error line", text);
        }

        [Fact]
        public void Kiosk_guard_swallows_the_keys_that_leave_the_window()
        {
            KioskGuard guard = new KioskGuard();
            Func<int, Keys, bool> filter = (msg, key) =>
            {
                // Each fake message carries the key code as its wParam with no window handle,
                // which is enough for the filter to decide.
                Message message = Message.Create(IntPtr.Zero, msg, (IntPtr)(int)key, IntPtr.Zero);
                return guard.PreFilterMessage(ref message);
            };
            // PreFilterMessage returning true means the message is swallowed. Alt+F4 and Alt+Tab
            // arrive as system key-downs and the Windows key as a plain key-down, so all three are
            // blocked, while plain F4 and A pass through.
            Assert.True(filter(KioskGuard.WM_SYSKEYDOWN, Keys.F4));
            Assert.True(filter(KioskGuard.WM_SYSKEYDOWN, Keys.Tab));
            Assert.True(filter(KioskGuard.WM_KEYDOWN, Keys.LWin));
            Assert.False(filter(KioskGuard.WM_KEYDOWN, Keys.F4));
            Assert.False(filter(KioskGuard.WM_KEYDOWN, Keys.A));
        }
    }
}
