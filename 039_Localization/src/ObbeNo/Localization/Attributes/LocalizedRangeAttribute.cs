/*
 * Range attribute whose failure message comes from the Validation resource entry
 * ValueRangeInvalid. The parameterless form accepts 0 through int.MaxValue, with both bounds
 * inclusive.
 */
using PoweredBy.Localization;
using System;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Localization.Attributes
{
    public  class LocalizedRangeAttribute : RangeAttribute
    {
        public LocalizedRangeAttribute() : this(0, int.MaxValue) 
        {
		}

        public LocalizedRangeAttribute(int min, int max) : base(min, max) 
        {
            this.ErrorMessageResourceType = typeof(Validation);
            this.ErrorMessageResourceName = "ValueRangeInvalid";
		}

        /// <summary>
        /// Bounds reach the base as strings, which RangeAttribute converts to the given type when
        /// it first validates.
        /// </summary>
        public LocalizedRangeAttribute(Type type, long min, long max) : base(type, min.ToString(), max.ToString()) 
        {
            this.ErrorMessageResourceType = typeof(Validation);
            this.ErrorMessageResourceName = "ValueRangeInvalid";
		}

        /// <summary>
        /// This is the unformatted template; the base fills in the display name, minimum and
        /// maximum when formatting.
        /// </summary>
        public string LocalizedErrorMessage { get => this.ErrorMessageString; }
	}
}
