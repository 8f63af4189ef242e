/*
 * Box variant of ReportItemBase that fixes the report type to Box and adds a list of external
 * collaborators, which stays null until assigned.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

using System;
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.Box
{
    public class BoxReportItem : ReportItemBase
    {
        List<String> _externalCollaborators;

        public BoxReportItem() : base(EnvironmentScanReportType.Box) { }

        public List<string> ExternalCollaborators { get => _externalCollaborators; set => _externalCollaborators = value; }
    }
}
