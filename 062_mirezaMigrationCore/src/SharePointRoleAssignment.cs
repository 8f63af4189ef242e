/*
 * Plain data holder that pairs a SharePoint principal with the role definitions bound to it. The
 * nested RoleDefinition carries an id, its own member and a SharePointRoleType. Every property
 * simply reads and writes its backing field.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class SharePointRoleAssignment
    {
        private SharePointUser _member;
        /// <summary>
        /// Null until assigned, because the constructor creates no list, so callers must check
        /// before enumerating it.
        /// </summary>
        private List<RoleDefinition> _roleDefinitionBindings;

        public SharePointRoleAssignment()
        {
        }

        public SharePointUser Member
        {
            get { return _member; }
            set { _member = value; }
        }

        public List<RoleDefinition> RoleDefinitionBindings
        {
            get { return _roleDefinitionBindings; }
            set { _roleDefinitionBindings = value; }
        }

        /// <summary>
        /// Referenced from outside as SharePointRoleAssignment.RoleDefinition. Its Member is
        /// separate from the outer Member and is not kept in sync with it.
        /// </summary>
        public class RoleDefinition
        {
            private int _id;
            private SharePointUser _member;
            private SharePointRoleType _roleTypeKind;

            public RoleDefinition()
            {
            }

            public int Id
            {
                get
                {
                    return _id;
                }
                set
                {
                    _id = value;
                }
            }

            public SharePointUser Member
            {
                get
                {
                    return _member;
                }
                set
                {
                    _member = value;
                }
            }

            public SharePointRoleType RoleTypeKind
            {
                get
                {
                    return _roleTypeKind;
                }
                set
                {
                    _roleTypeKind = value;
                }
            }
        }
    }
}
