// Stand-in for the Dropbox.Api library: the tagged unions ("Is..."/"As...") that the API's
// results and errors are made of. A union holds its tag and, for some tags, a value.
namespace Dropbox.Api.Stone
{
    /// <summary>A union member that carries a value.</summary>
    public sealed class UnionValue<T>
    {
        public UnionValue(T value) { Value = value; }

        public T Value { get; }
    }

    /// <summary>Base of the stand-in's tagged unions.</summary>
    public abstract class Union
    {
        protected Union(string tag, object value = null)
        {
            Tag = tag;
            TagValue = value;
        }

        /// <summary>The union's tag, as the API writes it (".tag").</summary>
        public string Tag { get; }

        protected object TagValue { get; }

        protected bool Is(string tag) => Tag == tag;

        /// <summary>The value of the given tag, or null when the union holds another tag.</summary>
        protected UnionValue<T> As<T>(string tag) => Tag == tag ? new UnionValue<T>((T)TagValue) : null;

        public override string ToString() => TagValue == null ? Tag : Tag + "/" + TagValue;
    }

    /// <summary>A download: its result and its content.</summary>
    public interface IDownloadResponse<TResponse> : System.IDisposable
    {
        TResponse Response { get; }

        System.Threading.Tasks.Task<System.IO.Stream> GetContentAsStreamAsync();

        System.Threading.Tasks.Task<byte[]> GetContentAsByteArrayAsync();
    }
}
