/*
 * Puts the static ASP.NET anti-forgery check behind an interface. Validate throws when the
 * request's form token and cookie token do not match.
 */
using System.Web.Helpers;

namespace PoweredBy.Web.Helpers
{
    public class AntiForgeryProvider : IAntiForgeryProvider
    {
        public AntiForgeryProvider()
        {
        }

        public void Validate()
        {
            AntiForgery.Validate();
        }
    }
}
