using FluentValidation;

namespace PoweredBy.Domain.Validation
{
    public partial class FluentValidationModelValidator
    {
        /// <summary>
        /// The validator found for a model type is kept in the cache for an hour. A model type
        /// without a validator counts as valid.
        /// </summary>
        public ValidationResult Validate<TModel>(TModel model) where TModel : class
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            var cacheKey = $"ModelValidator_{typeof(TModel).FullName}";
            var validator = _validatorsCache.Get<AbstractValidator<TModel>>(cacheKey);
            if (validator == null)
            {
                validator = Get<TModel>();
                if (validator == null)
                {
                    return new ValidationResult { IsValid = true };
                }

                _validatorsCache.Add(cacheKey, validator, DateTime.Now.AddHours(1));
            }

            var fluentResult = validator.Validate(model);
            return new ValidationResult
            {
                IsValid = fluentResult.IsValid,
                ValidationErrors = fluentResult.Errors
                    .Select(e => new ValidationError { PropertyName = e.PropertyName, ErrorMessage = e.ErrorMessage })
                    .ToList()
            };
        }
    }
}
