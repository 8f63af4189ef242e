/*
 * Converts a customer's stored configurations into connections and creates configurations from an
 * uploaded file, both keyed by customer id. The upload method returns success as a bool and hands
 * back a notification and a result model through out parameters.
 */
using System;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using PoweredBy.Common.User;
using PoweredBy.Domain.Flamingo;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Platforms;
using PoweredBy.Web.Dependencies;
using PoweredBy.Web.Models.ZenroVoApi.Projects;
using PoweredBy.Web.Models.Projects;
using PoweredBy.Domain.Models;

namespace PoweredBy.Web.Helpers
{
	public interface IConfigurationToConnectionHelper
	{
		ProjectMigrationStatusModel MigrateConfigurationsToConnections(Guid customerId);

		bool CreateConfigurationFromUpload(Guid customerId, UploadConfigurationModel uploadConfigurationModel,
			out INotification notification, out UploadConfigurationConnectionsResultModel model);
	}
}
