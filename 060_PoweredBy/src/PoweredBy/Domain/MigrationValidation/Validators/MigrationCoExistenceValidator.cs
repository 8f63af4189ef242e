/*
 * Blocks a migration while coexistence is in progress between the configuration's export and
 * import domains. ValidateAsync loads the configuration, through the shared ValidatorContext when
 * one is given. It asks IOfficeCoExistenceUtils whether coexistence applies and builds an id from
 * the two domains. It fails with CO_EXISTENCE_IN_PROGRESS when that id is in progress; every other
 * path succeeds, with results returned as completed tasks.
 */
using mireza.Common;
using PoweredBy.Domain.CoExistence;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.MigrationValidation.Interfaces;

namespace PoweredBy.Domain.MigrationValidation.Validators;

public class MigrationCoExistenceValidator<T> : IMigrationCoExistenceValidator<T>
    where T : BaseMigrationValidationParameters, IConfigurationIdValidationParameter
{
    private readonly IOfficeCoExistenceUtils _officeCoExistenceUtils;
    private readonly IConfigurationProvider _configurationProvider;

    public MigrationCoExistenceValidator(IOfficeCoExistenceUtils officeCoExistenceUtils,
        IConfigurationProvider configurationProvider)
    {
        _officeCoExistenceUtils = officeCoExistenceUtils
                                  ?? throw new ArgumentNullException(nameof(officeCoExistenceUtils));
        _configurationProvider = configurationProvider 
                                 ?? throw new ArgumentNullException(nameof(configurationProvider));
    }

    public Task<MigrationValidationResult> ValidateAsync(T parameters, ValidatorContext context)
    {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));
        
        var configurationId = parameters.ConfigurationId;
        
        // GetOrAdd reuses a configuration already cached under CONFIGURATION_OBJECT by an earlier
        // validator in the same run. With a null context, or a null cached or loaded value, the
        // provider is asked directly.
        var configuration = context?.GetOrAdd(ValidatorContextKey.CONFIGURATION_OBJECT, () =>
                                _configurationProvider.GetConfiguration(configurationId)) 
                            ?? _configurationProvider.GetConfiguration(configurationId);

        // When coexistence is not available for this configuration, the domain id is never built
        // and the check passes.
        if (_officeCoExistenceUtils.CoExistenceAvailable(configuration))
        {
            var coExistenceConfigurationId = 
                _officeCoExistenceUtils.BuildCoExistenceId(configuration.ExportDomain, configuration.ImportDomain);
            
             if (_officeCoExistenceUtils.IsCoExistenceInProgress(coExistenceConfigurationId))
             {
                 return Task.FromResult(new MigrationValidationResult
                 {
                     IsSuccess = false,
                     ErrorCode = MigrationValidationErrorCode.CO_EXISTENCE_IN_PROGRESS,
                 });   
             }
         }
        
        return Task.FromResult(new MigrationValidationResult
        {
            IsSuccess = true,
        }); 
    }
}
