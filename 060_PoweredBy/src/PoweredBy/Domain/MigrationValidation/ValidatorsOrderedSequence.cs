/*
 * Holds migration validators in the order they were appended and yields them in that same order;
 * null validators are rejected when appended.
 */
using System.Collections;
using PoweredBy.Domain.MigrationValidation.Interfaces;
using mireza.Common;

namespace PoweredBy.Domain.MigrationValidation;

public class ValidatorsOrderedSequence<T> : IEnumerable<IMigrationValidator<T>> where T : BaseMigrationValidationParameters
{
    private readonly List<IMigrationValidator<T>> _list = new();

    public ValidatorsOrderedSequence()
    {
    }

    public void AppendValidator(IMigrationValidator<T> validator)
    {
        ThrowIf.Argument.IsNull(validator, nameof(validator));
        _list.Add(validator);
    }

    public IEnumerator<IMigrationValidator<T>> GetEnumerator()
    {
        return _list.GetEnumerator();
    }

    /// <summary>
    /// The non-generic enumerator delegates to the generic one, so both walk the same list.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
