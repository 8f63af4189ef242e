/*
 * Status view for coexistence between a source and a destination domain. It holds the overall
 * status, an optional completion time, an ordered list of steps each with its message and icon and
 * cell classes, and a cleanup flag.
 */
using System;
using System.Collections.Generic;

namespace PoweredBy.Web.Models.OfficeCoExistence
{
    public class OfficeCoExistenceStatusModel
    {
        public string SourceDomain { get; set; }
        public string DestinationDomain { get; set; }
        public string Status { get; set; }
        public DateTime? CompletedOn { get; set; }
        public List<OfficeCoExistenceProgressStepModel> ProgressSteps { get; set; }
        public bool CleanupContactsAvailable { get; set; }
    }

    public class OfficeCoExistenceProgressStepModel
    {
        public string Message { get; set; }
        public string IconClass { get; set; }
        public string Name { get; set; }
        public string CellClass { get; set; }
    }
}
