/*
 * Carries an operation's Status and, in the generic form, a value; Success stays false while
 * Status is null.
 */
using System;

namespace MelveVia.Grpc.Common.Models
{
    [Serializable]
    public class ActionResult
    {
        public ActionResult() { }

        public Status Status { get; set; }
    }
    
    [Serializable]
    public class ActionResult<T>
    {
        public ActionResult() { }

        public Status Status { get; set; }

        public T Value { get; set; }

        public bool Success => Status != null && Status.Success;
    }
}
