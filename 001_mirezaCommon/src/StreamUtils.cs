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
			long start = stream.CanSeek ? stream.Position : 0;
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
					// Retries up to 5 more attempts; the sixth failure is rethrown. A retry starts
					// again from where the copy began, so a stream that cannot be rewound is not
					// retried: its remaining bytes would land over the start of the array.
					retryCount++;
					if (retryCount > 5 || !stream.CanSeek)
					{
						throw;
					}
					stream.Position = start;
				}
			}
		}
	}
}
