/*
 * Finds a FluentValidation validator for a model type and defines the error and result shapes that
 * validation reports. Get scans the model's own assembly for concrete subclasses of
 * AbstractValidator<TModel> and creates one through its parameterless constructor. The constructor
 * rejects a null logger or cache provider.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using mireza.Common;

namespace PoweredBy.Domain.Validation
{
    public partial class FluentValidationModelValidator : IModelValidationService
    {
        private readonly ILogger<FluentValidationModelValidator> _logger;
        private readonly ICacheProvider _validatorsCache;

        public FluentValidationModelValidator(ILogger<FluentValidationModelValidator> logger, ICacheProvider validatorsCache)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _validatorsCache = validatorsCache ?? throw new ArgumentNullException(nameof(validatorsCache));;
        }

        /// <summary>
        /// Scans every type in TModel's assembly on each call. If none is found it logs a warning
        /// and returns null. If several are found it logs and uses the first one that GetTypes
        /// yields. Activator.CreateInstance needs a public parameterless constructor, so a
        /// validator with only parameterized constructors throws here.
        /// </summary>
        private AbstractValidator<TModel>? Get<TModel>() where TModel : class
        {
            var modelType = typeof(TModel);
            var definedValidatorType = typeof(AbstractValidator<TModel>);
            // IsAssignableFrom also matches indirect subclasses, but validators declared in other
            // assemblies are never found.
            var validatorTypes = modelType.Assembly.GetTypes()
                .Where(t => !t.IsAbstract && definedValidatorType.IsAssignableFrom(t))
                .ToList();

            if (validatorTypes.Count == 0)
            {
                _logger.LogWarning("No validators found for {ModelType}. Skipping validation.", modelType.Name);
                return null!;
            }
            if (validatorTypes.Count > 1)
            {
                _logger.LogWarning($"Found multiple validators for {modelType.Name}. Using the first one.");
            }
            return Activator.CreateInstance(validatorTypes.First()) as AbstractValidator<TModel> ?? throw new InvalidOperationException($"Could not create instance of AbstractValidator<{modelType.Name}>.");
        }
    }

    /// <summary>
    /// Describes one failed rule; both strings start empty rather than null.
    /// </summary>
    public class ValidationError()
    {
        private string _propertyName = string.Empty;
        private string _errorMessage = string.Empty;
        public string PropertyName { get => _propertyName; set => _propertyName = value; }
        public string ErrorMessage { get => _errorMessage; set => _errorMessage = value; }
    }

    /// <summary>
    /// A new result has IsValid false and an empty error list until a caller fills them in.
    /// </summary>
    public class ValidationResult()
    {
        private bool _isValid;
        private List<ValidationError> _validationErrors = [];
        public bool IsValid { get => _isValid; set => _isValid = value; }
        public List<ValidationError> ValidationErrors { get => _validationErrors; set => _validationErrors = value; }
    }
}
