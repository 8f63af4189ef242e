/*
 * Attribute holding a single Constraint flag that its constructor sets and callers can later
 * change.
 */
using System;

namespace mireza.Common
{
    public class ConstraintAttribute : Attribute
    {
        private bool _constraint = false;
        public ConstraintAttribute(bool constraint)
        {
            Constraint = constraint;
        }

        public bool Constraint { get => _constraint; set => _constraint = value; }
    }
}
