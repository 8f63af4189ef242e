using System;
using System.IO;

namespace mireza.Common
{
	public static class StreamExtensions
	{
		/// <summary>
		/// Double-buffered copy: the next chunk is read while the previous write is still in
		/// flight.
		/// </summary>
		public static void CopyToEx(this Stream fromStream, Stream toStream, int bufferSize = 81920)
		{
			int num = 0;
			byte[][] numArray = new byte[][] { new byte[bufferSize], new byte[bufferSize] };
			IAsyncResult asyncResult = null;
			int num1 = fromStream.Read(numArray[0], 0, bufferSize);
			while (num1 > 0)
			{
				if (asyncResult != null)
				{
					// Ends the pending write before starting a new one, so at most one write is
					// outstanding. The buffer about to be refilled is then no longer in use.
					toStream.EndWrite(asyncResult);
				}
				asyncResult = toStream.BeginWrite(numArray[num], 0, num1, null, null);
				// Swaps buffers only after BeginWrite, so the next Read never overwrites data
				// still being written.
				num = 1 - num;
				num1 = fromStream.Read(numArray[num], 0, bufferSize);
			}
			if (asyncResult != null)
			{
				toStream.EndWrite(asyncResult);
			}
			toStream.Flush();
		}

		public static void WriteBufferAsBase64(this Stream stream, byte[] buffer, System.Text.Encoding encoding)
		{
			int num = 0;
			// 3072 is a multiple of 3, so each full chunk encodes to exactly 4096 characters with
			// no padding, and chunks join into one valid Base64 text.
			while (num <= (int)buffer.Length - 3072)
			{
				byte[] numArray = new byte[3072];
				Buffer.BlockCopy(buffer, num, numArray, 0, 3072);
				byte[] bytes = encoding.GetBytes(Convert.ToBase64String(numArray, 0, (int)numArray.Length));
				stream.Write(bytes, 0, (int)bytes.Length);
				num = num + 3072;
			}
			// The tail is 0 to 3071 bytes. An empty tail writes an empty string, and only the tail
			// can carry padding.
			int length = (int)buffer.Length - num;
			byte[] numArray1 = new byte[length];
			ArrayExtensions.FastCopy(buffer, num, numArray1, 0, length);
			byte[] numArray2 = encoding.GetBytes(Convert.ToBase64String(numArray1, 0, (int)numArray1.Length));
			stream.Write(numArray2, 0, (int)numArray2.Length);
		}
	}
}
