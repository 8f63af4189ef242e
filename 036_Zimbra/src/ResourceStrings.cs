using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class ResourceStrings
{
	/// <summary>
	/// The static constructor sets the Initialized flag that GetStringCore checks on first open.
	/// Without it, state is forced to another value at that point and later lookups change. It also
	/// adds to keyAdjust, which the first open uses once.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static ResourceStrings()
	{
		int seedA = -75915442;
		int seedB = seedA ^ -957205092;
		cache = new ConcurrentDictionary<int, string>();
		options |= ResourceOptions.Initialized;
		keyAdjust += -((seedA + -2071146018) ^ seedB);
	}

	/// <summary>
	/// Cached ids return without taking the lock. A miss decodes the entry and may cache it.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string GetString(int id)
	{
		if (cache.TryGetValue(id, out string text))
		{
			return text;
		}
		return GetStringCore(id, true);
	}

	/// <summary>
	/// Reads one entry from the shared resource stream under the lock, then decodes it outside the
	/// lock. The loop runs again only when the entry redirects to another id.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string GetStringCore(int id, bool cacheResult)
	{
		int seedA = -73182904;
		int seedB = seedA + -1828682807;
		string text;
		byte[] entryKey;
		byte[] data;
		byte[] tokenKey;
		int header;
		int flags;
		int currentState;
		int expectedState;
		bool redirected = false;
		while (true)
		{
			// After a redirect, another thread may already have cached the target id, so the cache
			// is checked before seeking again.
			if (redirected && cache.TryGetValue(id, out text))
			{
				return text;
			}
			// The reader's position is set per call, so the seek and the reads that follow must
			// happen under the same lock.
			lock (cache)
			{
				int activeKey;
				// Only the first lookup, or the first after the stream is released, opens the
				// resource and derives the key. Other lookups reuse key.
				if (reader == null)
				{
					Assembly executingAssembly = Assembly.GetExecutingAssembly();
					state |= (seedA ^ 1964979931) - seedB;
					StringBuilder stringBuilder = new StringBuilder();
					int nameChars = -833180292 - seedA + seedB;
					stringBuilder.Append((char)(byte)(nameChars >> 8));
					stringBuilder.Append((char)(byte)nameChars);
					stringBuilder.Append((char)(byte)(nameChars >> 24));
					stringBuilder.Append((char)(byte)(nameChars >> 16));
					nameChars = seedA ^ 392869438 ^ seedB;
					stringBuilder.Append((char)(byte)(nameChars >> 16));
					stringBuilder.Append((char)(byte)nameChars);
					stringBuilder.Append((char)(byte)(nameChars >> 24));
					stringBuilder.Append((char)(byte)(nameChars >> 8));
					nameChars = -1270494871 - seedA + seedB;
					stringBuilder.Append((char)(byte)(nameChars >> 16));
					stringBuilder.Append((char)(byte)(nameChars >> 24));
					stringBuilder.Append((char)(byte)(nameChars >> 8));
					stringBuilder.Append((char)(byte)nameChars);
					nameChars = seedA ^ 1962997024 ^ seedB;
					stringBuilder.Append((char)(byte)(nameChars >> 8));
					stringBuilder.Append((char)(byte)nameChars);
					Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(stringBuilder.ToString());
					reader = new ResourceReader(manifestResourceStream);
					// A nonzero length means one key shared by all entries. Zero means per-entry
					// keys, and keyLength is read next; -1 there means each entry stores its own
					// key length.
					short sharedKeyLength = (short)(reader.ReadInt16() ^ (short)(1 - (seedA + 1975066222 + seedB)));
					if (sharedKeyLength == 0)
					{
						keyLength = (short)(reader.ReadInt16() ^ (short)(2 - (1962968342 ^ seedA ^ seedB)));
					}
					else
					{
						sharedKey = reader.ReadBytes(sharedKeyLength);
					}
					AssemblyName assemblyName = GetAssemblyName(executingAssembly);
					publicKeyToken = GetPublicKeyToken(assemblyName);
					// keyAdjust is consumed and reset to zero, so it affects only this first
					// derivation.
					activeKey = keyAdjust;
					keyAdjust = 0;
					activeKey ^= seedA + -482806838 - seedB;
					// The integrity token is folded into the key, so a different token gives
					// different entry positions and bytes.
					long verificationToken = AssemblyIntegrity.GetVerificationToken();
					activeKey ^= (int)verificationToken;
					activeKey ^= (-602304600 - seedA) ^ seedB;
					int mixed = (((-1860820654 ^ seedA) - seedB) ^ activeKey) * ((-1828687756 + seedA) ^ seedB) % (1856424484 - seedA + seedB);
					int step = (seedA ^ 1962968270) - seedB;
					IItemSource<int> sequence = new Sequences.TransformEnumerator(1828682805 - seedA + seedB) { Input = mixed };
					ITypedEnumerator<int> enumerator = sequence.GetEnumerator();
					try
					{
						while (enumerator.MoveNext())
						{
							mixed ^= enumerator.Current() - step;
							step -= (mixed + 3) >> 8;
						}
					}
					finally
					{
						// The finally block rewinds the enumerator even if MoveNext throws.
						if (enumerator != null)
						{
							enumerator.Rewind();
						}
					}
					activeKey ^= (1963617643 ^ seedA ^ seedB) + (1 - (1828682502 - seedA + seedB));
					activeKey ^= -(((seedA + 218634035) ^ seedB) + 2);
					activeKey = mixed + activeKey;
					state = (state & ((2063563561 ^ seedA) + seedB)) ^ (seedA + -1828676019 - seedB);
					key = activeKey;
					if ((options & ResourceOptions.Initialized) == 0)
					{
						state = -1828638845 + seedA - seedB;
					}
				}
				else
				{
					activeKey = key;
				}
				if (state == 1828726769 - seedA + seedB)
				{
					char[] placeholder = new char[3];
					placeholder[0] = (char)(seedA + -1828682719 - seedB);
					placeholder[1] = '0';
					placeholder[2] = (char)((-1975048559 - seedA) ^ seedB);
					return new string(placeholder);
				}
				// The seek position is derived from id and the active key. A different key seeks
				// somewhere else in the stream.
				int position = id ^ (seedA + -1506097207 - seedB) ^ activeKey;
				position ^= (seedA ^ 1064057069) + seedB;
				reader.GetStream().Position = position;
				if (sharedKey != null)
				{
					entryKey = sharedKey;
				}
				else
				{
					short entryKeyLength;
					if (keyLength == -1)
					{
						entryKeyLength = (short)(reader.ReadInt16() ^ (-1975018888 - seedA - seedB) ^ position);
					}
					else
					{
						entryKeyLength = keyLength;
					}
					if (entryKeyLength == 0)
					{
						entryKey = null;
					}
					else
					{
						entryKey = reader.ReadBytes(entryKeyLength);
						// Each key byte is XORed with one byte of key, cycling low to high. For
						// example, i=5 uses bits 8–15.
						for (int i = 0; i != entryKey.Length; i++)
						{
							entryKey[i] ^= (byte)(key >> ((i & 3) << 3));
						}
					}
				}
				header = reader.ReadInt32() ^ position ^ (1 - ((seedA ^ -175349323) + seedB)) ^ activeKey;
				// This header marks a redirect. The next four bytes, read in the order 2,3,0,1,
				// give another id, and the loop starts again.
				if (header == -1828682809 + seedA - seedB)
				{
					byte[] redirect = reader.ReadBytes(4);
					id = ((seedA ^ 791311786) + seedB) ^ activeKey;
					id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
					redirected = true;
					continue;
				}
				expectedState = -1827074993 + seedA - seedB;
				currentState = state;
				flags = header;
				// The masked header is the payload length. The full value is kept in flags for the
				// ascii, compressed and skip-cache bits.
				header &= (seedA ^ 2063563686) + seedB;
				data = reader.ReadBytes(header);
				tokenKey = publicKeyToken;
			}
			break;
		}
		int version = currentState - 12;
		bool isAscii = (flags & ((seedA + -1291811895) ^ seedB)) != 0;
		bool isCompressed = (flags & ((seedA ^ 889226329) - seedB)) != 0;
		bool skipCache = (flags & (-172435033 + seedA + seedB)) != 0;
		// entryKey[0], [1] and [2] are read, so entries need a key of at least three bytes.
		byte keyByte = entryKey[1];
		int length = data.Length;
		byte previous = (byte)((11 + length) ^ (keyByte + 7));
		uint generator = (entryKey[0] | (uint)entryKey[2] << 8) + ((uint)previous << 3);
		ushort mask = 0;
		int index = 0;
		// Each generator step yields 16 bits that serve two bytes: the low byte at even indexes,
		// the high byte at odd ones. Each output byte also depends on the previous encrypted byte.
		while (index < length)
		{
			if ((index & 1) == 0)
			{
				generator = generator * (uint)((-1975261132 - seedA) ^ seedB) + (uint)(seedA + -1826151796 - seedB);
				mask = (ushort)(generator >> 16);
			}
			byte low = (byte)mask;
			mask = (ushort)(mask >> 8);
			byte current = data[index];
			data[index] = (byte)(keyByte ^ current ^ (3 + previous) ^ low);
			index++;
			previous = current;
		}
		// The public key token layer is removed only when the presence of the token agrees with
		// the state check.
		if ((tokenKey != null) == (currentState == expectedState))
		{
			for (int j = 0; j < header; j++)
			{
				byte tokenByte = tokenKey[j & 7];
				// Rotates left by 3, e.g. 0x81 becomes 0x0C.
				tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
				data[j] ^= tokenByte;
			}
		}
		int decodedLength;
		byte[] decoded;
		if (isCompressed)
		{
			// A compressed payload starts with its decoded length in byte order 2,0,3,1.
			// Decompression starts after those four bytes.
			decodedLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
			decoded = new byte[decodedLength];
			Decompress(data, 4, decoded);
		}
		else
		{
			decodedLength = header;
			decoded = data;
		}
		// Single-byte characters are used only when the state version matches. Otherwise the bytes
		// are read as UTF-16.
		if (isAscii && version == expectedState - 12)
		{
			char[] chars = new char[decodedLength];
			for (int k = 0; k < decodedLength; k++)
			{
				chars[k] = (char)decoded[k];
			}
			text = new string(chars);
		}
		else
		{
			text = Encoding.Unicode.GetString(decoded, 0, decoded.Length);
		}
		version += ((seedA ^ -1962968538) + seedB + (3 & version)) << 5;
		if (version != expectedState - 12 + ((-1828682680 + seedA - seedB + ((expectedState - 12) & 3)) << 5))
		{
			int number = (header + id) ^ ((-1974406991 - seedA) ^ seedB) ^ (version & (seedA + 1975049908 + seedB));
			StringBuilder format = new StringBuilder();
			int formatChar = (seedA ^ 1962968097) - seedB;
			format.Append((char)(byte)formatChar);
			text = number.ToString(format.ToString());
		}
		// Entries flagged to skip caching, and calls with cacheResult false, are returned without
		// being stored. Stored strings are interned.
		if (!skipCache && cacheResult)
		{
			text = string.Intern(text);
			cache[id] = text;
			// Once the cache holds a fixed count, the stream and keys are released. A later miss
			// finds reader null and opens the resource again.
			if (cache.Count == 1828683198 - seedA + seedB)
			{
				lock (cache)
				{
					if (reader != null)
					{
						reader.CloseStream();
						reader = null;
						sharedKey = null;
						publicKeyToken = null;
					}
				}
			}
		}
		return text;
	}

	private static AssemblyName GetAssemblyName(Assembly assembly)
	{
		AssemblyName result;
		try
		{
			result = assembly.GetName();
		}
		catch
		{
			result = new AssemblyName(assembly.FullName);
		}
		return result;
	}

	private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
	{
		byte[] token = assemblyName.GetPublicKeyToken();
		// An empty token is treated the same as no token.
		if (token != null && token.Length == 0)
		{
			token = null;
		}
		return token;
	}

	/// <summary>
	/// Control bytes supply one bit per item. A set bit means a two-byte back-reference: count is
	/// the top 6 bits + 3 (3..66) and distance is the low 10 bits. For example, 0x14 0x05 copies 8
	/// bytes from 5 back. A clear bit means one literal byte. A reference before the start stops
	/// decoding and leaves the rest zero.
	/// </summary>
	private static void Decompress(byte[] source, int offset, byte[] target)
	{
		int written = 0;
		int control = 0;
		int bit = 128;
		int length = target.Length;
		while (written < length)
		{
			if ((bit <<= 1) == 256)
			{
				bit = 1;
				control = source[offset++];
			}
			if ((control & bit) != 0)
			{
				int count = (source[offset] >> 2) + 3;
				int distance = (source[offset] << 8 | source[offset + 1]) & 1023;
				offset += 2;
				int from = written - distance;
				if (from < 0)
				{
					return;
				}
				while (--count >= 0 && written < length)
				{
					target[written++] = target[from++];
				}
			}
			else
			{
				target[written++] = source[offset++];
			}
		}
	}

	private static ConcurrentDictionary<int, string> cache;

	private static ResourceReader reader;

	private static byte[] sharedKey;

	private static ResourceOptions options;

	private static int state;

	private static byte[] publicKeyToken;

	private static int keyAdjust;

	private static int key;

	private static short keyLength;

	private sealed class ResourceReader
	{
		internal ResourceReader(Stream stream)
		{
			this.stream = stream;
			this.buffer = new byte[4];
		}

		internal Stream GetStream()
		{
			return this.stream;
		}

		internal short ReadInt16()
		{
			this.Fill(2);
			return (short)(this.buffer[0] | (this.buffer[1] << 8));
		}

		internal int ReadInt32()
		{
			this.Fill(4);
			return this.buffer[0] | (this.buffer[1] << 8) | (this.buffer[2] << 16) | (this.buffer[3] << 24);
		}

		private static void ThrowEndOfStream()
		{
			throw new EndOfStreamException();
		}

		/// <summary>
		/// Fill reads exactly count bytes into buffer and throws EndOfStreamException if the stream
		/// ends first.
		/// </summary>
		private void Fill(int count)
		{
			int offset = 0;
			if (count == 1)
			{
				int value = this.stream.ReadByte();
				if (value == -1)
				{
					ResourceReader.ThrowEndOfStream();
				}
				this.buffer[0] = (byte)value;
				return;
			}
			do
			{
				int read = this.stream.Read(this.buffer, offset, count - offset);
				if (read == 0)
				{
					ResourceReader.ThrowEndOfStream();
				}
				offset += read;
			}
			while (offset < count);
		}

		internal void CloseStream()
		{
			Stream current = this.stream;
			this.stream = null;
			if (current != null)
			{
				current.Close();
			}
			this.buffer = null;
		}

		/// <summary>
		/// At end of stream ReadBytes returns a shorter array instead of throwing.
		/// </summary>
		internal byte[] ReadBytes(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] array = new byte[count];
			int offset = 0;
			do
			{
				int read = this.stream.Read(array, offset, count);
				if (read == 0)
				{
					break;
				}
				offset += read;
				count -= read;
			}
			while (count > 0);
			if (offset != array.Length)
			{
				byte[] trimmed = new byte[offset];
				Buffer.BlockCopy(array, 0, trimmed, 0, offset);
				array = trimmed;
			}
			return array;
		}

		private Stream stream;

		private byte[] buffer;
	}
}
