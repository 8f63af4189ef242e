using System;
using System.IO;

namespace mireza.Common
{
	public class StreamUtils
	{
		public StreamUtils()
		{
		}

		public static void CopyStreamToFixedSizeByteArray(Stream stream, ref byte[] content, int retryCount = 0)
		{
			if (content.IsNullOrEmpty<byte>())
			{
				throw new ArgumentException("content is null or empty");
			}
			while (true)
			{
				try
				{
					// The stream is writable and its buffer is publicly visible, so GetBuffer
					// returns the array being filled.
					using (MemoryStream memoryStream = new MemoryStream(content, 0, content.Length, true, true))
					{
						stream.CopyTo(memoryStream);
						content = memoryStream.GetBuffer();
					}
					break;
				}
				catch
				{
					// Retries up to 5 more attempts; the sixth failure is rethrown.
					retryCount++;
					if (retryCount > 5)
					{
						throw;
					}
				}
			}
		}
	}
}
