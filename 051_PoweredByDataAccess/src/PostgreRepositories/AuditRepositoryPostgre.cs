/*
 * Writes and reads audit records through named database functions. Insert sends the fields of an
 * AuditEntry and turns the returned id, or any exception, into an ActionResult instead of
 * throwing. GetAuditData passes a fixed set of search filters and returns the matching AuditRecord
 * rows. GetAuditEntry fetches one entry by its id. Connections and retries come from the base
 * class through the factory and retry executer passed to the constructor.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    public class AuditRepositoryPostgre : BaseQueryRepositoryPostgre, IAuditRepository
    {
        private const string INSERT_PROCEDURE = "InsertAudit";
        private const string GET_PROCEDURE = "GetAuditData";
        private const string GET_SINGLE_AUDIT_PROCEDURE = "GetAuditEntry";

        public AuditRepositoryPostgre(
            IConnectionFactory connectionFactory,
            IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
        {
        }

        public ActionResult<int> Insert(AuditEntry audit)
        {
            try
            {
                // Thirteen fields of the entry go to the insert function, and its scalar result is
                // taken as the new audit id.
                var auditId = ExecuteScalarFunctionInternal<int>(INSERT_PROCEDURE, new
                {
                    audit.CustomerId,
                    audit.UserId,
                    audit.Date,
                    audit.AuditType,
                    audit.Message,
                    audit.IpAddress,
                    audit.UserAgent,
                    audit.ErrorMessage,
                    audit.ErrorCallstack,
                    audit.Controller,
                    audit.Action,
                    audit.ActionParameters,
                    audit.AdditionalInfo
                });

                return new ActionResult<int>
                {
                    Status = new Status
                    {
                        Success = true,
                    },
                    Value = auditId
                };
            }
            catch (Exception ex)
            {
                // Any exception is caught and reported as Success false with the exception
                // message, and Value is left unset, so callers must check Status before reading
                // it.
                return new ActionResult<int>
                {
                    Status = new Status
                    {
                        Message = ex.Message,
                        Success = false
                    }
                };
            }
        }

        public IEnumerable<AuditRecord> GetAuditData(AuditSearchParameters searchParameters)
        {
            // Only these seven filters reach the search function; any other property on the search
            // parameters is ignored here.
            var param = new
            {
                searchParameters.CustomerId,
                searchParameters.UserId,
                searchParameters.DateFrom,
                searchParameters.DateTo,
                searchParameters.AuditType,
                searchParameters.IpAddress,
                searchParameters.UserAgent
            };

            return GetList<AuditRecord>(GET_PROCEDURE, param);
        }

        public AuditEntry? GetAuditEntry(int auditId)
        {
            // The lookup sends one parameter, auditId, and the result type is declared nullable.
            return ExecuteSingleFunctionInternal<AuditEntry?>(GET_SINGLE_AUDIT_PROCEDURE, new { auditId });
        }
    }
}
