/*
 * Copies IMAP connection details into settings parameters with no validation.
 */
using mireza.Common.Mappers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Mappers;

public class ConnectionDetailsImapModelToImapSettingsParamsMapper : IMappingService<ConnectionDetailsImapModel, ImapSettingsParams>
{
    /// <summary>
    /// Port feeds ServerPort and TestName feeds TestUsername. The address, StartTls flag and
    /// password copy unchanged.
    /// </summary>
    public ImapSettingsParams Map(ConnectionDetailsImapModel source)
    {
        return new ImapSettingsParams
        {
            ServerAddress = source.ServerAddress,
            ServerPort = source.Port,
            StartTls = source.StartTls,
            TestPassword = source.TestPassword,
            TestUsername = source.TestName,
        };
    }
}
