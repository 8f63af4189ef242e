using System;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Marks an enum column of the user list CSV as read without regard to case ("user", "User").
    /// Newer CsvHelper versions carry an attribute of this name; CsvHelper 15, which the engine
    /// uses, already parses enum values ignoring case, so this one only states the intent.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class EnumIgnoreCaseAttribute : Attribute
    {
    }
}
