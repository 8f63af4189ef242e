using System.Net.Http;
using System.Threading.Tasks;

namespace Torletra.MailMigration
{
    public interface IHttpExecuteInterceptor
    {
        /// <summary>
        /// Intercepts an HTTP request.
        /// </summary>
        /// <param name="request">The HTTP request message to be intercepted.</param>
        Task Intercept(HttpRequestMessage request);
    }
}
