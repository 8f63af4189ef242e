/*
 * Tests an Exchange endpoint by fetching the user's Inbox folder. Any exception means the endpoint
 * is treated as unusable, so the caller gets only true or false.
 */
using mireza.Migration.ExchangeWS.ServiceResolver;
using Independentsoft.Exchange;
using NLog;
using System;

internal sealed class ExchangeEndpointTester : IEndpointTester
{
    private static readonly Logger logger = LogManager.GetLogger(nameof(ExchangeEndpointTester));

    public bool TestConnection(Service exService, ExchangeServiceResolverArgs args)
    {
        try
        {
            var exFolderId = new StandardFolderId(StandardFolder.Inbox, new Mailbox(args.UserEmail));
            // The returned folder is discarded, because only whether the call succeeds matters.
            exService.GetFolder(exFolderId);
            return true;
        }
        catch (Exception ex)
        {
            logger.Warn($"[{args.UserId}] Failed testing endpoint {exService.Url}: {ex.Message}");
            return false;
        }
    }
}
