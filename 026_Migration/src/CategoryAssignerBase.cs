/*
 * Makes sure the categories of a migrated item exist by passing them to GetOrCreateCategory on the
 * categoryWriter field, for use by subclasses. AddCategories takes both colored categories and
 * bare names. It skips a null list of either kind, and in the colored list it also skips null
 * entries and entries without a name.
 */
using System.Collections.Generic;
using mireza.Migration.Core;

/// <summary>
/// Base for classes that assign categories to migrated items.
/// </summary>
internal class CategoryAssignerBase
{
    protected CategoryManager categoryWriter;
    protected Configuration configuration;

    /// <summary>
    /// Creates the instance.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    public CategoryAssignerBase(Configuration configuration)
    {
        this.configuration = configuration;
    }

    protected void AddCategories(List<ColoredCategory> categories, IEnumerable<string> categoryNames)
    {
        if (categories != null)
        {
            foreach (ColoredCategory category in categories)
            {
                if (category != null && !string.IsNullOrEmpty(category.Name))
                {
                    categoryWriter.GetOrCreateCategory(category);
                }
            }
        }

        if (categoryNames != null)
        {
            foreach (string categoryName in categoryNames)
            {
                // Bare names get no null or empty check; each one is wrapped in a new
                // ColoredCategory that has only its name set.
                categoryWriter.GetOrCreateCategory(new ColoredCategory { Name = categoryName });
            }
        }
    }
}
