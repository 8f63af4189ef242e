/*
 * Plain data holder for a co-existence summary: whether co-existence is available, when it
 * completed, its status as text and whether a run is active, all settable without checks.
 */
using System;

namespace PoweredBy.Domain.CoExistence
{
    public class OfficeCoExistenceSummary
    {
        #region Fields
        private bool _available;
        /// <summary>
        /// Nullable, so null stands for no recorded completion time.
        /// </summary>
        private DateTime? _completedOn;
        private string _status;
        private bool _isRunning;
        #endregion

        #region Properties
        public bool Available
        {
            get => _available;
            set => _available = value;
        }
        public DateTime? CompletedOn
        {
            get => _completedOn;
            set => _completedOn = value;
        }
        public string Status
        {
            get => _status;
            set => _status = value;
        }
        public bool IsRunning
        {
            get => _isRunning;
            set => _isRunning = value;
        }
        #endregion
    }
}
