    namespace PoweredBy.Common.Models
    {
        public enum MigrationProcessState
        {
            /// <summary>
            /// Explicit values fix each member's number, so reordering the list changes nothing.
            /// </summary>
            None           = 0,
            PreparingData  = 1,
            Running        = 2,
            Queueing       = 3,
            Completed      = 4,
            Stopped        = 5,
            Error          = 6,
            Stopping       = 7
        }
    }
