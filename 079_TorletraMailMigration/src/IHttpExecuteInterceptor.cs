/*
 * Asynchronous hook handed an outgoing HttpRequestMessage to inspect or alter.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Torletra.MailMigration
{
	public interface IHttpExecuteInterceptor
	{
		Task Intercept(HttpRequestMessage request);
	}
}
