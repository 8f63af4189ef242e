/*
 * Bus message that carries a BaseToolsRequest in its Request property.
 */
using MelveVia.Grpc.Common.Models;
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using global::NServiceBus;
    using PoweredBy.Common.Requests;

    public class GetImapFoldersRequestWrapper : IMessage
    {
        public GetImapFoldersRequestWrapper()
        {
        }

        public BaseToolsRequest Request { get; set; }
    }
}
