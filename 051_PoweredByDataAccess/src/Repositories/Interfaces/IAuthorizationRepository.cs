/*
 * Checks whether access to configuration, project, customer, archive, audit or connection data is
 * allowed, and whether a user belongs to a customer; only IsUserBelongCustomer and ClearCache take
 * a user id.
 */
namespace PoweredBy.DataAccess.Repositories.Interfaces
{
    using System;

    public interface IAuthorizationRepository
    {
        bool IsUserCanAccessToConfigurationData(Guid configurationId);

        bool IsUserCanAccessToProjectData(Guid projectId);

        bool IsUserCanAccessToCustomerData(Guid customerId);

        bool IsUserCanAccessToArchiveData(Guid configuraitonId, int archiveId);

        bool IsUserCanAccessToAuditDetails(Guid customerId, int auditId);

        bool IsUserBelongCustomer(Guid userId, Guid customerId);

        bool IsUserCanAccessToConnectionData(int connectionId);

        void ClearCache(Guid userId);
    }
}
