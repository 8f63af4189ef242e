using System;
using System.Web.Http.ModelBinding;
using System.Web.Http.ValueProviders;
using PoweredBy.Common.Models;

sealed class MigrationEnumModelBinder : DataTableBinderBase, IModelBinder {
    /// <summary>
    /// Parses case-insensitively, so any casing of a member name binds; a name or number that does
    /// not parse throws InvalidCastException naming the enum and the rejected value.
    /// </summary>
    private MigrationResultType GetMigrationResultType(ModelBindingContext bindingContext) {
        ValueProviderResult valueResult = bindingContext.ValueProvider.GetValue(StringResolver.ResolveString(-755329963));
        MigrationResultType resultType;
        if (!Enum.TryParse<MigrationResultType>(valueResult.AttemptedValue, true, out resultType)) {
            throw new InvalidCastException(string.Format(StringResolver.ResolveString(-755329989), typeof(MigrationResultType), valueResult.AttemptedValue));
        }
        return resultType;
    }

    /// <summary>
    /// Same rules as the result type, against MigrationType and its own value key.
    /// </summary>
    private MigrationType GetMigrationType(ModelBindingContext bindingContext) {
        ValueProviderResult valueResult = bindingContext.ValueProvider.GetValue(StringResolver.ResolveString(-755330029));
        MigrationType migrationType;
        if (!Enum.TryParse<MigrationType>(valueResult.AttemptedValue, true, out migrationType)) {
            throw new InvalidCastException(string.Format(StringResolver.ResolveString(-755329989), typeof(MigrationType), valueResult.AttemptedValue));
        }
        return migrationType;
    }
}
