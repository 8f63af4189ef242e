/*
 * Bus response message whose result is an ActionResult holding a list of strings, through
 * ResponseContainer.
 */
using MelveVia.Grpc.Common.Models;
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using System.Collections.Generic;
    using PoweredBy.Common;
    using global::NServiceBus;

    public class GetImapFoldersResponseWrapper : ResponseContainer<ActionResult<List<string>>>, IMessage
    {
        public GetImapFoldersResponseWrapper()
        {
        }
    }
}
