/*
 * Model-binding base for table request parameters. BindModel checks the target type, instantiates
 * it and hands it to BindDataTableParameters, which reads paging, echo, search and sorting fields
 * from the value provider through typed getters. Each getter starts from GetString, which returns
 * the raw attempted value or null, and then parses with TryParse, so missing or malformed input
 * becomes the type's default instead of an error.
 */
using System;
using System.Globalization;
using System.Web.Http.ModelBinding;
using System.Web.Http.ValueProviders;

internal abstract class DataTableBinderBase
{
    protected DataTableBinderBase()
    {
    }

    /// <summary>
    /// IModelBinder for the binders that derive from this class: a table parameters model of the
    /// bound type is created and filled from the value providers; other types are not bound.
    /// </summary>
    public bool BindModel(System.Web.Http.Controllers.HttpActionContext actionContext, ModelBindingContext bindingContext)
    {
        if (!typeof(PoweredBy.Web.Models.Common.BaseDataTableParameters).IsAssignableFrom(bindingContext.ModelType) || bindingContext.ModelType.IsAbstract)
            return false;
        // ModelType must have a public parameterless constructor; otherwise
        // Activator.CreateInstance throws rather than the binder returning false.
        var parameters = (PoweredBy.Web.Models.Common.BaseDataTableParameters)Activator.CreateInstance(bindingContext.ModelType);
        bindingContext.Model = BindDataTableParameters(bindingContext, parameters);
        return true;
    }

    protected T BindDataTableParameters<T>(System.Web.Http.ModelBinding.ModelBindingContext bindingContext, T parameters) where T : PoweredBy.Web.Models.Common.BaseDataTableParameters
    {
        // Absent, non-numeric or out-of-range values bind as 0: a value of abc, a value of
        // 99999999999 or no value at all each give DisplayLength 0.
        parameters.DisplayLength = GetInt(bindingContext, StringResolver.ResolveString(-755330560));
        parameters.DisplayStart = GetInt(bindingContext, StringResolver.ResolveString(-755330325));
        parameters.Echo = GetInt(bindingContext, StringResolver.ResolveString(-755330313));
        parameters.Search = GetString(bindingContext, StringResolver.ResolveString(-755330357));
        parameters.SortingDirection = GetString(bindingContext, StringResolver.ResolveString(-755330339));
        parameters.SortingColumn = GetString(bindingContext, StringResolver.ResolveString(-755330388));
        // The first value read is only an argument: it is substituted into a resolved key format,
        // and the value under that second key replaces SortingColumn, which ends up null if that
        // key is absent.
        if (!string.IsNullOrEmpty(parameters.SortingColumn))
        {
            parameters.SortingColumn = GetString(bindingContext, string.Format(StringResolver.ResolveString(-755330373), parameters.SortingColumn));
        }

        return parameters;
    }

    protected bool GetBool(System.Web.Http.ModelBinding.ModelBindingContext bindingContext, string key)
    {
        bool result;
        // Missing or unparsable text, including yes, yields false.
        bool.TryParse(GetString(bindingContext, key), out result);
        return result;
    }

    protected string GetString(System.Web.Http.ModelBinding.ModelBindingContext bindingContext, string key)
    {
        System.Web.Http.ValueProviders.ValueProviderResult valueResult = bindingContext.ValueProvider.GetValue(key);
        if ((object)valueResult != null)
        {
            return valueResult.AttemptedValue;
        }

        return null;
    }

    protected int GetInt(System.Web.Http.ModelBinding.ModelBindingContext bindingContext, string key)
    {
        int result;
        int.TryParse(GetString(bindingContext, key), out result);
        return result;
    }

    protected System.Guid GetGuid(System.Web.Http.ModelBinding.ModelBindingContext bindingContext, string key)
    {
        System.Guid result;
        // A failed parse leaves Guid.Empty.
        System.Guid.TryParse(GetString(bindingContext, key), out result);
        return result;
    }

    protected System.DateTime GetDateTime(System.Web.Http.ModelBinding.ModelBindingContext bindingContext, string key)
    {
        System.DateTime result;
        // Text is parsed with the invariant culture and converted to UTC; unparsable or missing
        // text yields DateTime.MinValue.
        System.DateTime.TryParse(GetString(bindingContext, key), (System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out result);
        return result;
    }
}
