/*
 * Attribute carrying a Name and an integer Order. Both are set by its constructor and can be
 * changed afterwards through their properties.
 */
using System;

namespace mireza.Common
{
    public class CreateMultiColumnIndexAttribute : Attribute
    {
        private int _order = 0;
        private string _name = string.Empty;
        public CreateMultiColumnIndexAttribute(string name, int order)
        {
            _name = name;
            _order = order;
        }

        public string Name { get => _name; set => _name = value; }
        public int Order { get => _order; set => _order = value; }
    }
}
