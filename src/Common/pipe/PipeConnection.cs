namespace Common.pipe {
    using System;
    using System.IO;
    using System.IO.Pipes;
    using System.Text;
    using System.Threading;
    using Common.log;

    /// <summary>
    /// Client end of one named pipe on this machine. Messages are UTF-8 text, one a line. A reader
    /// thread raises the message handlers for each line and the disconnected handlers once when
    /// the pipe ends, whether the peer closed it or Close() did.
    /// </summary>
    internal class PipeConnection {
        private PIPE_Connection_EventHandler connected;
        private PIPE_Connection_EventHandler disconnected;
        private PIPE_Message_EventHandler received;

        private readonly object sync = new object();
        private NamedPipeClientStream pipe;
        private StreamWriter writer;

        public void AddConnected(PIPE_Connection_EventHandler handler) { connected += handler; }

        public void AddDisconnected(PIPE_Connection_EventHandler handler) { disconnected += handler; }

        public void AddReceived(PIPE_Message_EventHandler handler) { received += handler; }

        /// <summary>
        /// Connects within timeout_ms; true at once when already connected.
        /// </summary>
        public bool Connect(string pipe_name, int timeout_ms) {
            NamedPipeClientStream stream;
            lock (sync) {
                if (IsConnected()) { return true; }
                stream = new NamedPipeClientStream(".", pipe_name, PipeDirection.InOut, PipeOptions.Asynchronous);
                try {
                    stream.Connect(timeout_ms);
                } catch (Exception e) {
                    stream.Dispose();
                    Log.WARN($"Pipe {pipe_name} not connected: {e.Message}");
                    return false;
                }
                pipe = stream;
                writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
            }
            if (connected != null) { connected(); }
            Thread reader = new Thread(read);
            reader.IsBackground = true;
            reader.Start(stream);
            return true;
        }

        public bool IsConnected() {
            NamedPipeClientStream stream = pipe;
            return stream != null && stream.IsConnected;
        }

        public void Close() {
            NamedPipeClientStream stream = pipe;
            if (stream != null) { end(stream); }
        }

        public void Send(string message) {
            lock (sync) {
                try {
                    if (writer != null) { writer.WriteLine(message); }
                } catch (Exception e) {
                    Log.WARN("Pipe write failed: " + e.Message);
                }
            }
        }

        private void read(object state) {
            NamedPipeClientStream stream = (NamedPipeClientStream)state;
            try {
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null) {
                    try {
                        if (received != null) { received(line); }
                    } catch (Exception e) {
                        // A message its handler can't take is dropped; the pipe stays up.
                        Log.ERROR("Pipe message not handled: " + e);
                    }
                }
            } catch (Exception) {
                // Closed by Close() or broken by the peer: both end the connection below.
            }
            end(stream);
        }

        /// <summary>
        /// Only the first call for a stream closes it and raises the disconnected handlers.
        /// </summary>
        private void end(NamedPipeClientStream stream) {
            lock (sync) {
                if (pipe != stream) { return; }
                pipe = null;
                writer = null;
                stream.Dispose();
            }
            if (disconnected != null) { disconnected(); }
        }
    }
}
