/*
 * Copies a Zimbra connection model into Zimbra settings parameters, creating a new object per call
 * and keeping no state.
 */
using mireza.Common.Mappers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Mappers;

public class ConnectionDetailsZimbaModelToZimbraSettingsParamsMapper : IMappingService<ConnectionDetailsZimbaModel, ZimbraSettingsParams>
{
    public ZimbraSettingsParams Map(ConnectionDetailsZimbaModel source)
    {
        // REST and SOAP each take their own protocol and port from separate source properties.
        // ZimbraConnectionProtocol feeds the REST protocol, not the SOAP one, and Domain feeds
        // DomainName.
        ZimbraSettingsParams destination = new ZimbraSettingsParams
        {
            AdminPassword = source.AdminPassword,
            AdminUsername = source.AdminName,
            DomainName = source.Domain,
            RestConnectionProtocol = source.ZimbraConnectionProtocol,
            RestPort = source.RestPort,
            ServerAddress = source.ServerAddress,
            SoapConnectionProtocol = source.ZimbraSoapConnectionProtocol,
            SoapPort = source.SoapPort,
            TestUsername = source.TestUserName
        };
        return destination;
    }
}
