/*
 * Attribute carrying a CreateIndex flag. Applied without arguments, it sets the flag to true;
 * otherwise it takes the given value.
 */
using System;

namespace mireza.Common
{
    public class CreateIndexAttribute : Attribute
    {
        private bool _createIndex = false;
        public CreateIndexAttribute()
        {
            CreateIndex = true;
        }
        public CreateIndexAttribute(bool createIndex)
        {
            CreateIndex = createIndex;
        }

        public bool CreateIndex { get => _createIndex; set => _createIndex = value; }
    }
}
