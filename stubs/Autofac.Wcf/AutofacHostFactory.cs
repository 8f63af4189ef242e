// Stand-in for Autofac.Wcf: the host factory that builds WCF service hosts whose service instances
// come from the Autofac container the program sets.
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;

namespace Autofac.Integration.Wcf
{
    public class AutofacHostFactory : ServiceHostFactory
    {
        /// <summary>
        /// The container the hosts resolve their services from; the program sets it before any host
        /// is created.
        /// </summary>
        public static ILifetimeScope Container { get; set; }

        /// <summary>
        /// A host for the service type: a singleton instance resolved from the container when the
        /// container has it registered, otherwise a host that creates the type itself.
        /// </summary>
        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            if (Container != null && Container.TryResolve(serviceType, out var instance))
            {
                return new ServiceHost(instance, baseAddresses);
            }

            return new ServiceHost(serviceType, baseAddresses);
        }
    }
}
