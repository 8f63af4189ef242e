/*
 * Wraps a GetSourceStreamDelegate and exposes it through Stream. Dispose is empty, so disposing
 * releases nothing.
 */
using System.IO;
using System;

namespace mireza.Migration.Core
{
    /// <summary>
    /// A Disposable Source Stream
    /// </summary>
    public class SourceStream : IDisposableSourceStream, IDisposable
    {
        readonly GetSourceStreamDelegate stream;
        public SourceStream(GetSourceStreamDelegate stream)
        {
            this.stream = stream;
        }

        public void Dispose()
        {
        }

        public GetSourceStreamDelegate Stream => stream;
    }
}
