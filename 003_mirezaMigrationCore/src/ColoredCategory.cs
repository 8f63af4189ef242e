using System;

namespace mireza.Migration.Core
{
    /// <summary>
    /// A tag combined with a color.
    /// </summary>
    public class ColoredCategory
    {
        /// <summary>
        /// The category (tag) name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Index of the assigned color. 
        /// </summary>
        public int ColorIndex { get; set; } = -1;
    }
}
