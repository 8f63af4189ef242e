/*
 * Nested data holder on the partial ProjectsController, pairing a text description with a
 * scheduled flag, schedule type and optional time.
 */
using System;
using MelveVia.Grpc.Common.Models.Enums;

namespace PoweredBy.Web.Controllers
{
    public partial class ProjectsController :
        BaseApiController
    {
        public class ScheduleInfo
        {
            public string Info { get; set; }

            public bool IsScheduled { get; set; }

            public ScheduleType ScheduleType { get; set; }

            /// <summary>
            /// Nullable, so the time can be left unset.
            /// </summary>
            public DateTime? ScheduleOn { get; set; }
        }
    }
}
