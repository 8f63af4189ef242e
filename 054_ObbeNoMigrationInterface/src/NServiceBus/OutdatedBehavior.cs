/*
 * Pipeline step that discards incoming messages older than a configured age instead of passing
 * them to later steps and handlers. The nested registration inserts it before the child container
 * is created, so an expired message is dropped before any per-message container or handler exists.
 * The age limit is read once, when the type is first used, and shared by all instances; each check
 * compares the current UTC time with the send time from the bus's current message context.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using System;
    using global::NServiceBus;
    using global::NServiceBus.Logging;
    using global::NServiceBus.Pipeline;
    using global::NServiceBus.Pipeline.Contexts;
    using global::NServiceBus.Unicast;

    /// <summary>
    /// OutdatedBehavior verify, if message is outdated and log it. Outdated messages are logged and not passed on to the handlers.
    /// </summary>
    public class OutdatedBehavior : IBehavior<IncomingContext>
    {
        /// <summary>
        /// Pipeline registration
        /// </summary>
        public class PipelineRegistration : RegisterStep
        {
            public PipelineRegistration()
                : base("MessageExpiration", typeof(OutdatedBehavior), "Detect and logs expired messages.")
            {
                InsertBefore(WellKnownStep.CreateChildContainer);
            }
        }

        #region Private Fields

        private static readonly ILog logger;

        private static readonly ServiceBusConfiguration config;

        private static readonly TimeSpan outdatedMessageTimeout;
        private readonly IBus bus;

        #endregion Private Fields

        #region Static Constructors

        static OutdatedBehavior()
        {
            logger = LogManager.GetLogger("OutdatedBehavior");
            config = ServiceBusConfiguration.GetConfiguration();
            // Example: MessageTimeToLiveSeconds of 300 gives a five-minute limit; being static
            // readonly, it stays fixed for the life of the process.
            outdatedMessageTimeout = TimeSpan.FromSeconds(config.MessageTimeToLiveSeconds);
        }

        #endregion Static Constructors

        #region Public Constructors

        public OutdatedBehavior(IBus bus)
        {
            this.bus = bus;
        }

        #endregion Public Constructors

        #region Public Methods

        public void Invoke(IncomingContext context, Action next)
        {
            // Every exception, including those thrown by later pipeline steps and handlers inside
            // next, is logged and rethrown here.
            try
            {
                if (IsExpired())
                {
                    string typename;

                    // TryGetValue leaves typename null when the header is missing, and the log
                    // call then substitutes an empty string.
                    context.PhysicalMessage.Headers.TryGetValue(Headers.EnclosedMessageTypes, out typename);

                    logger.WarnFormat("Received outdated message of type {0}, MessageId: {1}", typename ?? string.Empty, context.PhysicalMessage.Id);
                }
                else
                {
                    // Only this branch continues the pipeline; an expired message returns after
                    // logging, so no handler ever sees it.
                    next.Invoke();
                }
            }
            catch (Exception e)
            {
                logger.Error("Error in OutdatedBehavior: " + e.Message, e);
                throw;
            }
        }

        #endregion Public Methods

        #region Private Methods

        private bool IsExpired()
        {
            var messageContext = (MessageContext)bus.CurrentMessageContext;
            var age = DateTime.UtcNow - messageContext.TimeSent;

            // With a 300-second limit, a message sent 301 seconds ago is expired, while exactly
            // 300 seconds is not, because the comparison is strict.
            return age > outdatedMessageTimeout;
        }
        #endregion Private Methods

    }
}
