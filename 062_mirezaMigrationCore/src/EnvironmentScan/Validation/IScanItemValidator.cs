/*
 * Declares item validation that returns limitation data, in untyped and typed forms.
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
