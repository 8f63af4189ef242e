/*
 * Writes audit entries and reads them back through three stored procedures. Each call opens a
 * fresh connection from the injected factory and disposes it before returning. Insert reports a
 * failure through the returned status instead of throwing. The two read methods let database
 * exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MelveVia.Grpc.Common.Models;
using Dapper;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.Repositories
{
	public class AuditRepository : IAuditRepository
	{
		private readonly IConnectionFactory _connectionFactory;

		private const string INSERT_PROCEDURE = "InsertAudit";

		private const string GET_PROCEDURE = "GetAuditData";

		private const string GET_SINGLE_AUDIT_PROCEDURE = "GetAuditEntry";

		public AuditRepository(IConnectionFactory connectionFactory)
		{
			if (connectionFactory == null)
			{
				throw new ArgumentNullException("connectionFactory");
			}
			_connectionFactory = connectionFactory;
		}

		/// <summary>
		/// Any exception is turned into a status with Success false and the exception message, and
		/// Value stays at its default. This includes SingleOrDefault finding more than one row.
		/// </summary>
		public ActionResult<int> Insert(AuditEntry audit)
		{
			try
			{
				using IDbConnection dbConnection = _connectionFactory.CreateConnection();
				dbConnection.Open();
				// AuditType is sent as its integer value. SingleOrDefault yields 0 when the
				// procedure returns no row.
				return new ActionResult<int>
				{
					Status = new Status
					{
						Success = true
					},
					Value = dbConnection.Query<int>("InsertAudit", new
					{
						CustomerId = audit.CustomerId,
						UserId = audit.UserId,
						AuditType = (int)audit.AuditType,
						Date = audit.Date,
						Message = audit.Message,
						IpAddress = audit.IpAddress,
						UserAgent = audit.UserAgent,
						ErrorMessage = audit.ErrorMessage,
						ErrorCallstack = audit.ErrorCallstack,
						Controller = audit.Controller,
						Action = audit.Action,
						ActionParameters = audit.ActionParameters,
						AdditionalInfo = audit.AdditionalInfo
					}, null, buffered: true, null, CommandType.StoredProcedure).SingleOrDefault()
				};
			}
			catch (Exception ex)
			{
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

		/// <summary>
		/// Null search fields are passed as SQL NULL parameters, and the procedure decides how they
		/// filter. Buffered reading loads every row before the using block disposes the connection,
		/// so the returned sequence can still be read.
		/// </summary>
		public IEnumerable<AuditRecord> GetAuditData(AuditSearchParameters searchParameters)
		{
			using IDbConnection dbConnection = _connectionFactory.CreateConnection();
			dbConnection.Open();
			return dbConnection.Query<AuditRecord>("GetAuditData", new
			{
				CustomerId = searchParameters.CustomerId,
				UserId = searchParameters.UserId,
				DateFrom = searchParameters.DateFrom,
				DateTo = searchParameters.DateTo,
				AuditType = searchParameters.AuditType,
				IpAddress = searchParameters.IpAddress,
				UserAgent = searchParameters.UserAgent
			}, null, buffered: true, null, CommandType.StoredProcedure);
		}

		/// <summary>
		/// Returns null when the procedure returns no row, and throws when it returns more than
		/// one.
		/// </summary>
		public AuditEntry GetAuditEntry(int auditId)
		{
			using IDbConnection dbConnection = _connectionFactory.CreateConnection();
			dbConnection.Open();
			return dbConnection.Query<AuditEntry>("GetAuditEntry", new
			{
				AuditId = auditId
			}, null, buffered: true, null, CommandType.StoredProcedure).SingleOrDefault();
		}
	}
}
