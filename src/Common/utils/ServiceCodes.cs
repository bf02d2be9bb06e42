namespace Common.utils {
    internal static class ServiceCodes {
        /// <summary>
        /// Video status codes as the service sends them.
        /// </summary>
        public enum EventKind {
            Idle = 0,
            Succeeded,
            AttemptStarted,
            AttemptCompleted
        }

        /// <summary>
        /// The page mode; the service's value is only passed on.
        /// </summary>
        public enum ConnectionStatus {
        }

        /// <summary>
        /// Features an action message reports on.
        /// </summary>
        public enum ActionKind {
            CaptureScreen = 0,
            CaptureResolution
        }
    }
}
