/*
 * Produces a single Google Cloud Storage check for a Takeout export. Cached Google tokens on the
 * configuration are cleared, a storage service is created with an empty StorageObjectType array,
 * and one action calls CheckStorageConnection on it when run.
 */
using mireza.Migration.Core;
using mireza.Migration.Google.CloudStorage;
using System;
using System.Collections.Generic;

namespace PoweredBy.TestConnectionService.TestConnection
{
    public class GoogleTakeoutExportTestConnection : BaseTestConnection
    {
        protected override string Title => GetLocalizationResource("TestConnection_GoogleStorage_Title");

        public GoogleTakeoutExportTestConnection(ITestConnectionDependencies dependencies) : base(dependencies)
        {
        }

        protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId)
        {
            GoogleTokenHelper.Clear(configuration);
            var cloudStorageService = new GoogleCloudStorageService(configuration, true, null, Array.Empty<StorageObjectType>());

            return new List<TestAction>
            {
                CreateAction(GetLocalizationResource("TestConnection_GoogleStorage_GetList"), () => cloudStorageService.CheckStorageConnection(), GetLocalizationResource(StringLoader.GetString(580719748)), GetLocalizationResource(StringLoader.GetString(580719715)), true, null)
            };
        }
    }
}
