// Stand-in for NServiceBus (version 5 API): the endpoint configuration that BusFactory builds
// (BusConfiguration and its options, kept as plain settings), Bus.Create(...).Start() giving the
// in-process bus, assembly scanning, logging, the pipeline step and message mutator contracts, and
// the UnicastBusConfig section. Nothing here talks to a transport: the bus is InProcessBus.
using System;
using System.Collections.Generic;

namespace NServiceBus
{
    /// <summary>The settings an endpoint is created with.</summary>
    public class BusConfiguration
    {
        private readonly List<Type> _pipelineSteps = new List<Type>();
        private readonly List<KeyValuePair<Type, DependencyLifecycle>> _components = new List<KeyValuePair<Type, DependencyLifecycle>>();

        public BusConfiguration()
        {
            Pipeline = new PipelineSettings(_pipelineSteps);
        }

        public string Endpoint { get; private set; }
        public Type Serializer { get; private set; }
        public bool InstallersEnabled { get; private set; }
        public IIncludesBuilder ScannedAssemblies { get; private set; }
        public string LicenseText { get; private set; }
        public Config.ConfigurationSource.IConfigurationSource ConfigurationSource { get; private set; }
        public Type Container { get; private set; }
        public object ExistingScope { get; internal set; }
        public IDictionary<Type, Type> PersistenceByStorage { get; } = new Dictionary<Type, Type>();
        public TransactionSettings TransactionSettings { get; } = new TransactionSettings();
        public PipelineSettings Pipeline { get; private set; }
        public IEnumerable<Type> PipelineSteps { get { return _pipelineSteps; } }
        public IEnumerable<KeyValuePair<Type, DependencyLifecycle>> Components { get { return _components; } }

        public void EndpointName(string name) { Endpoint = name; }

        public SerializationSettings<T> UseSerialization<T>() where T : SerializationDefinition
        {
            Serializer = typeof(T);
            return new SerializationSettings<T>();
        }

        public PersistenceSettings<T, TStorage> UsePersistence<T, TStorage>()
            where T : PersistenceDefinition
            where TStorage : global::NServiceBus.Persistence.StorageType
        {
            PersistenceByStorage[typeof(TStorage)] = typeof(T);
            return new PersistenceSettings<T, TStorage>();
        }

        public void EnableInstallers() { InstallersEnabled = true; }

        public void AssembliesToScan(IIncludesBuilder assemblies) { ScannedAssemblies = assemblies; }

        public void RegisterComponents(Action<IConfigureComponents> registration)
        {
            registration?.Invoke(new ComponentRegistry(_components));
        }

        public void UseContainer<T>(Action<ContainerCustomizations> customizations = null)
        {
            Container = typeof(T);
            customizations?.Invoke(new ContainerCustomizations(this));
        }

        public void License(string licenseText) { LicenseText = licenseText; }

        public void CustomConfigurationSource(Config.ConfigurationSource.IConfigurationSource source) { ConfigurationSource = source; }

        public TransactionSettings Transactions() { return TransactionSettings; }

        private sealed class ComponentRegistry : IConfigureComponents
        {
            private readonly List<KeyValuePair<Type, DependencyLifecycle>> _components;

            public ComponentRegistry(List<KeyValuePair<Type, DependencyLifecycle>> components) { _components = components; }

            public void ConfigureComponent<T>(DependencyLifecycle lifecycle)
            {
                _components.Add(new KeyValuePair<Type, DependencyLifecycle>(typeof(T), lifecycle));
            }
        }
    }

    public class SerializationSettings<T> { }

    public class PersistenceSettings<T, TStorage>
    {
        public TimeSpan SubscriptionCacheDuration { get; private set; }

        public PersistenceSettings<T, TStorage> EnableCachingForSubscriptionStorage(TimeSpan duration)
        {
            SubscriptionCacheDuration = duration;
            return this;
        }
    }

    public class TransactionSettings
    {
        public TimeSpan Timeout { get; private set; } = TimeSpan.FromMinutes(1);

        public TransactionSettings DefaultTimeout(TimeSpan timeout)
        {
            Timeout = timeout;
            return this;
        }
    }

    /// <summary>The pipeline steps added to the endpoint.</summary>
    public class PipelineSettings
    {
        private readonly List<Type> _steps;

        internal PipelineSettings(List<Type> steps) { _steps = steps; }

        public void Register<T>() where T : Pipeline.RegisterStep, new()
        {
            _steps.Add(typeof(T));
        }
    }

    public class ContainerCustomizations
    {
        private readonly BusConfiguration _configuration;

        internal ContainerCustomizations(BusConfiguration configuration) { _configuration = configuration; }

        /// <summary>The container (an Autofac lifetime scope) the endpoint resolves its handlers from.</summary>
        public void ExistingLifetimeScope(object lifetimeScope) { _configuration.ExistingScope = lifetimeScope; }
    }

    public enum DependencyLifecycle
    {
        SingleInstance,
        InstancePerUnitOfWork,
        InstancePerCall
    }

    public interface IConfigureComponents
    {
        void ConfigureComponent<T>(DependencyLifecycle lifecycle);
    }

    /// <summary>Names of the assemblies the endpoint scans for handlers and messages.</summary>
    public interface IIncludesBuilder
    {
        IIncludesBuilder And(string assemblyNamePrefix);
        IEnumerable<string> Prefixes { get; }
    }

    public static class AllAssemblies
    {
        public static IIncludesBuilder Matching(string assemblyNamePrefix)
        {
            return new IncludesBuilder().And(assemblyNamePrefix);
        }

        private sealed class IncludesBuilder : IIncludesBuilder
        {
            private readonly List<string> _prefixes = new List<string>();

