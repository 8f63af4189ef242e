using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NServiceBus;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Extension methods for the service bus object
    /// </summary>
    public static class NServiceBusExtentions
    {
        #region Public Methods

        /// <summary>
        /// Sends the asynchronous.
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <typeparam name="TRequest">The type of the request.</typeparam>
        /// <typeparam name="TResponse">The type of the response.</typeparam>
        /// <param name="bus">The bus.</param>
        /// <param name="request">The request.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns></returns>
        public static async Task<TResult> SendAsync<TResult, TRequest, TResponse>(this IBus bus, TRequest request, int timeout = 60000)
            where TRequest : IMessage
            where TResponse : ResponseContainer<TResult>
        {
            // The reply is read as the first logical message and cast to TResponse, so a reply of
            // any other type faults the task with an invalid cast.
            var responseTask = bus.Send(request).Register(r => (TResponse)r.Messages[0]);
            // The timeout is in milliseconds; the default of 60000 waits one minute, while the
            // blocking Send waits 600000, ten minutes.
            Task dataTask = Task.Delay(timeout);
            // WhenAny does not cancel the loser: on timeout the callback stays registered and the
            // delay keeps running.
            await Task.WhenAny(responseTask, dataTask).ConfigureAwait(false);

            // A faulted response task also counts as completed, so Result then rethrows its fault
            // wrapped in an AggregateException.
            if (responseTask.IsCompleted)
            {
                var responseData = responseTask.Result;

                if (responseData.Exception == null)
                {
                    return responseData.Data;
                }

                // An error carried in the reply is rethrown here instead of returning Data.
                throw responseData.Exception;
            }
            else
            {
                // Reached only when the delay finished first, so despite the wording this branch
                // means timeout, not a failure reply.
                throw new ServiceCommunicationException("Response message signalled failure or timeout");
            }
        }

        /// <summary>
        /// Send and wait for response.
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <typeparam name="TRequest">The type of the request.</typeparam>
        /// <typeparam name="TResponse">The type of the response.</typeparam>
        /// <param name="bus">The bus.</param>
        /// <param name="request">The request.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns></returns>
        /// <exception cref="ServiceCommunicationException">Response message signalled failure or timeout</exception>
        public static TResult Send<TResult, TRequest, TResponse>(this IBus bus, TRequest request, int timeout = 600000)
            where TRequest : IMessage
            where TResponse : ResponseContainer<TResult>
        {
            // Same contract as SendAsync, but the calling thread blocks until a reply or the
            // timeout.
            var responseTask = bus.Send(request).Register(r => (TResponse)r.Messages[0]);
            Task delayTask = Task.Delay(timeout);
            // WaitAny blocks the thread; on timeout the pending reply callback is left registered.
            Task.WaitAny(responseTask, delayTask);

            if (responseTask.IsCompleted)
            {
                var responseData = responseTask.Result;

                if (responseData.Exception == null)
                {
                    return responseData.Data;
                }

                throw responseData.Exception;
            }
            else
            {
                throw new ServiceCommunicationException("Response message signalled failure or timeout");
            }
        }

        /// <summary>
        /// Generic method to send a sendonly Nservicebus message to a specifed end point.
        /// </summary>
        /// <typeparam name="TRequest"></typeparam>
        /// <param name="bus"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public static async Task SendAsync<TRequest>(this IBus bus, TRequest request) where TRequest : IMessage
        {
            // Completes once the message has been handed to the bus; no reply is awaited.
            await Task.FromResult(bus.Send(request)).ConfigureAwait(false);
        }

        /// <summary>
        /// Generic method to send a sendonly Nservicebus message to a specifed end point.
        /// </summary>
        /// <typeparam name="TRequest"></typeparam>
        /// <param name="bus"></param>
        /// <param name="sendTo"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public static async Task SendAsync<TRequest>(this IBus bus, string sendTo, TRequest request) where TRequest : IMessage
        {
            // Same as above, but addressed to an explicit endpoint name instead of the routed
            // destination.
            await Task.FromResult(bus.Send(sendTo, request)).ConfigureAwait(false);
        }
        #endregion Public Methods
    }
}
