/*
 * Supplies NServiceBus configuration sections, reading each one from the application configuration
 * by its type name. For UnicastBusConfig it also makes sure a mapping collection exists. When the
 * service bus configuration says to run as master, it routes heartbeat, state-changed,
 * slave-stopped and slave-migration-stopped events to the configured endpoint.
 */
using System;
using System.Configuration;
using NServiceBus.Config;
using NServiceBus.Config.ConfigurationSource;
using PoweredBy.MigrationInterface.NServiceBus.Events;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class BusConfigurationSource : IConfigurationSource
    {
        public BusConfigurationSource()
        {
        }

        public T GetConfiguration<T>()
            where T:class, new()
        {
            if (typeof (T) == typeof (UnicastBusConfig))
            {
                var unicastBusConfig = (UnicastBusConfig)ConfigurationManager.GetSection(typeof(UnicastBusConfig).Name);
                if (unicastBusConfig == null)
                {
                     // A missing section is replaced by an empty one, so the mappings below can
                     // still be added.
                     unicastBusConfig = new UnicastBusConfig
                    {
                        MessageEndpointMappings = new MessageEndpointMappingCollection()
                    };
                }

                var busConfiguration = ServiceBusConfiguration.GetConfiguration();
                
                // A null bus configuration, or RunMaster set to false, leaves the mappings exactly
                // as they were read from configuration.
                if (busConfiguration!=null && busConfiguration.RunMaster)
                {
                    unicastBusConfig.MessageEndpointMappings.Add(GetEndpointMapping(typeof(HeartbeatEvent), busConfiguration.Endpoint));
                    unicastBusConfig.MessageEndpointMappings.Add(GetEndpointMapping(typeof(StateChangedEvent), busConfiguration.Endpoint));
                    unicastBusConfig.MessageEndpointMappings.Add(GetEndpointMapping(typeof(SlaveStoppedEvent), busConfiguration.Endpoint));
                    unicastBusConfig.MessageEndpointMappings.Add(GetEndpointMapping(typeof(SlaveMigrationStoppedEvent), busConfiguration.Endpoint));
                }
                return unicastBusConfig as T;
            }
            
            // Any other section type comes straight from configuration, and is null when the
            // section is absent or is not of type T.
            return ConfigurationManager.GetSection(typeof(T).Name) as T;
        }

        /// <summary>
        /// Identifies the message type by its assembly's simple name and its full type name.
        /// </summary>
        MessageEndpointMapping GetEndpointMapping(Type type, string endpoint)
        {
            return new MessageEndpointMapping
            {
                AssemblyName = type.Assembly.GetName().Name,
                TypeFullName = type.FullName,
                Endpoint = endpoint
            };
        }
    }
}
