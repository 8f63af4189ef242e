/*
 * Holds twenty-five free-text descriptions, one for each numbered slot from Category1 to
 * Category25, each a plain get/set over its own field. Slot N reads and writes the field with the
 * same number, so Category10 maps to Category10Value. Every slot starts null. There is no
 * collection view or indexer, so code that walks all the descriptions must name each property in
 * turn.
 */
namespace mireza.Migration.Core.InternalObjects.TeamPlanner
{
    /// <summary>
    /// Null and empty strings are both accepted and stored as given, so nothing here tells an unset
    /// slot from one set back to null.
    /// </summary>
    public class CategoryDescriptions
    {
        /// <summary>
        /// Backing fields match the slot numbers one to one. Adding a slot needs a new field and a
        /// new property with the same number, because each getter and setter names its field
        /// directly.
        /// </summary>
        private string Category1Value;

        private string Category2Value;

        private string Category3Value;

        private string Category4Value;

        private string Category5Value;

        private string Category6Value;

        private string Category7Value;

        private string Category8Value;

        private string Category9Value;

        private string Category10Value;

        private string Category11Value;

        private string Category12Value;

        private string Category13Value;

        private string Category14Value;

        private string Category15Value;

        private string Category16Value;

        private string Category17Value;

        private string Category18Value;

        private string Category19Value;

        private string Category20Value;

        private string Category21Value;

        private string Category22Value;

        private string Category23Value;

        private string Category24Value;

        private string Category25Value;

        /// <summary>
        /// No state is set beyond the null field defaults.
        /// </summary>
        public CategoryDescriptions()
        {
        }

        /// <summary>
        /// Numbering starts at one, not zero, so code mapping a zero-based index onto these
        /// properties must add one; index 0 goes to Category1.
        /// </summary>
        public string Category1
        {
            get
            {
                return this.Category1Value;
            }
            // The value is stored exactly as given, with no trimming or length check.
            set
            {
                this.Category1Value = value;
            }
        }

        /// <summary>
        /// Every remaining property repeats this pattern, each using only the field with its own
        /// number.
        /// </summary>
        public string Category2
        {
            get
            {
                return this.Category2Value;
            }
            set
            {
                this.Category2Value = value;
            }
        }

        public string Category3
        {
            get
            {
                return this.Category3Value;
            }
            set
            {
                this.Category3Value = value;
            }
        }

        public string Category4
        {
            get
            {
                return this.Category4Value;
            }
            set
            {
                this.Category4Value = value;
            }
        }

        public string Category5
        {
            get
            {
                return this.Category5Value;
            }
            set
            {
                this.Category5Value = value;
            }
        }

        public string Category6
        {
            get
            {
                return this.Category6Value;
            }
            set
            {
                this.Category6Value = value;
            }
        }

        public string Category7
        {
            get
            {
                return this.Category7Value;
            }
            set
            {
                this.Category7Value = value;
            }
        }

        public string Category8
        {
            get
            {
                return this.Category8Value;
            }
            set
            {
                this.Category8Value = value;
            }
        }

        public string Category9
        {
            get
            {
                return this.Category9Value;
            }
            set
            {
                this.Category9Value = value;
            }
        }

        public string Category10
        {
            get
            {
                return this.Category10Value;
            }
            set
            {
                this.Category10Value = value;
            }
        }

        public string Category11
        {
            get
            {
                return this.Category11Value;
            }
            set
            {
                this.Category11Value = value;
            }
        }

        public string Category12
        {
            get
            {
                return this.Category12Value;
            }
            set
            {
                this.Category12Value = value;
            }
        }

        public string Category13
        {
            get
            {
                return this.Category13Value;
            }
            set
            {
                this.Category13Value = value;
            }
        }

        public string Category14
        {
            get
            {
                return this.Category14Value;
            }
            set
            {
                this.Category14Value = value;
            }
        }

        public string Category15
        {
            get
            {
                return this.Category15Value;
            }
            set
            {
                this.Category15Value = value;
            }
        }

        public string Category16
        {
            get
            {
                return this.Category16Value;
            }
            set
            {
                this.Category16Value = value;
            }
        }

        public string Category17
        {
            get
            {
                return this.Category17Value;
            }
            set
            {
                this.Category17Value = value;
            }
        }

        public string Category18
        {
            get
            {
                return this.Category18Value;
            }
            set
            {
                this.Category18Value = value;
            }
        }

        public string Category19
        {
            get
            {
                return this.Category19Value;
            }
            set
            {
                this.Category19Value = value;
            }
        }

        public string Category20
        {
            get
            {
                return this.Category20Value;
            }
            set
            {
                this.Category20Value = value;
            }
        }

        public string Category21
        {
            get
            {
                return this.Category21Value;
            }
            set
            {
                this.Category21Value = value;
            }
        }

        public string Category22
        {
            get
            {
                return this.Category22Value;
            }
            set
            {
                this.Category22Value = value;
            }
        }

        public string Category23
        {
            get
            {
                return this.Category23Value;
            }
            set
            {
                this.Category23Value = value;
            }
        }

        public string Category24
        {
            get
            {
                return this.Category24Value;
            }
            set
            {
                this.Category24Value = value;
            }
        }

        /// <summary>
        /// Category25 is the last slot; a twenty-sixth description has no place in this type.
        /// </summary>
        public string Category25
        {
            get
            {
                return this.Category25Value;
            }
            set
            {
                this.Category25Value = value;
            }
        }
    }
}
