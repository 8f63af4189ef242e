/*
 * Validates any reference-type model and returns a ValidationResult.
 */
namespace PoweredBy.Domain.Validation
{
    public interface IModelValidationService
    {
        ValidationResult Validate<TModel>(TModel model) where TModel : class;
    }
}
