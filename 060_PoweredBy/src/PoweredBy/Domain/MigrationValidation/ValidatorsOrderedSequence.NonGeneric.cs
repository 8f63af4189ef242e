/*
 * Holds validators in the order they were appended and yields them back in that same order.
 */
using System.Collections;
using System.Collections.Generic;
using PoweredBy.Domain.MigrationValidation.Interfaces;

namespace PoweredBy.Domain.MigrationValidation
{
    public class ValidatorsOrderedSequence : IEnumerable<IMigrationValidator>
    {
        private readonly List<IMigrationValidator> _validators;

        public ValidatorsOrderedSequence()
        {
            _validators = new List<IMigrationValidator>();
        }

        /// <summary>
        /// Keeps insertion order and accepts duplicates and null without checks, so consumers see
        /// exactly what was added.
        /// </summary>
        public void AppendValidator(IMigrationValidator validator)
        {
            _validators.Add(validator);
        }

        /// <summary>
        /// Hands out the list's own enumerator, so appending during iteration makes it throw.
        /// </summary>
        public IEnumerator<IMigrationValidator> GetEnumerator()
        {
            return _validators.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
