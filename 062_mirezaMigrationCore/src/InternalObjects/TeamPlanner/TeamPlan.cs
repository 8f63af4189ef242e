/*
 * Defines the parts a plan task is built from: applied categories as a name-to-flag map,
 * assignments, checklist items and references. The categories, checklist items and references
 * override Equals so whole tasks can be compared piece by piece, each matching on a chosen subset
 * of its members. Assignments keep reference equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core.InternalObjects.TeamPlanner
{
    public class TeamPlanAppliedCategories
    {
        public TeamPlanAppliedCategories()
        {
        }

        /// <summary>
        /// Created with the default comparer, so keys match case-sensitively. It is a public field,
        /// so callers can replace the map itself.
        /// </summary>
        public Dictionary<String, bool> AdditionalData = new Dictionary<String, bool>();

        /// <summary>
        /// Equal when both maps have the same key count and every key here exists in the other with
        /// the same flag. Equal counts plus this subset test mean the key sets are identical.
        /// Example: {a: true} against {a: false} is false, and {a: true} against {a: true, b:
        /// false} fails on the count.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !GetType().Equals(obj.GetType()))
            {
                return false;
            }
            else
            {

                var o = (TeamPlanAppliedCategories)obj;
                return
                    AdditionalData.Keys.Count == o.AdditionalData.Keys.Count &&
                    AdditionalData.Keys.All(k => o.AdditionalData.ContainsKey(k) && AdditionalData[k] == o.AdditionalData[k]);

            }
        }
    }

    public class TeamPlanAssignment
    {
        private string _assignedToEmail;
        private string _assignedToId;

        public TeamPlanAssignment()
        {
        }

        public string AssignedToEmail { get => _assignedToEmail; set => _assignedToEmail = value; }
        public string AssignedToId { get => _assignedToId; set => _assignedToId = value; }
    }

    public class TeamPlanChecklistItem
    {
        private string _id;
        private bool _isChecked;
        private string _title;
        private string _orderHint;

        public TeamPlanChecklistItem()
        {
        }

        public string Id { get => _id; set => _id = value; }
        public bool IsChecked { get => _isChecked; set => _isChecked = value; }
        public string Title { get => _title; set => _title = value; }
        public string OrderHint { get => _orderHint; set => _orderHint = value; }

        /// <summary>
        /// Matches on IsChecked and on Title ignoring case. Id and OrderHint are left out, so the
        /// same item with a new Id or position still matches.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !GetType().Equals(obj.GetType()))
            {
                return false;
            }
            else
            {
                var o = (TeamPlanChecklistItem)obj;
                return
                    IsChecked == o.IsChecked &&
                    String.Equals(Title, o.Title, StringComparison.InvariantCultureIgnoreCase);
            }
        }
    }

    public class TeamPlanReference
    {
        private string _alias;
        private string _url;
        private string _type;
        private string _previewPriority;

        public TeamPlanReference()
        {
        }

        public string Alias { get => _alias; set => _alias = value; }
        public string Url { get => _url; set => _url = value; }
        public string Type { get => _type; set => _type = value; }
        public string PreviewPriority { get => _previewPriority; set => _previewPriority = value; }

        /// <summary>
        /// Matches on Alias and Type, both ignoring case; Url and PreviewPriority are left out.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !GetType().Equals(obj.GetType()))
            {
                return false;
            }
            else
            {
                var o = (TeamPlanReference)obj;
                return
                    String.Equals(Alias, o.Alias, StringComparison.InvariantCultureIgnoreCase) &&
                    String.Equals(Type, o.Type, StringComparison.InvariantCultureIgnoreCase);
            }
        }
    }
}
