/*
 * Holds a plan's identifier and its category descriptions, and defines equality by the category
 * texts alone. Equals walks Category1 through Category25 in order, comparing each with == through
 * null-conditional access. Only reaching the innermost check can return true; any mismatch falls
 * out of the nested blocks to the final false. Id takes no part, so two plans with different
 * identifiers but identical descriptions are equal.
 */
namespace mireza.Migration.Core.InternalObjects.TeamPlanner
{
    /// <summary>
    /// The parameterless constructor leaves both fields null, which Equals accepts.
    /// </summary>
    public class PlanDetails
    {
        /// <summary>
        /// May be null; Equals handles that through ?. instead of requiring a value.
        /// </summary>
        private CategoryDescriptions _categoryDescriptions;
        private string _id;

        public PlanDetails()
        {
        }

        /// <summary>
        /// The setter accepts null or a replacement object at any time, and Equals reads whichever
        /// instance is current.
        /// </summary>
        public CategoryDescriptions CategoryDescriptions { get => _categoryDescriptions; set => _categoryDescriptions = value; }
        public string Id { get => _id; set => _id = value; }

        /// <summary>
        /// A null CategoryDescriptions makes each ?. read yield null, so it matches another object
        /// only where every category there is null. For example, this with no descriptions against
        /// o with all 25 categories unset returns true. If o has only Category7 set, the check at
        /// Category7 fails and false is returned.
        /// </summary>
        public override bool Equals(object obj)
        {
            // GetType().Equals demands the exact runtime type, so a derived instance never equals
            // a PlanDetails, and null returns false before any cast.
            if (obj == null || !GetType().Equals(obj.GetType()))
            {
                return false;
            }
            else
            {
                // The cast cannot fail here because the type check above already matched.
                var o = (PlanDetails)obj;
                // Each level compares one category and nests into the next only on a match, so
                // checking stops at the first differing category and later categories are not
                // read.
                if (this.CategoryDescriptions?.Category1 == o.CategoryDescriptions?.Category1)
                {
                    if (this.CategoryDescriptions?.Category2 == o.CategoryDescriptions?.Category2)
                    {
                        if (this.CategoryDescriptions?.Category3 == o.CategoryDescriptions?.Category3)
                        {
                            if (this.CategoryDescriptions?.Category4 == o.CategoryDescriptions?.Category4)
                            {
                                if (this.CategoryDescriptions?.Category5 == o.CategoryDescriptions?.Category5)
                                {
                                    if (this.CategoryDescriptions?.Category6 == o.CategoryDescriptions?.Category6)
                                    {
                                        // Every level must stay in this chain; a skipped number
                                        // would let plans that differ only in that category
                                        // compare equal.
                                        if (this.CategoryDescriptions?.Category7 == o.CategoryDescriptions?.Category7)
                                        {
                                            if (this.CategoryDescriptions?.Category8 == o.CategoryDescriptions?.Category8)
                                            {
                                                if (this.CategoryDescriptions?.Category9 == o.CategoryDescriptions?.Category9)
                                                {
                                                    if (this.CategoryDescriptions?.Category10 == o.CategoryDescriptions?.Category10)
                                                    {
                                                        if (this.CategoryDescriptions?.Category11 == o.CategoryDescriptions?.Category11)
                                                        {
                                                            if (this.CategoryDescriptions?.Category12 == o.CategoryDescriptions?.Category12)
                                                            {
                                                                // Both sides of each comparison use ?., so a null
                                                                // CategoryDescriptions on either side yields null
                                                                // rather than throwing.
                                                                if (this.CategoryDescriptions?.Category13 == o.CategoryDescriptions?.Category13)
                                                                {
                                                                    if (this.CategoryDescriptions?.Category14 == o.CategoryDescriptions?.Category14)
                                                                    {
                                                                        if (this.CategoryDescriptions?.Category15 == o.CategoryDescriptions?.Category15)
                                                                        {
                                                                            if (this.CategoryDescriptions?.Category16 == o.CategoryDescriptions?.Category16)
                                                                            {
                                                                                if (this.CategoryDescriptions?.Category17 == o.CategoryDescriptions?.Category17)
                                                                                {
                                                                                    if (this.CategoryDescriptions?.Category18 == o.CategoryDescriptions?.Category18)
                                                                                    {
                                                                                        if (this.CategoryDescriptions?.Category19 == o.CategoryDescriptions?.Category19)
                                                                                        {
                                                                                            if (this.CategoryDescriptions?.Category20 == o.CategoryDescriptions?.Category20)
                                                                                            {
                                                                                                if (this.CategoryDescriptions?.Category21 == o.CategoryDescriptions?.Category21)
                                                                                                {
                                                                                                    if (this.CategoryDescriptions?.Category22 == o.CategoryDescriptions?.Category22)
                                                                                                    {
                                                                                                        if (this.CategoryDescriptions?.Category23 == o.CategoryDescriptions?.Category23)
                                                                                                        {
                                                                                                            if (this.CategoryDescriptions?.Category24 == o.CategoryDescriptions?.Category24)
                                                                                                            {
                                                                                                                // The Category25 comparison is returned directly, so
                                                                                                                // reaching this line means categories 1 through 24
                                                                                                                // already matched.
                                                                                                                return this.CategoryDescriptions?.Category25 == o.CategoryDescriptions?.Category25;
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached only when some category from 1 to 24 differs; a Category25 mismatch
                // returns false from the innermost line instead.
                return false;
            }
        }
    }
}
