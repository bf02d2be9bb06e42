/*
 * Declares callback signatures and the two value-type payloads passed to some of them. Most
 * delegates take an integer result code with a message string, while SEND_DATA and VIDEO_INFO
 * carry structured data into handlers.
 */
namespace Common.pipe {

    /// <summary>
    /// Carries an int, a double, a bool and a string side by side in one value, and nothing here
    /// marks which field holds the meaningful data.
    /// </summary>
    public struct SEND_DATA {
        public int _int_value;
        public double _double_value;
        public bool _bool_value;
        public string _string_value;
    }

    /// <summary>
    /// Every field is a double, including those named as counts and flags, so all of them are
    /// stored as floating-point values.
    /// </summary>
    public struct VIDEO_INFO {
        public double _capture_fps;
        public double _encode_fps;
        public double _receive_fps;
        public double _present_fps;
        public double _encode_bitrate;
        public double _est_bw;
        public double _lost_rate;
        public double _rtt;
        public double _codec;
        public double _width;
        public double _height;
        public double _is_lan;
        public double _is_relay;
        public double _fir_count;
        public double _pli_count;
        public double _nack_count;
        public double _packets_lost;
        public double _packets_sent;
        public double _time_stamp;
    }

    public delegate void DeepLink_ActionInfo_EventHandler(int action_code, int result_code, string message);

    public delegate void DeepLink_DeviceInfoChanged(string device_id, string passwd);

    public delegate void DeepLink_LocalAuthCompleted(bool auth);

    public delegate void DeepLink_LocalDeviceInfo(int result_code, string device_id, string password);

    public delegate void DeepLink_LocalIPCConnected();

    public delegate void DeepLink_LocalIPCDisconnected();

    /// <summary>
    /// The payload is passed by ref, so a handler reads the caller's own SEND_DATA rather than a
    /// copy and can modify it.
    /// </summary>
    public delegate void DeepLink_ReceiveData(string from_device, ref SEND_DATA recv_data);

    public delegate void DeepLink_RemoteConnected(int result_code, string message);

    public delegate void DeepLink_RemoteControlledGetPrompt(int result_code, bool value, string message);

    public delegate void DeepLink_RemoteControlledSetPrompt(int result_code, string message);

    public delegate void DeepLink_RemoteControlledStarted(string device_id);

    public delegate void DeepLink_RemoteControlledStoped(string device_id);

    public delegate void DeepLink_RemoteIPCConnected(string pipe_name, string device_id);

    public delegate void DeepLink_RemoteIPCDisconnected(string pipe_name, string device_id);

    public delegate void DeepLink_SendData(int result_code, string message);

    public delegate void DeepLink_ServerConnectionState(int result_code, string message, int state);

    public delegate void DeepLink_ServerConnectionStateChanged(int state);

    public delegate void DeepLink_VersionInfo(string version);

    /// <summary>
    /// VIDEO_INFO is passed by value, so each handler receives its own copy of all nineteen fields
    /// and its changes never reach the caller.
    /// </summary>
    public delegate void DeepLink_VideoInfo_EventHandler(VIDEO_INFO video_info);

    public delegate void DeepLink_VideoStatus_EventHandler(int evt_code, string message);

    public delegate void PIPE_Connection_EventHandler();

    public delegate void PIPE_Message_EventHandler(string data);
}
