/*
 * Holds an integer minimum and maximum as plain get/set values, with nothing checking that the
 * minimum does not exceed the maximum.
 */
using System;

namespace mireza.Migration.Core.InternalObjects.MailboxRules
{
    public class MailRuleSizeRange
    {
        /// <summary>
        /// The parameterless constructor leaves both bounds at int.MinValue; the two-argument
        /// constructor overwrites both through the properties.
        /// </summary>
        private int minimumSizeValue = int.MinValue;

        private int maximumSizeValue = int.MinValue;

        public MailRuleSizeRange()
        {
        }

        public MailRuleSizeRange(Int32 min, Int32 max)
        {
            this.MinimumSize = min;
            this.MaximumSize = max;
        }

        public Int32 MinimumSize
        {
            get
            {
                return minimumSizeValue;
            }
            set
            {
                minimumSizeValue = value;
            }
        }

        public Int32 MaximumSize
        {
            get
            {
                return maximumSizeValue;
            }
            set
            {
                maximumSizeValue = value;
            }
        }
    }
}