            public IEnumerable<string> Prefixes { get { return _prefixes; } }

            public IIncludesBuilder And(string assemblyNamePrefix)
            {
                _prefixes.Add(assemblyNamePrefix);
                return this;
            }
        }
    }

    public abstract class SerializationDefinition { }
    public class JsonSerializer : SerializationDefinition { }

    public abstract class PersistenceDefinition { }
    public class NHibernatePersistence : PersistenceDefinition { }
    public class InMemoryPersistence : PersistenceDefinition { }

    /// <summary>Hands NServiceBus' log lines to NLog.</summary>
    public class NLogFactory : Logging.LoggingFactoryDefinition { }

    /// <summary>Resolves handlers from an Autofac container.</summary>
    public class AutofacBuilder { }

    /// <summary>A configured endpoint, not yet started.</summary>
    public interface IStartableBus
    {
        IBus Start();
    }

    public static class Bus
    {
        /// <summary>The endpoint of the configuration; Start gives its in-process bus.</summary>
        public static IStartableBus Create(BusConfiguration configuration)
        {
            if (configuration == null) throw new ArgumentNullException("configuration");
            return new StartableBus(configuration.Endpoint);
        }

        private sealed class StartableBus : IStartableBus
        {
            private readonly string _endpoint;

            public StartableBus(string endpoint) { _endpoint = endpoint; }

            public IBus Start() { return new InProcessBus(_endpoint); }
        }
    }
}

namespace NServiceBus.Persistence
{
    /// <summary>What a persistence stores.</summary>
    public abstract class StorageType
    {
        public sealed class Subscriptions : StorageType { }
        public sealed class Timeouts : StorageType { }
        public sealed class Sagas : StorageType { }
        public sealed class Outbox : StorageType { }
    }
}

namespace NServiceBus.Logging
{
    public abstract class LoggingFactoryDefinition { }

    public interface ILog
    {
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void WarnFormat(string format, params object[] args);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    /// <summary>NServiceBus' loggers: each writes through NLog under the given name.</summary>
    public static class LogManager
    {
        public static Type Factory { get; private set; }

        public static void Use<T>() where T : LoggingFactoryDefinition
        {
            Factory = typeof(T);
        }

        public static ILog GetLogger(string name) { return new NLogLog(name); }

        private sealed class NLogLog : ILog
        {
            private readonly global::NLog.Logger _logger;

            public NLogLog(string name) { _logger = global::NLog.LogManager.GetLogger(name); }

            public void Debug(string message) { _logger.Debug(message); }
            public void Info(string message) { _logger.Info(message); }
            public void Warn(string message) { _logger.Warn(message); }
            public void WarnFormat(string format, params object[] args) { _logger.Warn(string.Format(format, args)); }
            public void Error(string message) { _logger.Error(message); }
            public void Error(string message, Exception exception) { _logger.Error(exception, message); }
        }
    }
}

namespace NServiceBus.Pipeline
{
    /// <summary>A step of the incoming message pipeline.</summary>
    public interface IBehavior<in TContext>
    {
        void Invoke(TContext context, Action next);
    }

    public class WellKnownStep
    {
        private WellKnownStep(string name) { Name = name; }

        public string Name { get; private set; }

        public static readonly WellKnownStep CreateChildContainer = new WellKnownStep("CreateChildContainer");
    }

    /// <summary>Registers a behavior as a named pipeline step.</summary>
    public abstract class RegisterStep
    {
        protected RegisterStep(string stepId, Type behavior, string description)
        {
            StepId = stepId;
            BehaviorType = behavior;
            Description = description;
        }

        public string StepId { get; private set; }
        public Type BehaviorType { get; private set; }
        public string Description { get; private set; }
        public WellKnownStep Before { get; private set; }

        public void InsertBefore(WellKnownStep step) { Before = step; }
    }
}

namespace NServiceBus.Pipeline.Contexts
{
    /// <summary>The context of an incoming message in the pipeline.</summary>
    public class IncomingContext
    {
        public IncomingContext(TransportMessage physicalMessage) { PhysicalMessage = physicalMessage; }

        public TransportMessage PhysicalMessage { get; private set; }
    }
}

namespace NServiceBus.Unicast.Messages
{
    /// <summary>A message object with the type it is sent as.</summary>
    public class LogicalMessage
    {
        public LogicalMessage(Type messageType, object instance)
        {
            MessageType = messageType;
            Instance = instance;
        }

        public Type MessageType { get; private set; }
        public object Instance { get; private set; }
    }
}

namespace NServiceBus.MessageMutator
{
    public interface IMutateIncomingTransportMessages
    {
        void MutateIncoming(TransportMessage transportMessage);
    }

    public interface IMutateOutgoingTransportMessages
    {
        void MutateOutgoing(Unicast.Messages.LogicalMessage logicalMessage, TransportMessage transportMessage);
    }

    public interface IMutateTransportMessages : IMutateIncomingTransportMessages, IMutateOutgoingTransportMessages
    {
    }
}

namespace NServiceBus.Config
{
    /// <summary>Which endpoint each message type is sent to.</summary>
    public class UnicastBusConfig
    {
        public MessageEndpointMappingCollection MessageEndpointMappings { get; set; }
    }

    public class MessageEndpointMapping
    {
        public string AssemblyName { get; set; }
        public string TypeFullName { get; set; }
        public string Endpoint { get; set; }
    }

    public class MessageEndpointMappingCollection : List<MessageEndpointMapping>
    {
    }
}

namespace NServiceBus.Config.ConfigurationSource
{
    /// <summary>Gives the endpoint its configuration sections.</summary>
    public interface IConfigurationSource
    {
        T GetConfiguration<T>() where T : class, new();
    }
}
