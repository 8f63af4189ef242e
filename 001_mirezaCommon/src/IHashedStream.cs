/*
 * A stream paired with source and destination hash strings.
 */
using System.IO;

namespace mireza.Common {
  public interface IHashedStream {
    Stream Stream { get; }
    string SourceHash { get; }
    string DestinationHash { get; }
  }
}
