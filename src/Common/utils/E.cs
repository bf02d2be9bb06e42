namespace Common.utils {
    internal static class E {
        /// <summary>
        /// Video status codes as the service sends them: A idle, b remote screen up, c attempt
        /// started, D attempt finished.
        /// </summary>
        public enum EventKind {
            A = 0,
            b,
            c,
            D
        }

        /// <summary>
        /// The page mode; the service's value is only passed on.
        /// </summary>
        public enum ConnectionStatus {
        }

        /// <summary>
        /// B screen capture, b capture resolution change.
        /// </summary>
        public enum ActionKind {
            B = 0,
            b
        }
    }
}
