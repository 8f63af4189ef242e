/*
 * Pairs a caller-supplied Task<T> with a token identifier; Execute stores and returns that task
 * without running it.
 */
using Microsoft.Graph;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace mireza.Migration.ExchangeWS.O365Group
{
    public class GraphServiceClient<T> : GraphServiceClientBase, IGraphServiceClient<T>
    {
        private Task<T> executeTask;

        /// <summary>
        /// The base constructor rejects an empty identifier and stores it statically, so all
        /// instances share the latest one.
        /// </summary>
        public GraphServiceClient(string tokenIdentifier): base(tokenIdentifier)
        {
        }   

        /// <summary>
        ///     Executes the request
        /// </summary>
        public Task<T> Execute
        {
            get => this.executeTask;       
            set => this.executeTask = value;
        }
    }
}
