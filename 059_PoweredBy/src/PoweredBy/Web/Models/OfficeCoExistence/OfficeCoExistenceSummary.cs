/*
 * Office coexistence state: whether it is available, whether it is running, a status string, and a
 * completion time that may be null.
 */
using System;
using System.Web;

namespace PoweredBy.Web.Models.OfficeCoExistence
{
    public class OfficeCoExistenceSummary
    {
        public bool Available { get; set; }
        public DateTime? CompletedOn { get; set; }
        public string Status { get; set; }

        public bool IsRunning { get; set; }
    }
}
