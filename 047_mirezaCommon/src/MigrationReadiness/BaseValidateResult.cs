/*
 * A plain result record for one validation test; ToString lists every property except TestTitle
 * and writes Status by name through the G format.
 */
using System;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Common.MigrationReadiness
{
    public class BaseValidateResult
    {
        public Guid Id { get; set; }
        public string Message { get; set; }
        public string TestTitle { get; set; }
        public TestStatus Status { get; set; }
        public MigrationReadinessWarning Warnings { get; set; }
        public bool Success { get; set; }

        public override string ToString()
        {
            return $"Id: '{Id}' Message: '{Message}', Status: '{Status:G}', Warnings: '{Warnings}', Success: '{Success}'";
        }
    }
}
