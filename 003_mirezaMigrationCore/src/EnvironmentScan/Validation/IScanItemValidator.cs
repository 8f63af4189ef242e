/*
 * Validators return a list of limitation findings. The object overload lets callers validate
 * without knowing T, and the generic overload takes T directly.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.Validation
{
    public interface IScanItemValidator
    {
        List<LimitationData> Validate(object item);
    }

    public interface IScanItemValidator<T> : IScanItemValidator
    {
        List<LimitationData> Validate(T item);
    }
}
