using System;
using System.Collections.Generic;
using mireza.Migration.Core;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Models.Projects;

namespace PoweredBy.Web.Controllers
{
    public partial class ProjectsController
    {
        /// <summary>
        /// Background step after a configuration is stored: a stored configuration whose
        /// DocumentsAttachmentsOverSize (the size from which e-mail attachments go to Drive) is
        /// unset gets the engine's default (a new Configuration's value). Errors are only logged.
        /// </summary>
        private void SetDocumentsAttachmentsSizeSafe(Guid configurationId)
        {
            try
            {
                var entry = dataAccessDependencies.ConfigurationRepository.GetById(configurationId);
                if (entry == null) return;
                var configuration = ConfigurationUtils.DeserializeConfiguration(entry.Configuration, configurationId);
                var defaultSize = new Configuration().DocumentsAttachmentsOverSize;
                if (configuration.DocumentsAttachmentsOverSize > 0 || defaultSize <= 0) return;
                configuration.DocumentsAttachmentsOverSize = defaultSize;
                dataAccessDependencies.ConfigurationRepository.UpdateConfigurationData(configurationId,
                    ConfigurationUtils.SerializeConfiguration(configuration, configurationId),
                    configDependencies.CommonDependencies.UserInfoProvider.CurrentUser.UserId);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Setting the attachments size of configuration {0} failed", configurationId);
            }
        }

        /// <summary>
        /// Deletes one configuration with everything stored against it (the repository's
        /// DeleteParentConfigurationWithAllRelatedData, in the way the parameters choose). Returns
        /// the messages to show the user: none on success, the failure otherwise.
        /// </summary>
        private IEnumerable<NotificationMessage> DeleteConfigEntity(ConfigurationEntry config, DeleteConfigurationParameters param)
        {
            try
            {
                dataAccessDependencies.ConfigurationRepository.DeleteParentConfigurationWithAllRelatedData(config.Id, (int)param.DeleteConfigurationType);
                return new NotificationMessage[0];
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Deleting configuration {0} failed", config.Id);
                return new[] { NotificationMessage.Create("Unable to remove configuration '{0}'", config.Name) };
            }
        }
    }
}
