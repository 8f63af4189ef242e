using System.Runtime.ExceptionServices;
using System.Text;

namespace mireza.Common
{
    /// <summary>
    /// Extension methods shared by the parts: sequences, exceptions and text building.
    /// </summary>
    public static class CommonExtensions
    {
        public const string WindowsEndOfLine = "\r\n";

        /// <summary>
        /// The sequence is null or has no item.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        /// <summary>
        /// The sequence is not null and has at least one item.
        /// </summary>
        public static bool IsAny<T>(this IEnumerable<T> items)
        {
            return items != null && items.Any();
        }

        /// <summary>
        /// The names other callers give <see cref="IsAny{T}"/>: not null and at least one item.
        /// </summary>
        public static bool HasAny<T>(this IEnumerable<T> items)
        {
            return items != null && items.Any();
        }

        public static bool AnyNN<T>(this IEnumerable<T> items)
        {
            return items != null && items.Any();
        }

        /// <summary>
        /// The sequence has no item (a null sequence counts as empty).
        /// </summary>
        public static bool None<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        /// <summary>
        /// The sequence is not null and has at least one item.
        /// </summary>
        public static bool AnyItems<T>(this IEnumerable<T> items)
        {
            return items != null && items.Any();
        }

        /// <summary>
        /// The items in consecutive lists of at most chunkSize items.
        /// </summary>
        public static IEnumerable<List<T>> ChunkItems<T>(this IEnumerable<T> items, int chunkSize)
        {
            if (items == null)
            {
                yield break;
            }

            if (chunkSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(chunkSize));
            }

            var chunk = new List<T>(chunkSize);
            foreach (var item in items)
            {
                chunk.Add(item);
                if (chunk.Count == chunkSize)
                {
                    yield return chunk;
                    chunk = new List<T>(chunkSize);
                }
            }

            if (chunk.Count > 0)
            {
                yield return chunk;
            }
        }

        /// <summary>
        /// The bytes buffer[offset .. offset+length) start with the ASCII prefix, compared as text
        /// with the given comparison (so OrdinalIgnoreCase ignores letter case).
        /// </summary>
        public static bool AsciiBytesStartsWith(this byte[] buffer, int offset, int length, byte[] prefix, StringComparison comparison)
        {
            if (buffer == null || prefix == null || length < prefix.Length || offset < 0 || offset + prefix.Length > buffer.Length)
            {
                return false;
            }

            var start = Encoding.ASCII.GetString(buffer, offset, prefix.Length);
            return string.Equals(start, Encoding.ASCII.GetString(prefix), comparison);
        }

        /// <summary>
        /// Throws the exception again keeping its original stack trace.
        /// </summary>
        public static void Rethrow(this Exception exception)
        {
            ExceptionDispatchInfo.Capture(exception).Throw();
        }

        /// <summary>
        /// Appends the text and a Windows line end ("\r\n") whatever system this runs on, so files
        /// and mails written here read the same everywhere.
        /// </summary>
        public static StringBuilder AppendWindowsEndOfLine(this StringBuilder builder, string text = null)
        {
            if (text != null)
            {
                builder.Append(text);
            }

            return builder.Append(WindowsEndOfLine);
        }

        /// <summary>
        /// The messages of the exception and of every inner one (aggregates flattened), each once, in
        /// order from outer to inner, joined with " ---> ".
        /// </summary>
        public static string GetFlattenedMessage(this Exception exception)
        {
            if (exception == null)
            {
                return string.Empty;
            }

            var messages = new List<string>();
            var pending = new Queue<Exception>();
            pending.Enqueue(exception);
            while (pending.Count > 0)
            {
                var current = pending.Dequeue();
                if (current is AggregateException aggregate)
                {
                    foreach (var inner in aggregate.Flatten().InnerExceptions)
                    {
                        pending.Enqueue(inner);
                    }

                    if (aggregate.InnerExceptions.Count > 0)
                    {
                        continue;
                    }
                }

                if (!string.IsNullOrEmpty(current.Message) && !messages.Contains(current.Message))
                {
                    messages.Add(current.Message);
                }

                if (current.InnerException != null && !(current is AggregateException))
                {
                    pending.Enqueue(current.InnerException);
                }
            }

            return string.Join(" ---> ", messages);
        }
    }
}
