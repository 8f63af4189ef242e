/*
 * Builds mail message instances through the DI container. The overload that takes configuration
 * and user also calls InitDbAccess on the new message before returning it.
 */
using mireza.Common.DI;
using System;

namespace mireza.Migration.Core
{
    public static class MailMessageFactory
    {
        public static IInternalMailMessage Create()
        {
            return DIProvider.Resolve<IInternalMailMessage>();
        }

        public static IInternalMailMessage Create(Configuration configuration, string userId)
        {
            var mailMessage = Create();
            mailMessage.InitDbAccess(configuration, userId);

            return mailMessage;
        }

        public static Type GetConcreteType()
        {
            return DIProvider.ResolveType<IInternalMailMessage>();
        }
    }
}
