/*
 * Wraps a WCF ClientBase channel so that one call opens the channel, runs a delegate against it,
 * logs any failure with the target address, and always closes the channel afterwards. Every Using
 * variant and Close go through SafeClose, which tries a graceful close and falls back to Abort.
 * CreateForMachine builds a client from a configured endpoint whose host is replaced by a machine
 * name. A closed or aborted WCF channel cannot be reopened, so each instance serves one Using
 * call.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using NLog;
using System.ServiceModel.Configuration;
using System.Configuration;
using ChannelFactory = System.ServiceModel.ChannelFactory;

namespace PoweredBy.MigrationInterface
{
    public class ServiceClient<TService> : ClientBase<TService> where TService : class
    {
        /// <summary>
        /// Kept only for log messages; the parameterless and name-only constructors leave it null.
        /// </summary>
        private readonly EndpointAddress endpontAddress;
        public ServiceClient() { }
        public ServiceClient(string endpointConfigurationName) : base(endpointConfigurationName) { }
        public ServiceClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
            this.endpontAddress = new EndpointAddress(remoteAddress);
        }
        public ServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            this.endpontAddress = remoteAddress;
        }
        public ServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
            this.endpontAddress = remoteAddress;
        }
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Static fields in a generic class exist once per TService, so each contract type gets its
        /// own full name here.
        /// </summary>
        private static readonly string ServiceName = typeof(TService).FullName;

        public static ServiceClient<TService> CreateForMachine(string endpointConfigurationName, string machineName)
        {
            string endpointAddress = GetEndpointAddress(endpointConfigurationName, machineName);
            return new ServiceClient<TService>(endpointConfigurationName, new EndpointAddress(endpointAddress));
        }

        /// <summary>
        /// Calls made through Proxy skip the Open, logging and closing that the Using methods add.
        /// </summary>
        public TService Proxy => Channel;

        /// <summary>
        /// Calls an operation within a "using" block, which ensures that the 
        /// channel will be gracefully closed.
        /// </summary>
        public TResult Using<TResult>(Func<TService, TResult> action)
        {
            try
            {
                // Ensure that we can communicate with the service
                Open();

                // Invoke method
                TResult result = action(Channel);

                return result;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Could not {0}", endpontAddress);
                throw;
            }
            finally
            {
                // Runs on success and on failure alike; if the action faulted the channel,
                // SafeClose only aborts it.
                SafeClose();
            }
        }

        /// <summary>
        /// Calls an operation within a "using" block, which ensures that the 
        /// channel will be gracefully closed.
        /// </summary>
        public async Task<TResult> UsingAsync<TResult>(Func<TService, Task<TResult>> action)
        {
            try
            {
                // Ensure that we can communicate with the service
                Open();

                // Invoke method
                TResult result = await action(Channel);

                return result;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Could not {0}", endpontAddress);
                throw;
            }
            finally
            {
                SafeClose();
            }
        }

        /// <summary>
        /// Calls an operation within a "using" block, which ensures that the 
        /// channel will be gracefully closed.
        /// </summary>
        public void Using(Action<TService> action)
        {
            try
            {
                // Ensure that we can communicate with the service
                Open();

                // Invoke method
                action(Channel);
            }
            catch
            {
                // Unlike the other variants, this logs without the exception object.
                Logger.Error("Could not {0}", endpontAddress);
                throw;
            }
            finally
            {
                SafeClose();
            }
        }

        /// <summary>
        /// Calls an operation within a "using" block, which ensures that the 
        /// channel will be gracefully closed.
        /// </summary>
        public async Task UsingAsync(Func<TService, Task> action)
        {
            try
            {
                // Ensure that we can communicate with the service
                Open();

                // Invoke method
                await action(Channel);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Could not {0}", endpontAddress);
                // Closes here and again in finally; the second call sees Closed or Faulted and
                // only aborts.
                SafeClose();
                throw;
            }
            finally
            {
                SafeClose();
            }
        }


        private static string GetEndpointAddress(string endpointConfigurationName, string machineName)
        {
            ClientSection clientSection = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");

            Uri baseAddress = null;
            // There is no break, so when several entries match both name and contract, the last
            // one wins.
            foreach (ChannelEndpointElement endpoint in clientSection.Endpoints)
            {
                if (endpoint.Name == endpointConfigurationName && endpoint.Contract == ServiceName)
                {
                    baseAddress = endpoint.Address;
                }
            }

            // No endpoint matches both this name and contract, so fail before any channel is
            // built.
            if (baseAddress == null)
            {
                throw new InvalidOperationException($"Can't find endpoint with name: '{endpointConfigurationName}' and contract: '{ServiceName}' in configuration");
            }

            return new UriBuilder(baseAddress) { Host = machineName }.ToString();
        }

        /// <summary>
        /// Routes the public close through SafeClose, so callers get the same abort fallback.
        /// </summary>
        public void Close()
        {
            SafeClose();
        }

        private void SafeClose()
        {
            // A faulted channel cannot be closed gracefully, so it and an already closed one go
            // straight to Abort.
            if (State != CommunicationState.Closed && State != CommunicationState.Faulted)
            {
                try
                {
                    // base.Close calls ClientBase's own Close, not the Close method above, so
                    // there is no recursion.
                    base.Close();
                }
                catch (CommunicationException)
                {
                    // Communication and timeout failures during close are absorbed after aborting,
                    // so they never replace the call's own result or exception.
                    Abort();
                }
                catch (TimeoutException)
                {
                    Abort();
                }
                catch (Exception)
                {
                    // Any other error still aborts the channel first, then propagates to the
                    // caller.
                    Abort();
                    throw;
                }
            }
            else
            {
                Abort();
            }
        }
    }
}
