/*
 * Pairs a SharePointUser with the role definitions bound to it. Each RoleDefinition carries an id,
 * a role type and its own Member reference. The bindings list is not created by the class, so it
 * is null until a caller assigns one.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class SharePointRoleAssignment
    {
        private SharePointUser _member;
        private List<RoleDefinition> _roleDefinitionBindings;

        public class RoleDefinition
        {
            private int _id;
            private SharePointUser _member;
            private SharePointRoleType _roleType;

            public int Id { get => _id; set => _id = value; }
            public SharePointUser Member { get => _member; set => _member = value; }
            public SharePointRoleType RoleTypeKind { get => _roleType; set => _roleType = value; }
        }

        public SharePointUser Member { get => _member; set => _member = value; }
        public List<RoleDefinition> RoleDefinitionBindings { get => _roleDefinitionBindings; set => _roleDefinitionBindings = value; }
    }
}
