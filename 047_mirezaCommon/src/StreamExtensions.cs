using System;
using System.Buffers;
using System.IO;


namespace mireza.Common
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Encodes in 3072-byte chunks. Because 3072 is a multiple of 3, no padding appears until
        /// the final chunk, so the output joins into one valid Base64 string. Reads from the
        /// current position but sizes the work by Length, so the stream is expected to be at 0.
        /// </summary>
        public static void WriteAsAsciiBase64(this Stream toStream, Stream fromStream)
        {
            long position = 0L;
            int encodedLength = 0;
            var encoded = new byte[EncodeBase.CalculateEncodedLength(3072)];
            var chunk = new byte[3072];
            for (; position <= fromStream.Length - 3072L; position += 3072L)
            {
                fromStream.FillBufferFromStream(chunk, 0);
                encodedLength = Base64.EncodeAsciiBytes(chunk, encoded);
                toStream.Write(encoded, 0, encodedLength);
            }

            // The remaining tail, from 0 to 3072 bytes. An exact multiple leaves an empty final
            // chunk.
            chunk = new byte[(int)fromStream.Length - position];
            fromStream.FillBufferFromStream(chunk, 0);
            encodedLength = Base64.EncodeAsciiBytes(chunk, encoded);
            toStream.Write(encoded, 0, encodedLength);
        }

        /// <summary>
        /// Keeps reading until the buffer is full from bufferPos or the stream ends. Returns the
        /// bytes read, which is fewer than requested only at end of stream.
        /// </summary>
        public static int FillBufferFromStream(this Stream stream, byte[] buffer, int bufferPos)
        {
            var totalRead = 0;
            int requested = buffer.Length - bufferPos;
            int remaining = requested;

            while (remaining > 0)
            {
                int read = stream.Read(buffer, bufferPos, remaining);
                if (read == 0)
                    return totalRead;
                bufferPos += read;
                totalRead += read;
                remaining = requested - totalRead;
            }
            return totalRead;
        }
        
        /// <summary>
        /// Double buffering lets the next read overlap the previous write. At most one write is in
        /// flight, and the buffers alternate so the one being written is never the one being
        /// filled.
        /// </summary>
        public static void CopyToEx(this Stream input, Stream output, int bufferSize = 81920) // 81920 bytes = 80 KiB
        {
            var bufferIndex = 0;
            var buffers = new[]
            {
                new byte[bufferSize],
                new byte[bufferSize],
            };

            var bufferReadResult = input.BeginRead(buffers[0], 0, buffers[0].Length, null, null);
            var bytesRead = new int[2];

            var loop = true;
            IAsyncResult bufferWriteResult = null;
            while (loop)
            {
                bufferReadResult.AsyncWaitHandle.WaitOne();

                // This means that the asynchronous operation has completed.
                bytesRead[bufferIndex] = input.EndRead(bufferReadResult);

                if (bytesRead[bufferIndex] == 0)
                {
                    loop = false;
                    continue;
                }

                // We need to wait until the previous BeginWrite has finished before beginning a new one.
                if (bufferWriteResult != null)
                {
                    bufferWriteResult.AsyncWaitHandle.WaitOne();
                    output.EndWrite(bufferWriteResult); // We want to catch any exceptions that may have occurred.
                }

                // Write the bytes we read in BeginRead to the outputStream asynchronously.
                bufferWriteResult = output.BeginWrite(buffers[bufferIndex], 0, bytesRead[bufferIndex], null, null);

                // Before we loop, we need to switch buffers.
                bufferIndex = bufferIndex == 0 ? 1 : 0;

                // Begin asynchronously reading the next chunk.
                bufferReadResult = input.BeginRead(buffers[bufferIndex], 0, buffers[bufferIndex].Length, null, null);
            }

            // We need to wait until the last BeginWrite has finished before we can return.
            if (bufferWriteResult != null)
            {
                bufferWriteResult.AsyncWaitHandle.WaitOne();
                output.EndWrite(bufferWriteResult); // We want to catch any exceptions that may have occurred.
            }

            output.Flush();
        }

        /// <summary>
        /// A MemoryStream input is copied out whole, regardless of its position. Other streams are
        /// rewound first, so they must be seekable.
        /// </summary>
        public static byte[] CopyAsByteArray(this Stream input, bool trustLength = false)
        {
            var handshakeBuffer = input as MemoryStream;
            if (handshakeBuffer != null)
            {
                return handshakeBuffer.ToArray();
            }

            // With trustLength, the output is a fixed-size stream over an array of exactly Length
            // bytes, and a longer stream throws on copy.
            var buffer = new byte[trustLength ? input.Length : 0];
            using (var outputStream = trustLength ? new MemoryStream(buffer) : new MemoryStream())
            {
                handshakeBuffer = outputStream;
                input.Seek(0, SeekOrigin.Begin);
                input.CopyTo(handshakeBuffer);
                return trustLength ? buffer : handshakeBuffer.ToArray();
            }
        }
    }
}
