namespace PoweredBy.Common.Extensions
{
    /// <summary>
    /// Raises events safely: the handler is read once, so a subscriber leaving meanwhile cannot
    /// make the call fail, and an event with no subscriber does nothing.
    /// </summary>
    public static class EventsExtensions
    {
        public static void Raise(EventArgs e, object sender, ref EventHandler handler)
        {
            Volatile.Read(ref handler)?.Invoke(sender, e);
        }

        public static void Raise<T>(T e, object sender, ref EventHandler<T> handler)
        {
            Volatile.Read(ref handler)?.Invoke(sender, e);
        }
    }
}
