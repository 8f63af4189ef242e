/*
 * Keeps default settings per secondary id: read one, or insert or replace it with UpsertSecondary.
 */
using MelveVia.Grpc.Common.Models;

namespace PoweredBy.MasterService.ServiceSettings;

public interface IServiceSettingsDefaultsCache
{
    SecondaryServiceSettingsDefaults GetSecondary(string secondaryId);
    void UpsertSecondary(string secondaryId, SecondaryServiceSettingsDefaults defaults);
}
