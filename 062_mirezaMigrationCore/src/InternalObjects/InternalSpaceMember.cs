/*
 * Describes one member of a space by member id, role and email. All three are plain strings that
 * start null, and InternalSpace keeps these objects in its Members list.
 */
namespace mireza.Migration.Core.InternalObjects
{
    public class InternalSpaceMember
    {
        private string m_memberId;
        private string m_role;
        private string m_email;

        public InternalSpaceMember()
        {
        }

        public string MemberId
        {
            get => this.m_memberId;
            set => this.m_memberId = value;
        }

        public string Role
        {
            get => this.m_role;
            set => this.m_role = value;
        }

        public string Email
        {
            get => m_email;
            set => m_email = value;
        }
    }
}
