/*
 * Carries one dead lettered message to event handlers: the headers extracted from it and its body
 * read as a string. Both are plain get/set properties with no checks, so either may be null.
 */
using PoweredBy.Domain.Utils;
using System;
using System.Collections.Generic;

namespace PoweredBy.MigrationService.Common.MSMQ
{
    public class DeadLetterRecivedEventArgs:EventArgs
    {
        #region Properties
        private List<HeaderInfo> headerMessage;

        public List<HeaderInfo> HeaderMesssage
        {
            get { return headerMessage; }
            set { headerMessage = value; }
        }

        private string serializedJsonMessage;

        public string SerializedJsonMessage
        {
            get { return serializedJsonMessage; }
            set { serializedJsonMessage = value; }
        }
        #endregion
    }
}
