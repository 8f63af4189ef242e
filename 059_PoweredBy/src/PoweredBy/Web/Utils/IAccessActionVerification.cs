/*
 * Empty class with no members; AccessActionVerification derives from it.
 */
using System.Web;

namespace PoweredBy.Web.Utils
{
    public class IAccessActionVerification
    {
    }
}
