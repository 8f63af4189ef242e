/*
 * Defines a sealed subclass of OneDriveMigrator2 that inherits all of its behaviour and adds no
 * members of its own.
 */
using Independentsoft.Exchange;
using mireza.Migration.Core;
using mireza.Migration.Core.Items;

namespace mireza.Migration.ExchangeWS
{
    sealed class SharePointDocumentExporter : OneDriveMigrator2
    {
        /// <summary>
        /// Passes every argument unchanged to the base constructor and does nothing else.
        /// </summary>
        public SharePointDocumentExporter(mireza.Migration.Core.Configuration configuration, IOneDriveServiceReader reader, UserConfiguration item, IImportMonitor monitor, UserStatistics statistics)
            : base(configuration, reader, item, monitor, statistics)
        {

        }
    }
}
