/*
 * Supplies every fixed string that the login program and its tests share as a parameterless static
 * method: registry setting names, JSON field and message-type names for the pipe protocol, page
 * command names, path and file name patterns, and log lines. The tests call these same methods
 * when they build or check messages, so changing a value here changes both sides together. Several
 * values are composite-format patterns whose placeholders the caller fills with string.Format. The
 * numbers in the names have gaps, and two methods can return the same text: 35 and 135 both give
 * "type", and the tests use 35 inside error results and 135 as the message type key.
 */
namespace Strings {
    /// <summary>
    /// Setting names, protocol keys and types, page commands and log texts, one method each, so a
    /// key that one side writes and the other reads has a single value.
    /// </summary>
    internal static class ResourceKeyTable {
        /// <summary>
        /// Language code that the tests expect in the page query of a fresh start.
        /// </summary>
        public static string GetString17() { return "en"; }
        /// <summary>
        /// Registry value name for the chosen language; the language test reads "ko" back from it
        /// after the page calls set_language.
        /// </summary>
        public static string GetString18() { return "Language"; }
        public static string GetString19() { return "Login_UI {0}"; }
        /// <summary>
        /// Registry value name for the login page address. The tests set it to App.Url, and when it
        /// is removed the page cannot load and the program ends.
        /// </summary>
        public static string GetString20() { return "Url"; }
        public static string GetString21() { return "LogLevel"; }
        /// <summary>
        /// Registry value name for the log folder; App.log reads file 24 directly inside it.
        /// </summary>
        public static string GetString22() { return "LogPath"; }
        public static string GetString23() { return "{0}/logs"; }
        /// <summary>
        /// Log file name, read from the folder named by LogPath.
        /// </summary>
        public static string GetString24() { return "Login_UI.log"; }
        public static string GetString25() { return "========================================"; }
        public static string GetString26() { return "Login_UI started"; }
        public static string GetString27() { return "Version: "; }
        /// <summary>
        /// Registry value name for the telemetry address; the tests point it at a local Collector
        /// and look for "succeeded" or "failed" in the posted bodies.
        /// </summary>
        public static string GetString28() { return "TelemetryUrl"; }
        /// <summary>
        /// Registry value name; the tests set it to 1 when they expect a stats CSV folder.
        /// </summary>
        public static string GetString29() { return "WriteStats"; }
        /// <summary>
        /// Registry value name for the service pipe; the harness stores it as encrypt output, and
        /// without it the program ends before showing the page.
        /// </summary>
        public static string GetString30() { return "PipeName"; }
        /// <summary>
        /// This value and DeviceId are stored encrypted and come back in plain text in the
        /// handshake as fields 133 and 134.
        /// </summary>
        public static string GetString31() { return "DeviceName"; }
        public static string GetString32() { return "DeviceId"; }
        /// <summary>
        /// Registry value name; a value of 1 gives the borderless kiosk window and the password
        /// prompt on close.
        /// </summary>
        public static string GetString34() { return "DisplayMode"; }
        /// <summary>
        /// Keys of the error result object that travels as JSON text in the string_value of a
        /// receive_data message.
        /// </summary>
        public static string GetString35() { return "type"; }
        public static string GetString36() { return "value"; }
        public static string GetString37() { return "Error result without type or value"; }
        public static string GetString38() { return "code_258"; }
        public static string GetString39() { return "code_257"; }
        public static string GetString40() { return "code_261"; }
        /// <summary>
        /// In the tests, a result of type code_259 with value 7 leads to an error message with
        /// error_code 259 and value "7".
        /// </summary>
        public static string GetString41() { return "code_259"; }
        public static string GetString42() { return "code_260"; }
        public static string GetString43() { return "Error result {0}: code {1}, value {2}"; }
        public static string GetString44() { return "Error result not sent: "; }
        /// <summary>
        /// Stats folder pattern; the tests fill it with Form_Login._product_name and combine it
        /// with the log directory.
        /// </summary>
        public static string GetString46() { return "{0}/stats"; }
        public static string GetString47() { return "stats_{0}_{1}.csv"; }
        /// <summary>
        /// .NET custom date-time pattern giving eight date digits, an underscore and six time
        /// digits.
        /// </summary>
        public static string GetString48() { return "yyyyMMdd_HHmmss"; }
        /// <summary>
        /// CSV header with fourteen columns: time, then thirteen statistics in the same order as
        /// video_info keys 193, 192, 194, 195, 196, 198, 199, 205 to 209 and 200.
        /// </summary>
        public static string GetString49() { return "time,capture_fps,encode_fps,receive_fps,present_fps,encode_bitrate,lost_rate,rtt,fir_count,pli_count,nack_count,packets_lost,packets_sent,codec"; }
        public static string GetString54() { return "status"; }
        /// <summary>
        /// Page command whose device_name field carries the session key in the tests.
        /// </summary>
        public static string GetString55() { return "REMOTE_STARTED"; }
        public static string GetString56() { return "device_name"; }
        /// <summary>
        /// Page command carrying the version reply under field 68.
        /// </summary>
        public static string GetString67() { return "WAITING_SUCCESS"; }
        public static string GetString68() { return "version"; }
        /// <summary>
        /// Page command carrying the server state under field 74; the tests see states 0 and 2.
        /// </summary>
        public static string GetString73() { return "REMOTE_MODE"; }
        public static string GetString74() { return "state"; }
        public static string GetString80() { return "Remote desktop window not brought forward: "; }
        public static string GetString81() { return "{0}"; }
        public static string GetString82() { return "Window '{0}' ({1}) brought forward: {2}"; }
        public static string GetString83() { return "Login_UI closed"; }
        public static string GetString88() { return "Login_UI"; }
        /// <summary>
        /// Page query pattern for login flag, language and dev flag; for example, "false", "en",
        /// "false" gives login=false&amp;language=en&amp;dev=false.
        /// </summary>
        public static string GetString90() { return "login={0}&language={1}&dev={2}"; }
        public static string GetString91() { return "false"; }
        public static string GetString92() { return "true"; }
        public static string GetString127() { return "Local pipe not connected"; }
        public static string GetString128() { return "Device info not sent"; }
        public static string GetString129() { return "Remote pipe name is empty"; }
        public static string GetString130() { return "Remote pipe not connected"; }
        public static string GetString131() { return "Device name or id is empty"; }
        public static string GetString132() { return "Local pipe is not connected"; }
        /// <summary>
        /// Fields 156 to 160 form the handshake: {"type":"device_info","data":{"name":…,"id":…}}.
        /// </summary>
        public static string GetString133() { return "name"; }
        public static string GetString134() { return "id"; }
        public static string GetString135() { return "type"; }
        public static string GetString136() { return "device_info"; }
        public static string GetString137() { return "data"; }
        public static string GetString138() { return "Device info sent"; }
        public static string GetString139() { return "Control request without key or remote id"; }
        /// <summary>
        /// Control request data holds the session key under this key and the remote id under 164;
        /// the service's control reply names the remote pipe under 181 and puts the host in
        /// message.
        /// </summary>
        public static string GetString140() { return "key"; }
        public static string GetString141() { return "device_id"; }
        public static string GetString142() { return "relay"; }
        public static string GetString143() { return "tcp"; }
        public static string GetString144() { return "control"; }
        public static string GetString145() { return "Control request sent: {0}"; }
        /// <summary>
        /// Message type whose data.key holds the session key of the session being stopped.
        /// </summary>
        public static string GetString146() { return "session_stop"; }
        public static string GetString147() { return "Session stop sent: {0}"; }
        public static string GetString148() { return "remote_status"; }
        public static string GetString149() { return "Remote status request sent: {0}"; }
        /// <summary>
        /// Values of the remote_controlled answer's value field; the tests expect accept after a
        /// successful handshake.
        /// </summary>
        public static string GetString150() { return "reject"; }
        public static string GetString151() { return "accept"; }
        public static string GetString152() { return "remote_controlled"; }
        public static string GetString153() { return "Remote controlled answer sent: {0}"; }
        public static string GetString154() { return "prompt_state"; }
        public static string GetString155() { return "Prompt state request sent: {0}"; }
        public static string GetString156() { return "error_code"; }
        public static string GetString157() { return "error"; }
        public static string GetString158() { return "Error code sent: {0}"; }
        /// <summary>
        /// Data fields of send_data and receive_data messages; one message uses several value kinds
        /// at once.
        /// </summary>
        public static string GetString159() { return "int_value"; }
        public static string GetString160() { return "double_value"; }
        public static string GetString161() { return "bool_value"; }
        public static string GetString162() { return "string_value"; }
        public static string GetString163() { return "send_data"; }
        public static string GetString164() { return "to"; }
        public static string GetString165() { return "Data sent to server: {0}"; }
        public static string GetString166() { return "Data sent to peer: {0}"; }
        public static string GetString167() { return "version_info"; }
        public static string GetString168() { return "Version request sent: {0}"; }
        public static string GetString169() { return "server_state"; }
        public static string GetString170() { return "Server state request sent: {0}"; }
        public static string GetString171() { return "local_device_info"; }
        public static string GetString172() { return "Local device info request sent: {0}"; }
        public static string GetString173() { return "Local message without type"; }
        /// <summary>
        /// Top-level message fields next to type and data, as Helpers.msg builds them.
        /// </summary>
        public static string GetString174() { return "code"; }
        public static string GetString175() { return "message"; }
        public static string GetString176() { return "receive_data"; }
        public static string GetString177() { return "remote_controlled_started"; }
        public static string GetString178() { return "remote_controlled_stopped"; }
        public static string GetString179() { return "device_info_changed"; }
        public static string GetString180() { return "server_state_changed"; }
        public static string GetString181() { return "pipe"; }
        public static string GetString182() { return "from"; }
        public static string GetString183() { return "Local message not handled: {0}"; }
        public static string GetString184() { return "Local message is not JSON: "; }
        public static string GetString185() { return "Remote pipe connected"; }
        public static string GetString186() { return "Remote pipe disconnected"; }
        public static string GetString187() { return "Remote message without type"; }
        public static string GetString188() { return "video_status"; }
        public static string GetString189() { return "video_info"; }
        public static string GetString190() { return "action_info"; }
        public static string GetString191() { return "path"; }
        /// <summary>
        /// Keys of a video_info message that become CSV columns, with time_stamp beside them.
        /// </summary>
        public static string GetString192() { return "encode_fps"; }
        public static string GetString193() { return "capture_fps"; }
        public static string GetString194() { return "receive_fps"; }
        public static string GetString195() { return "present_fps"; }
        public static string GetString196() { return "encode_bitrate"; }
        public static string GetString197() { return "est_bw"; }
        public static string GetString198() { return "lost_rate"; }
        public static string GetString199() { return "rtt"; }
        public static string GetString200() { return "codec"; }
        public static string GetString201() { return "width"; }
        public static string GetString202() { return "height"; }
        public static string GetString203() { return "is_lan"; }
        public static string GetString204() { return "is_relay"; }
        public static string GetString205() { return "fir_count"; }
        public static string GetString206() { return "pli_count"; }
        public static string GetString207() { return "nack_count"; }
        public static string GetString208() { return "packets_lost"; }
        public static string GetString209() { return "packets_sent"; }
        public static string GetString210() { return "time_stamp"; }
        public static string GetString211() { return "Error code message: "; }
        /// <summary>
        /// Fields of an action_info message, with its text under message.
        /// </summary>
        public static string GetString212() { return "action"; }
        public static string GetString213() { return "result"; }
        public static string GetString214() { return "Remote message not handled: {0}"; }
        public static string GetString215() { return "Remote message is not JSON: "; }
        /// <summary>
        /// Registry value name for the web view data folder; the harness sets it to a webview
        /// folder under its own directory.
        /// </summary>
        public static string GetString267() { return "WebViewDataPath"; }
        public static string GetString268() { return "{0}/webview"; }
        public static string GetString270() { return "Web view not loaded: "; }
    }
}
