/*
 * Declares three kinds of audit write: controller actions with optional serialized parameters,
 * errors given as text, as an exception or as the message alone, and info messages optionally tied
 * to a user context.
 */
using MelveVia.Grpc.Common.Interfaces;
using PoweredBy.Domain.Localization;
using System;

namespace PoweredBy.Domain.Interfaces;

public interface IAuditManager
{
	void AuditAction( AuditMessage message, string controllerName, string actionName, string serializedActionParameters = null );

	void AuditError( AuditMessage message, string errorMessage, string callstack, string additionalInfo = null );
	void AuditError( AuditMessage message, Exception ex, string additionalInfo = null );
	void AuditError( AuditMessage message );
	void AuditError( string message, Exception ex );

	void AuditInfo( AuditMessage message );
	void AuditInfo( AuditMessage message, IUserContext userContext );
}
