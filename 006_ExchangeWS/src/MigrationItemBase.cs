/*
 * Base for item importers. It holds the configuration and the category manager and registers
 * categories on the target before items that use them. AddCategories skips null lists and null
 * entries, and wraps plain names in a ColoredCategory that has only a Name. Subclasses must assign
 * ItemWriter before calling it.
 */
using mireza.Common;
using mireza.Migration.Core;
using System.Collections.Generic;

internal class MigrationItemBase
{
    protected CategoryManager ItemWriter;
    protected Configuration MigrationConfig;

    public MigrationItemBase(Configuration config)
    {
        MigrationConfig = config;
    }

    protected void AddCategories(List<ColoredCategory> categories, IEnumerable<string> categoriestoadd)
    {
        if (categories != null)
        {
            foreach (var category in categories)
            {
                if (category != null)
                {
                    ItemWriter.GetOrCreateCategory(category);
                }
            }
        }

        if (categoriestoadd != null)
        {
            foreach (string c in categoriestoadd)
            {
                ItemWriter.GetOrCreateCategory(new ColoredCategory() { Name = c });
            }
        }
    }
}
