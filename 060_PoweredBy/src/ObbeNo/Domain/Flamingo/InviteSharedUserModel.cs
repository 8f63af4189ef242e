/*
 * Carries the inviter's email with the invitee's email and name.
 */
namespace PoweredBy.Domain.Flamingo
{
    public class InviteSharedUserModel
    {
        public string InviterEmail { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
    }
}
