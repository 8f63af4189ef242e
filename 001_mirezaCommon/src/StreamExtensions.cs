/*
 * Stream helpers. One copies a stream while overlapping each read with the previous asynchronous
 * write. The other writes a byte array as Base64 text in fixed-size blocks.
 */
using System;
using System.IO;

namespace mireza.Common
{
	public static class StreamExtensions
	{
		public static void CopyToEx(this Stream fromStream, Stream toStream, int bufferSize = 81920)
		{
			int bufferIndex = 0;
			// Two buffers alternate: the next read fills one while the other may still be written.
			// EndWrite completes each write before the next one starts, so a buffer is never
			// refilled while it is still being written.
			byte[][] buffers = new byte[][] { new byte[bufferSize], new byte[bufferSize] };
			IAsyncResult asyncResult = null;
			int bytesRead = fromStream.Read(buffers[0], 0, bufferSize);
			while (bytesRead > 0)
			{
				if (asyncResult != null)
				{
					toStream.EndWrite(asyncResult);
				}
				asyncResult = toStream.BeginWrite(buffers[bufferIndex], 0, bytesRead, null, null);
				bufferIndex = 1 - bufferIndex;
				bytesRead = fromStream.Read(buffers[bufferIndex], 0, bufferSize);
			}
			if (asyncResult != null)
			{
				toStream.EndWrite(asyncResult);
			}
			toStream.Flush();
		}

		public static void WriteBufferAsBase64(this Stream stream, byte[] buffer, System.Text.Encoding encoding)
		{
			int offset = 0;
			// 3072 is divisible by 3, so each full chunk encodes to 4096 Base64 characters without
			// padding, and the pieces join into one valid Base64 text. For example, a 7000-byte
			// buffer gives two full chunks and an 856-byte tail.
			while (offset <= buffer.Length - 3072)
			{
				byte[] chunk = new byte[3072];
				Buffer.BlockCopy(buffer, offset, chunk, 0, 3072);
				byte[] bytes = encoding.GetBytes(Convert.ToBase64String(chunk, 0, chunk.Length));
				stream.Write(bytes, 0, bytes.Length);
				offset = offset + 3072;
			}
			// The remaining 0 to 3071 bytes; only this last block can carry padding.
			int length = buffer.Length - offset;
			byte[] tail = new byte[length];
			ArrayExtensions.FastCopy(buffer, offset, tail, 0, length);
			byte[] tailBytes = encoding.GetBytes(Convert.ToBase64String(tail, 0, tail.Length));
			stream.Write(tailBytes, 0, tailBytes.Length);
		}
	}
}
