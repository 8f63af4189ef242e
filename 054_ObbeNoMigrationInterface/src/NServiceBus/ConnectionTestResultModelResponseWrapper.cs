using ObbeNo.MigrationInterface.Models;
using NServiceBus;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Reply carrying the result of a connection test.
    /// </summary>
    public class ConnectionTestResultModelResponseWrapper : ResponseContainer<ConnectionTestResultModel>, IMessage
    {

    }
}
