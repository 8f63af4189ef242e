using mireza.Common;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Group with its members. Equality is by Id alone, ignoring case.
    /// </summary>
    public class InternalSystemGroup : System.IEquatable<InternalSystemGroup>
    {
        private string iD;
        private string importId;
        private string name;
        private string description;
        private string email;
        private IList<string> aliases;
        /// <summary>
        /// Controls who may send email to the group. It is shown by ToString.
        /// </summary>
        private GroupPermissionLevel emailPermission;
        private List<InternalSystemGroupMember> members;

        public InternalSystemGroup()
        {

        }

        /// <summary>
        /// Gets or sets the value for the Id property.
        /// </summary>
        public string Id { get => this.iD; set => this.iD = value; }

        /// <summary>
        /// Gets or sets the value for the ImportId property.
        /// </summary>
        public string ImportId { get => this.importId; set => this.importId = value; }

        /// <summary>
        /// Gets or sets the value for the Name property.
        /// </summary>
        public string Name { get => this.name; set => this.name = value; }

        /// <summary>
        /// Gets or sets the value for the Description property.
        /// </summary>
        public string Description { get => this.description; set => this.description = value; }

        /// <summary>
        /// Gets or sets the value for the Email property.
        /// </summary>
        public string Email { get => this.email; set => this.email = value; }

        /// <summary>
        /// Gets or sets the value for the Aliases property.
        /// </summary>
        public IList<string> Aliases { get => this.aliases; set => this.aliases = value; }

        /// <summary>
        /// Both user types default to Group. Either can be changed for a different import or export
        /// mapping.
        /// </summary>
        public UserType ExportUserType { get; set; } = UserType.Group;

        public UserType ImportUserType { get; set; } = UserType.Group;

        /// <summary>
        /// Gets or sets the value for the EmailPermission property.
        /// </summary>
        public GroupPermissionLevel EmailPermission { get => this.emailPermission; set => this.emailPermission = value; }

        /// <summary>
        /// Gets or sets the value for the Members property.
        /// </summary>
        public List<InternalSystemGroupMember> Members { get => this.members; set => this.members = value; }

        public override string ToString()
        {
            return $"Name: [{this.Name}], Id: [{this.Id}], Permission: [{this.EmailPermission}]";
        }

        /// <summary>
        /// Two groups are equal when their Ids match ignoring case, whatever their names or
        /// members. A non-group or null argument gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            InternalSystemGroup o = obj as InternalSystemGroup;

            if (o != null)
            {
                // Throws NullReferenceException when the other group's Id is null.
                return o.Id.Equals(this.Id, System.StringComparison.InvariantCultureIgnoreCase);
            }

            return false;
        }

        /// <summary>
        /// Typed overload with the same Id comparison. Unlike the object overload, a null argument
        /// throws instead of returning false.
        /// </summary>
        public bool Equals(InternalSystemGroup member)
        {
            return member.Id.Equals(Id, System.StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Hashes the Id ignoring case, so groups equal by Id hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Id == null ? 0 : System.StringComparer.InvariantCultureIgnoreCase.GetHashCode(Id);
        }
    }
}
