/*
 * Attribute that marks a property as nullable or not; the parameterless form means true, and only
 * an explicit false changes how the column is built.
 */
using System;
namespace mireza.Common
{
    public class AllowNullAttribute : System.Attribute
    {
        private bool allowNull;

        public AllowNullAttribute()
        {
            AllowNull = true;
        }

        public AllowNullAttribute(bool allowNull)
        {
            this.AllowNull = allowNull;
        }

        public bool AllowNull
        {
            get { return this.allowNull; }
            set { this.allowNull = value; }
        }
    }
}
