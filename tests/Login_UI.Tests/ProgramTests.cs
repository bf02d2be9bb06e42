/*
 * Drives the whole login program through the harness, one behaviour per test. Each test starts an
 * App with chosen settings, then plays the service, the remote pipe, the page or the user, and
 * checks pipe messages, posted page messages, the page address, the log, stats files or window
 * state. Messages are matched by the same ResourceKeyTable values the program uses, and private
 * state is reached through reflection. The tests wait by polling with wait_until instead of
 * sleeping, and they rely on messages on one pipe being taken in arrival order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Common.utils;
using Login_UI.Forms;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Strings;
using Xunit;

namespace Login_UI.Tests
{
    /// <summary>
    /// One test for each thing the program does.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// The test compares this with posted messages as whole strings, so key order and compact
        /// formatting must match.
        /// </summary>
        private static string page_command(string command, string key, object value)
        {
            return new JObject { { "IPC_COMMAND", command }, { key, JToken.FromObject(value) } }.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Main gets a page address as its argument; the check uses StartsWith because a query may
        /// follow. Without DisplayMode the window keeps a Fixed3D border.
        /// </summary>
        [Fact]
        public void Start_reads_settings_logs_and_shakes_hands()
        {
            using (App app = new App(args: new[] { "http://localhost/other" }))
            {
                JObject handshake = app.service.take(ResourceKeyTable.GetString136())[ResourceKeyTable.GetString137()].ToObject<JObject>();
                Assert.Equal("device-name", (string)handshake[ResourceKeyTable.GetString133()]);
                Assert.Equal("device-id", (string)handshake[ResourceKeyTable.GetString134()]);
                Helpers.wait_until(() => app.web_view.Source != null);
                Assert.StartsWith("http://localhost/other", app.web_view.Source.ToString());
                Assert.Contains(ResourceKeyTable.GetString26(), app.log());
                Assert.Equal(FormBorderStyle.Fixed3D, app.form.FormBorderStyle);
            }
        }

        /// <summary>
        /// With the pipe setting removed, the form is either never created or never navigates.
        /// </summary>
        [Fact]
        public void Without_a_pipe_setting_the_program_ends_before_the_page()
        {
            using (App app = new App(new Dictionary<string, object> { { ResourceKeyTable.GetString30(), null } }, args: new string[0]))
            {
                Assert.True(app.ended());
                Assert.True(app.form == null || app.web_view.Source == null);
            }
        }

        /// <summary>
        /// Without a service, the caption is GetTextSix, " - " and the product name, and closing
        /// the box ends the program.
        /// </summary>
        [Fact]
        public void Without_the_service_the_cannot_connect_box_ends_the_program()
        {
            using (App app = new App(serve: false, args: new string[0]))
            {
                Assert.Equal($"{UiResources.GetTextSix()} - {Form_Login._product_name}", Helpers.close_message_box());
                Assert.True(app.ended());
            }
        }

        /// <summary>
        /// The bool true formats as "True", so the expected query is
        /// login=True&amp;language=en&amp;dev=false. Outside dev mode, dev tools and default
        /// context menus are off and the window is opaque.
        /// </summary>
        [Fact]
        public void Page_load_navigates_with_the_query_and_asks_the_service()
        {
            using (App app = new App().loaded())
            {
                app.service.take(ResourceKeyTable.GetString169());
                string query = string.Format(ResourceKeyTable.GetString90(), true, "en", ResourceKeyTable.GetString91());
                Assert.Equal(new UriBuilder(App.Url) { Query = query }.Uri, app.web_view.Source);
                Assert.True(Directory.Exists(Path.Combine(app.dir, "webview")));
                Assert.False(app.web_view.CoreWebView2.Settings.AreDevToolsEnabled);
                Assert.False(app.web_view.CoreWebView2.Settings.AreDefaultContextMenusEnabled);
                Assert.NotNull(app.bridge);
                Assert.Equal(1d, app.form.Opacity);
            }
        }

        /// <summary>
        /// Removing the Url leaves a page that cannot load; the program ends and its service pipe
        /// closes.
        /// </summary>
        [Fact]
        public void A_page_that_cannot_load_disconnects_and_ends()
        {
            using (App app = new App(new Dictionary<string, object> { { ResourceKeyTable.GetString20(), null } }))
            {
                Assert.True(app.ended());
                Helpers.wait_until(() => app.service.Ended, 5000, "pipe closed");
            }
        }

        /// <summary>
        /// Handshake code 0 leads to a local_device_info request and a remote_controlled answer
        /// with value accept.
        /// </summary>
        [Fact]
        public void Local_auth_passed_asks_device_info_and_accepts_control()
        {
            using (App app = new App().loaded())
            {
                app.service.take(ResourceKeyTable.GetString171());
                JObject answer = app.service.take(ResourceKeyTable.GetString152());
                Assert.Equal(ResourceKeyTable.GetString151(), (string)answer[ResourceKeyTable.GetString137()][ResourceKeyTable.GetString36()]);
            }
        }

        /// <summary>
        /// Handshake code 5 leads to an error box captioned GetTextSix alone, and local_device_info
        /// is never sent.
        /// </summary>
        [Fact]
        public void Local_auth_refused_shows_the_error_and_ends()
        {
            using (App app = new App(handshake_code: 5))
            {
                // Answered once the form is listed, as a user's click would be: Application.Exit
                // closes the listed forms, and Mono lists a form only after it became visible.
                Helpers.wait_until(() => Helpers.open_forms().Contains(app.form));
                Assert.Equal(UiResources.GetTextSix(), Helpers.close_message_box());
                // Application.Exit from the pipe thread closes the window; a second program run in
                // the same Mono process may keep its UI thread alive after that, so the close is
                // what is checked.
                Helpers.wait_until(() => app.log().Contains(ResourceKeyTable.GetString83()));
                Helpers.wait_until(() => app.service.Ended, 5000, "pipe closed");
                Assert.False(app.service.has(ResourceKeyTable.GetString171()));
            }
        }

        /// <summary>
        /// Server state 2 reaches the page as REMOTE_MODE state 2, and a state 0 command is among
        /// the posted messages too.
        /// </summary>
        [Fact]
        public void Device_info_and_server_state_post_the_mode_to_the_page()
        {
            using (App app = new App().loaded())
            {
                app.service.send(Helpers.msg(ResourceKeyTable.GetString171(), 0, new JObject { { ResourceKeyTable.GetString56(), "n" }, { ResourceKeyTable.GetString141(), "i" } }));
                app.service.send(Helpers.msg(ResourceKeyTable.GetString169(), 0, new JObject { { ResourceKeyTable.GetString74(), 2 } }));
                Helpers.wait_until(() => app.page_messages().Contains(page_command(ResourceKeyTable.GetString73(), ResourceKeyTable.GetString74(), 2)));
                Assert.Contains(page_command(ResourceKeyTable.GetString73(), ResourceKeyTable.GetString74(), 0), app.page_messages());
            }
        }

        /// <summary>
        /// The version reply reaches the page as WAITING_SUCCESS with the same version text.
        /// </summary>
        [Fact]
        public void Version_reply_reaches_the_page()
        {
            using (App app = new App().loaded())
            {
                app.service.send(Helpers.msg(ResourceKeyTable.GetString167(), 0, new JObject { { ResourceKeyTable.GetString68(), "4.5.6" } }));
                Helpers.wait_until(() => app.page_messages().Contains(page_command(ResourceKeyTable.GetString67(), ResourceKeyTable.GetString68(), "4.5.6")));
            }
        }

        /// <summary>
        /// The first remote-pipe message is an error message; the host from the control reply
        /// becomes m_remote_host_name, and the control request carries key and device_id.
        /// </summary>
        [Fact]
        public void The_page_starts_a_remote_session_on_the_named_pipe()
        {
            using (App app = new App().loaded().connect_remote("host-a"))
            {
                app.remote.take(ResourceKeyTable.GetString157());
                Helpers.wait_until(() => Helpers.get<string>(app.form, "m_remote_host_name") == "host-a");
                Assert.Equal("session-key", (string)app.control[ResourceKeyTable.GetString140()]);
                Assert.Equal("remote-id", (string)app.control[ResourceKeyTable.GetString141()]);
            }
        }

        /// <summary>
        /// Four error messages, each with value "0", arrive in no fixed order, so they are sorted
        /// before comparing with 257, 259, 260, 261; telemetry reports success and exactly one
        /// stats file exists.
        /// </summary>
        [Fact]
        public void Remote_pipe_up_opens_stats_reports_success_and_clears_codes()
        {
            using (Collector collector = new Collector())
            using (App app = new App(new Dictionary<string, object> { { ResourceKeyTable.GetString29(), 1 }, { ResourceKeyTable.GetString28(), collector.Url } }).loaded().connect_remote())
            {
                List<int> codes = Enumerable.Range(0, 4).Select(_ => app.remote.take(ResourceKeyTable.GetString157())[ResourceKeyTable.GetString137()]).Select(data =>
                {
                    Assert.Equal("0", (string)data[ResourceKeyTable.GetString36()]);
                    return (int)data[ResourceKeyTable.GetString156()];
                }).ToList();
                Assert.Equal(new[] { 257, 259, 260, 261 }, codes.OrderBy(code => code));
                Helpers.wait_until(() => collector.has("succeeded"));
                Assert.Single(Directory.GetFiles(Path.Combine(app.dir, string.Format(ResourceKeyTable.GetString46(), Form_Login._product_name))));
            }
        }

        /// <summary>
        /// Closing the remote pipe makes telemetry report failure, and the page is sent to
        /// login=false&amp;language=en&amp;dev=false.
        /// </summary>
        [Fact]
        public void Remote_pipe_down_reports_failure_and_redirects_to_waiting()
        {
            using (Collector collector = new Collector())
            using (App app = new App(new Dictionary<string, object> { { ResourceKeyTable.GetString28(), collector.Url } }).loaded().connect_remote())
            {
                app.remote.take(ResourceKeyTable.GetString157());
                app.remote.Dispose();
                Helpers.wait_until(() => collector.has("failed"));
                string query = string.Format(ResourceKeyTable.GetString90(), ResourceKeyTable.GetString91(), "en", ResourceKeyTable.GetString91());
                Helpers.wait_until(() => app.web_view.Source.Query == "?" + query);
            }
        }

        /// <summary>
        /// A video_status message with an empty path.
        /// </summary>
        private static string video_status(int status)
        {
            return Helpers.msg(ResourceKeyTable.GetString188(), 0, new JObject { { ResourceKeyTable.GetString54(), status }, { ResourceKeyTable.GetString191(), "" } });
        }

        [Fact]
        public void Video_status_succeeded_attempt_started_and_completed()
        {
            using (App app = new App().loaded().connect_remote())
            {
                app.remote.send(video_status((int)ServiceCodes.EventKind.AttemptStarted));
                JObject data = app.remote.take(ResourceKeyTable.GetString163());
                Assert.Equal(800, (int)data[ResourceKeyTable.GetString137()][ResourceKeyTable.GetString159()]);
                Assert.Equal("en", (string)data[ResourceKeyTable.GetString137()][ResourceKeyTable.GetString162()]);

                app.remote.send(video_status((int)ServiceCodes.EventKind.Succeeded));
                Helpers.wait_until(() => app.page_messages().Contains(page_command(ResourceKeyTable.GetString55(), ResourceKeyTable.GetString56(), "session-key")));
                Helpers.wait_until(() => app.form.Opacity == 0);

                // user32 can't run here: the D branch gets as far as the call and logs its failure.
                app.remote.send(video_status((int)ServiceCodes.EventKind.AttemptCompleted));
                Helpers.wait_until(() => app.log().Contains(ResourceKeyTable.GetString80()));
            }
        }

        /// <summary>
        /// time_stamp is 90.5 and the thirteen statistics get values 1 to 13 in header order, so
        /// the single data row has fourteen fields and ends ",1,…,13"; the remote pipe is closed
        /// before the file is read.
        /// </summary>
        [Fact]
        public void Video_statistics_become_csv_rows()
        {
            using (App app = new App(new Dictionary<string, object> { { ResourceKeyTable.GetString29(), 1 } }).loaded().connect_remote())
            {
                app.remote.take(ResourceKeyTable.GetString157());
                JObject info = new JObject { { ResourceKeyTable.GetString210(), 90.5 } };
                string[] keys = { ResourceKeyTable.GetString193(), ResourceKeyTable.GetString192(), ResourceKeyTable.GetString194(), ResourceKeyTable.GetString195(), ResourceKeyTable.GetString196(), ResourceKeyTable.GetString198(), ResourceKeyTable.GetString199(), ResourceKeyTable.GetString205(), ResourceKeyTable.GetString206(), ResourceKeyTable.GetString207(), ResourceKeyTable.GetString208(), ResourceKeyTable.GetString209(), ResourceKeyTable.GetString200() };
                for (int i = 0; i < keys.Length; i++)
                    info.Add(keys[i], i + 1);
                app.remote.send(Helpers.msg(ResourceKeyTable.GetString189(), 0, info));
                Helpers.wait_until(() => app.log().Contains("[Content Info]"));
                app.remote.Dispose();
                string folder = Path.Combine(app.dir, string.Format(ResourceKeyTable.GetString46(), Form_Login._product_name));
                Helpers.wait_until(() => Helpers.read(Directory.GetFiles(folder).Single()).Contains("\n"));
                string[] lines = Helpers.read(Directory.GetFiles(folder).Single()).Trim().Split('\n').Select(line => line.TrimEnd('\r')).ToArray();
                Assert.Equal(ResourceKeyTable.GetString49(), lines[0]);
                Assert.Equal(ResourceKeyTable.GetString49().Split(',').Length, lines[1].Split(',').Length);
                Assert.EndsWith(",1,2,3,4,5,6,7,8,9,10,11,12,13", lines[1]);
                Assert.Equal(2, lines.Length);
            }
        }

        /// <summary>
        /// An action_info message with its action kind, result and text.
        /// </summary>
        private static string action_info(ServiceCodes.ActionKind action, int result, string text)
        {
            return Helpers.msg(ResourceKeyTable.GetString190(), 0, new JObject { { ResourceKeyTable.GetString212(), (int)action }, { ResourceKeyTable.GetString213(), result }, { ResourceKeyTable.GetString175(), text } });
        }

        /// <summary>
        /// A resolution change is only logged; a capture failure with result 3 shows the box and
        /// sends session_stop with the session key.
        /// </summary>
        [Fact]
        public void Failed_capture_shows_the_error_and_stops_the_session()
        {
            using (App app = new App().loaded().connect_remote())
            {
                app.remote.send(action_info(ServiceCodes.ActionKind.CaptureResolution, 0, "1920x1080"));
                app.remote.send(action_info(ServiceCodes.ActionKind.CaptureScreen, 3, "capture failed"));
                Assert.Equal(UiResources.GetTextSix(), Helpers.close_message_box());
                Assert.Equal("session-key", (string)app.service.take(ResourceKeyTable.GetString146())[ResourceKeyTable.GetString137()][ResourceKeyTable.GetString140()]);
                Assert.Contains("Capture screen solution changed to '1920x1080'", app.log());
            }
        }

        /// <summary>
        /// The four opening error messages are taken first, so the next one is the reply to
        /// receive_data with int_value 101: code 259, value "7".
        /// </summary>
        [Fact]
        public void Data_101_sends_the_error_code()
        {
            using (App app = new App().loaded().connect_remote())
            {
                for (int i = 0; i < 4; i++)
                    app.remote.take(ResourceKeyTable.GetString157());
                JObject result = new JObject { { ResourceKeyTable.GetString35(), ResourceKeyTable.GetString41() }, { ResourceKeyTable.GetString36(), 7 } };
                JObject data = new JObject { { ResourceKeyTable.GetString159(), 101 }, { ResourceKeyTable.GetString160(), 0d }, { ResourceKeyTable.GetString161(), false }, { ResourceKeyTable.GetString162(), result.ToString() } };
                app.remote.send(new JObject { { ResourceKeyTable.GetString135(), ResourceKeyTable.GetString176() }, { ResourceKeyTable.GetString182(), "peer" }, { ResourceKeyTable.GetString137(), data } }.ToString(Newtonsoft.Json.Formatting.None));
                JObject sent = app.remote.take(ResourceKeyTable.GetString157())[ResourceKeyTable.GetString137()].ToObject<JObject>();
                Assert.Equal(259, (int)sent[ResourceKeyTable.GetString156()]);
                Assert.Equal("7", (string)sent[ResourceKeyTable.GetString36()]);
            }
        }

        /// <summary>
        /// A server_state_changed message with the given state.
        /// </summary>
        private static string state_changed(int state)
        {
            return Helpers.msg(ResourceKeyTable.GetString180(), 0, new JObject { { ResourceKeyTable.GetString74(), state } });
        }

        /// <summary>
        /// State 3 is only logged as "[3]" and sends no session_stop; state 14 sends one.
        /// </summary>
        [Fact]
        public void Server_state_14_stops_the_session_and_others_are_logged()
        {
            using (App app = new App().loaded().connect_remote())
            {
                app.remote.take(ResourceKeyTable.GetString157());
                app.service.send(state_changed(3));
                Helpers.wait_until(() => app.log().Contains("[3]"));
                Assert.False(app.service.has(ResourceKeyTable.GetString146()));
                app.service.send(state_changed(14));
                app.service.take(ResourceKeyTable.GetString146());
            }
        }

        /// <summary>
        /// The culture is process-wide, so the test resets the language to English at the end;
        /// "=ko&amp;" shows the language sitting between login and dev in the query.
        /// </summary>
        [Fact]
        public void The_page_changes_the_language()
        {
            using (App app = new App().loaded())
            {
                string english = UiResources.GetTextEight();
                app.on_ui(() => app.bridge.set_language("ko"));
                Assert.NotEqual(english, UiResources.GetTextEight());
                Assert.Equal("ko", Utils.ReadRegistry(Form_Login._registry_path, ResourceKeyTable.GetString18(), ""));
                Assert.Equal("ko", CultureInfo.DefaultThreadCurrentUICulture.Name);
                app.on_ui(() => typeof(Form_Login).GetMethod("redirectLogin", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app.form, null));
                Assert.Contains("=ko&", app.web_view.Source.Query);
                Utils.SetLanguage("en");
            }
        }

        /// <summary>
        /// redirect_time is a uint, hence 0u; setting it to zero brings a fresh version request.
        /// </summary>
        [Fact]
        public void Background_loop_redirects_and_reconnects()
        {
            using (App app = new App().loaded().connect_remote())
            {
                app.remote.take(ResourceKeyTable.GetString157());
                typeof(Form_Login).GetField("redirect_time", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app.form, 0u);
                app.service.take(ResourceKeyTable.GetString167(), 5000);

                // The service goes away and comes back: the loop connects again, as the host name is known.
                app.service.Dispose();
                using (PipeServer again = new PipeServer(app.service.Name, 0))
                    again.take(ResourceKeyTable.GetString136(), 10000);
            }
        }

        /// <summary>
        /// DisplayMode 1 makes Close ask for the password; a wrong one keeps the program running,
        /// and the stored secret ends it and closes the pipe.
        /// </summary>
        [Fact]
        public void Closing_fullscreen_asks_the_password()
        {
            using (App app = new App(new Dictionary<string, object> { { ResourceKeyTable.GetString34(), 1 } }).loaded())
            {
                app.form.BeginInvoke(new Action(app.form.Close));
                Helpers.answer_password("wrong");
                Helpers.wait_until(() => Helpers.open_forms().OfType<Form_Passwd>().Count() == 0);
                Assert.False(app.ended(500));
                app.form.BeginInvoke(new Action(app.form.Close));
                Helpers.answer_password("secret");
                Assert.True(app.ended());
                Helpers.wait_until(() => app.service.Ended, 5000, "pipe closed");
                Assert.Contains(ResourceKeyTable.GetString83(), app.log());
                // The background loop ends with the closed form.
                typeof(Form_Login).GetMethod("delay_check", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app.form, new object[] { new string[3] });
            }
        }

        /// <summary>
        /// The Exit item on the web view's context menu asks for the password before closing.
        /// </summary>
        [Fact]
        public void Exit_menu_asks_the_password_then_closes()
        {
            using (App app = new App().loaded())
            {
                ContextMenuStrip menu = app.web_view.ContextMenuStrip;
                app.form.BeginInvoke(new Action(() => menu.Items["toolStripMenuItem_Exit"].PerformClick()));
                Helpers.answer_password("secret");
                Assert.True(app.ended());
            }
        }

        /// <summary>
        /// Pressing at (10,10) and moving to (30,25) moves the window by (20,15).
        /// </summary>
        [Fact]
        public void The_window_follows_a_drag()
        {
            using (App app = new App().loaded())
            {
                MethodInfo down = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
                MethodInfo move = typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance);
                Point start = Point.Empty;
                app.on_ui(() =>
                {
                    start = app.form.Location;
                    down.Invoke(app.web_view, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0) });
                    move.Invoke(app.web_view, new object[] { new MouseEventArgs(MouseButtons.Left, 0, 30, 25, 0) });
                });
                Assert.Equal(new Point(start.X + 20, start.Y + 15), app.form.Location);
            }
        }

        /// <summary>
        /// A fullscreen window has no border, stays on top, is hidden from the taskbar, keeps a
        /// kiosk guard, and OpenWindow returns false.
        /// </summary>
        [Fact]
        public void Fullscreen_is_a_kiosk()
        {
            using (App app = new App(new Dictionary<string, object> { { ResourceKeyTable.GetString34(), 1 } }).loaded())
            {
                Assert.Equal(FormBorderStyle.None, app.form.FormBorderStyle);
                Assert.True(app.form.TopMost);
                Assert.False(app.form.ShowInTaskbar);
                Assert.NotNull(Helpers.get<KioskGuard>(app.form, "m_kiosk_guard"));
                bool opened = true;
                app.on_ui(() => opened = app.web_view.CoreWebView2.OpenWindow());
                Assert.False(opened);
            }
        }
    }
}
