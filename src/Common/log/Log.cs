namespace Common.log {
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Writes timestamped lines at or above the configured level to one file. Called from the UI
    /// thread and the pipe threads alike, so every write holds the lock. Before init nothing is
    /// written.
    /// </summary>
    internal static class Log {
        public enum Logging_Level {
            VERBOSE = 0,
            DEBUG,
            INFO,
            WARN,
            ERROR
        }

        private static readonly object sync = new object();
        private static StreamWriter writer;
        private static Logging_Level level = Logging_Level.DEBUG;

        /// <summary>
        /// Creates the folder and opens the file, appended to or started anew. False when the file
        /// can't be opened.
        /// </summary>
        public static bool init(Logging_Level logging_level, string file_path, bool append) {
            lock (sync) {
                try {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file_path)));
                    FileStream stream = new FileStream(file_path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                    if (writer != null) { writer.Dispose(); }
                    writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                    level = logging_level;
                    return true;
                } catch (Exception) {
                    return false;
                }
            }
        }

        private static void write(Logging_Level line_level, string message) {
            lock (sync) {
                if (writer == null || line_level < level) { return; }
                writer.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{line_level}] {message}");
            }
        }

        public static void VERBOSE(string message) { write(Logging_Level.VERBOSE, message); }

        public static void DEBUG(string message) { write(Logging_Level.DEBUG, message); }

        public static void INFO(string message) { write(Logging_Level.INFO, message); }

        public static void WARN(string message) { write(Logging_Level.WARN, message); }

        public static void ERROR(string message) { write(Logging_Level.ERROR, message); }
    }
}
