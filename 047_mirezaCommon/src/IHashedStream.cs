/*
 * Pairs a stream with two hash strings, labelled source and destination.
 */
using System.IO;

namespace mireza.Common
{
    public interface IHashedStream
    {
        Stream Stream { get; }
        string SourceHash { get; }
        string DestinationHash { get; }
    }
}
