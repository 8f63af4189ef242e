namespace PoweredBy.Common.Extensions
{
    /// <summary>
    /// Raises events safely: the handler is read once, so a subscriber leaving meanwhile cannot
    /// make the call fail, and an event with no subscriber does nothing.
    /// </summary>
    public static class EventsExtensions
    {
        public static void Raise(this EventArgs e, object sender, ref EventHandler handler)
        {
            Volatile.Read(ref handler)?.Invoke(sender, e);
        }

        public static void Raise<T>(this T e, object sender, ref EventHandler<T> handler)
        {
            Volatile.Read(ref handler)?.Invoke(sender, e);
        }

        /// <summary>
        /// The same from the handler's side, for a handler already read into a local or field.
        /// </summary>
        public static void Raise<T>(this EventHandler<T> handler, object sender, T e)
        {
            handler?.Invoke(sender, e);
        }

        /// <summary>
        /// Raises the event without waiting for its subscribers: each handler runs on the thread
        /// pool, so a slow or failing subscriber cannot hold up or break the caller.
        /// </summary>
        public static void RaiseAsync<T>(this T e, object sender, ref EventHandler<T> handler)
        {
            Volatile.Read(ref handler).RaiseAsync(e, sender);
        }

        /// <summary>
        /// The same from the handler's side, for a handler already read into a local or field.
        /// </summary>
        public static void RaiseAsync<T>(this EventHandler<T> handler, T e, object sender)
        {
            if (handler == null)
            {
                return;
            }

            foreach (EventHandler<T> subscriber in handler.GetInvocationList())
            {
                Task.Run(() => subscriber(sender, e));
            }
        }
    }
}
