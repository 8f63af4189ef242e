/*
 * Extends the base table binding so migration details requests also get a result type and a
 * migration type. Each is read from the value provider under a resolved key and parsed
 * case-insensitively into its enum. A value that does not parse raises InvalidCastException rather
 * than returning a failed binding.
 */
using System;
using System.Web.Http.ModelBinding;
using System.Web.Http.ValueProviders;
using PoweredBy.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core.Enums;

sealed class MigrationEnumModelBinder : DataTableBinderBase, IModelBinder {
    /// <summary>
    /// Binds the table parameters as the base does, then the result type and migration type of a
    /// migration details request.
    /// </summary>
    public new bool BindModel(System.Web.Http.Controllers.HttpActionContext actionContext, ModelBindingContext bindingContext) {
        // The class lists IModelBinder itself, so calls through that interface reach this hiding
        // method. A failed base binding returns false before any enum value is read.
        if (!base.BindModel(actionContext, bindingContext)) {
            return false;
        }
        // Other model types still return true with only the base binding applied.
        if (bindingContext.Model is PoweredBy.Web.Models.Common.MigrationDetailsDataTableParameters details) {
            details.MigrationResultType = GetMigrationResultType(bindingContext);
            details.MigrationType = GetMigrationType(bindingContext);
        }
        return true;
    }

    private MigrationResultType GetMigrationResultType(ModelBindingContext bindingContext) {
        ValueProviderResult valueResult = bindingContext.ValueProvider.GetValue(StringResolver.ResolveString(-755329963));
        MigrationResultType resultType;
        // With ignoreCase true, any casing of a member name matches, and a numeric string also
        // parses even when it is not a defined member.
        if (!Enum.TryParse<MigrationResultType>(valueResult.AttemptedValue, true, out resultType)) {
            throw new InvalidCastException(string.Format(StringResolver.ResolveString(-755329989), typeof(MigrationResultType), valueResult.AttemptedValue));
        }
        return resultType;
    }

    private MigrationType GetMigrationType(ModelBindingContext bindingContext) {
        ValueProviderResult valueResult = bindingContext.ValueProvider.GetValue(StringResolver.ResolveString(-755330029));
        MigrationType migrationType;
        if (!Enum.TryParse<MigrationType>(valueResult.AttemptedValue, true, out migrationType)) {
            // The same format key as the result type is used, so both errors share one message
            // layout.
            throw new InvalidCastException(string.Format(StringResolver.ResolveString(-755329989), typeof(MigrationType), valueResult.AttemptedValue));
        }
        return migrationType;
    }
}
