/*
 * Pairs a result value with a CMStatus; Success is true only when a status is set and that status
 * reports success.
 */
using System;

namespace CloudConfig.Common
{
    [Serializable]
    public class CloudConfigActionResult<T>
    {
        public CMStatus Status { get; set; }

        public T Value { get; set; }

        public bool Success
        {
            get
            {
                if ((Status == null) || (!Status.Success))
                    return false;
                return true;
            }
        }
    }

    [Serializable]
    public class CMStatus
    {
        public CMStatus()
        {}
        
        /// <summary>
        /// A plain new CMStatus() binds to the parameterless constructor; the optional arguments
        /// here default to failure with no message.
        /// </summary>
        public CMStatus(bool success = false, string message = null)
        {
            Success = success;
            Message = message;
        }
        
        public bool Success { get; set; }

        public string Message { get; set; }
    }
}
