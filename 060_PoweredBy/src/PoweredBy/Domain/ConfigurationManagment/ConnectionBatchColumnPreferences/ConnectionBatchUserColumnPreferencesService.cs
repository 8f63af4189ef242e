/*
 * Reads and writes a configuration's batch column preferences through the repository, which keeps
 * them as one packed value that the model encodes and decodes.
 */
using mireza.Common;
using mireza.Common.Mappers;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;

namespace PoweredBy.Domain.ConfigurationManagment.ConnectionBatchColumnPreferences
{
	public class ConnectionBatchUserColumnPreferencesService : IConnectionBatchUserColumnPreferencesService
	{
		private readonly IConfigurationRepository _configurationRepository;
		private readonly IMappingService _mappingService;

		public ConnectionBatchUserColumnPreferencesService(
			IConfigurationRepository configurationRepository,
			IMappingService mappingService)
		{
			// Both dependencies are required, so a null one fails here at construction rather than
			// on first use.
			_configurationRepository =
				configurationRepository ??
				throw new ArgumentNullException(nameof(configurationRepository));

			_mappingService =
				mappingService ??
				throw new ArgumentNullException(nameof(mappingService));
		}

		public ConnectionBatchUserColumnPreferencesModel GetUserBatchColumnsPreference(Guid configurationId)
		{
			ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));

			// The model's constructor unpacks the stored value into the individual column flags.
			return new ConnectionBatchUserColumnPreferencesModel(
				_configurationRepository.GetBatchColumnPreferences(configurationId));
		}

		public void UpdateUserBatchColumnsPreference(Guid configurationId, ConnectionBatchUserColumnPreferencesModel model)
		{
			ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));
			ThrowIf.Argument.IsNull(model, nameof(model));

			// Only the integer form is saved, so the model's bit order defines the stored format.
			_configurationRepository.UpdateBatchColumnPreferences(configurationId,
				model.GetIntegerValueOfBitArray);
		}
	}
}
