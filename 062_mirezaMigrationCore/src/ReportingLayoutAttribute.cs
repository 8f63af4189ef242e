/*
 * Attribute that tags a member with a report display name, category, optional subcategory and sort
 * order. The three-argument constructor leaves SubCategory null, and Order defaults to 0. All
 * values are fixed at construction.
 */
using System;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Migration Core UI.Model Reporting Framework.
    /// </summary>
    public class ReportingLayoutAttribute : Attribute
    {
        private readonly string _name;
        private readonly string _category;
        private readonly string _subCategory;
        private readonly float _order;

        public ReportingLayoutAttribute(string name, string category, float order = 0)
        {
            
            _name = name;
            _category = category;
            _order = order;
            
        }

        public ReportingLayoutAttribute(string name, string category, string subCategory, float order = 0)
        {
            
            _name = name;
            _category = category;
            _subCategory = subCategory;
            _order = order;
            
        }

        public float Order => _order;

        public string SubCategory => _subCategory;

        public string Category => _category;

        public string Name => _name;
    }
}
