/*
 * Carries the result of validating a migration configuration: a success flag plus separate error
 * lists for the source side and the destination side.
 */
using mireza.Migration.Core;

namespace MelveVia.Web.API.DTO
{
    public class MigrationConfigurationValidationResult
    {
        bool _validationSuccess;
        /// <summary>
        /// Both lists start empty, so a new result reports no errors while ValidationSuccess stays
        /// false until it is set.
        /// </summary>
        private List<ConfigurationError> _sourceErrors = new List<ConfigurationError>();
        private List<ConfigurationError> _destinationErrors = new List<ConfigurationError>();

        public bool ValidationSuccess
        {
            get => _validationSuccess;
            set => _validationSuccess = value;
        }

        public List<ConfigurationError> SourceErrors
        {
            get => _sourceErrors;
            set => _sourceErrors = value;
        }
        
        public List<ConfigurationError> DestinationErrors
        {
            get => _destinationErrors;
            set => _destinationErrors = value;
        }
    }
}
