namespace PoweredBy.MigrationInterface.NServiceBus.Events
{
    using global::NServiceBus;
    using mireza.Common;

    /// <summary>
    /// Wraps the bus so that each publish is retried through the retry executer.
    /// </summary>
    public class IBusWrapper
    {
        readonly IBus m_bus;
        readonly IRetryExecuter m_retryExecuter;

        public IBusWrapper(IBus bus, IRetryExecuter retryExecuter)
        {
            m_bus = bus;
            m_retryExecuter = retryExecuter;
        }

        public void Publish<T>(T message)
        {
            if (m_retryExecuter == null)
            {
                m_bus.Publish(message);
                return;
            }
            m_retryExecuter.Execute(() => m_bus.Publish(message), "Publish " + typeof(T).Name);
        }
    }
}
