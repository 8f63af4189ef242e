/*
 * Turns integer ids into strings stored in an embedded manifest resource. GetString tries a
 * concurrent cache first, then Resolve takes a lock, opens the resource on first use, reads its
 * key header and derives a stream key, seeks to an offset computed from the id, and reads the
 * entry's length header and payload. Outside the lock the payload is XORed with a generated
 * keystream, optionally with the assembly's public key token, optionally decompressed, and turned
 * into a string. Non-transient results are interned and cached, and ResourceStreamReader supplies
 * the little-endian reads.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class EmbeddedStringResolver
{
	private static int mode;

	private static byte[] tokenKey;

	private static ResourceStreamReader reader;

	private static int counter;

	private static LoadFlags flags;

	/// <summary>
	/// Maps ids to resolved strings; it is also the lock object for the reader, the key fields and
	/// the stream position, so one thread's seek and reads cannot interleave with another's.
	/// </summary>
	private static ConcurrentDictionary<int, string> cache;

	/// <summary>
	/// Derived once, when the reader is opened; it seeds later lookups and unmasks per-entry key
	/// bytes.
	/// </summary>
	private static int streamKey;

	private static byte[] sharedKey;

	/// <summary>
	/// Consulted only when sharedKey is null: -1 means each entry stores its own key length, any
	/// other value is the fixed length for every entry.
	/// </summary>
	private static short sharedKeyLength;

	[MethodImpl(MethodImplOptions.NoInlining)]
	static EmbeddedStringResolver()
	{
		int baseValue = 110973316;
		int offset = baseValue + 108789579;
		cache = new ConcurrentDictionary<int, string>();
		counter += -~~-(-~~-(-~~((baseValue ^ -37660747) - offset)));
		flags |= LoadFlags.Enabled;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string GetString(int id)
	{
		if (cache.TryGetValue(id, out var value))
		{
			return value;
		}
		return Resolve(id, intern: true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string Resolve(int id, bool intern)
	{
		int seed = -1592162977;
		int delta = -2130266979 - seed;
		string value;
		byte[] keyBytes;
		byte[] data;
		byte[] currentTokenKey;
		int length;
		int header;
		int modeSnapshot;
		int expectedMode;
		int check;
		// Repeats only when an entry redirects to another id that is not cached yet; each pass
		// seeks again under the lock.
		while (true)
		{
			lock (cache)
			{
				int key;
				// Only the first lookup, or the first after a release, opens the resource and
				// reads its header; otherwise the stored streamKey is reused.
				if (reader == null)
				{
					Assembly executingAssembly = Assembly.GetExecutingAssembly();
					mode |= 1054619741 + seed ^ delta;
					StringBuilder nameBuilder = new StringBuilder();
					int chunk = (seed ^ -1923345433) - delta;
					nameBuilder.Append((char)(byte)chunk).Append((char)(byte)(chunk >> 8)).Append((char)(byte)(chunk >> 24))
						.Append((char)(byte)(chunk >> 16));
					chunk = -241775276 - seed + delta;
					nameBuilder.Append((char)(byte)chunk).Append((char)(byte)(chunk >> 24)).Append((char)(byte)(chunk >> 16))
						.Append((char)(byte)(chunk >> 8));
					chunk = 49;
					nameBuilder.Append((char)(byte)chunk);
					Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(nameBuilder.ToString());
					reader = new ResourceStreamReader(manifestResourceStream);
					// A zero first header value means a second value gives sharedKeyLength; a
					// nonzero value is the byte count of one key shared by all entries.
					short keyLength = (short)(reader.ReadInt16() ^ (short)~-(-~~-~-~(seed + 1054073376 - delta)));
					if (keyLength == 0)
					{
						sharedKeyLength = (short)(reader.ReadInt16() ^ (short)(-~-~-~~-~(-1054046290 - seed + delta)));
					}
					else
					{
						sharedKey = reader.ReadBytes(keyLength);
					}
					// A missing token is stored as null and later decides, together with mode,
					// whether the token pass runs.
					tokenKey = GetPublicKeyToken(GetAssemblyName(executingAssembly));
					key = counter;
					counter = 0;
					key ^= (1405779284 ^ seed) - delta;
					int mixed = 1527441004 + seed + delta ^ key;
					int accumulator = mixed * (2129968844 ^ seed ^ delta) % (-2102525302 - seed - delta);
					int step = seed + 2130267096 + delta;
					// accumulator is mixed with every value the iterator yields, and the result is
					// added into the key.
					IEnumeratorOf<int> enumerator = ((IEnumerableOf<int>)new Sequences.NestedIterator(-1054058977 - seed | delta)
					{
						sourceValue = accumulator
					}).GetEnumerator();
					try
					{
						while (enumerator.MoveNext())
						{
							int item = enumerator.Current();
							accumulator ^= item - step;
							step -= accumulator + 3 >> 8;
						}
					}
					finally
					{
						if (enumerator != null)
						{
							enumerator.Dispose();
						}
					}
					key ^= (1053704365 + seed ^ delta) + -~-~-~~-~(-2130267284 - seed - delta);
					key ^= -~~-~-~-~((seed ^ -1509907877) + delta);
					key = accumulator + key;
					mode = mode & (1898730923 - seed ^ delta) ^ (seed ^ -2129957351) + delta;
					streamKey = key;
					if ((flags & LoadFlags.Enabled) == 0)
					{
						mode = (2129944487 ^ seed) - delta;
					}
				}
				else
				{
					key = streamKey;
				}
				// This mode value makes every lookup return the same fixed three-character string.
				if (mode == (-2130245149 - seed ^ delta))
				{
					return new string(new char[3]
					{
						(char)(seed + 1054059063 - delta),
						'0',
						(char)(-1054058887 - seed + delta)
					});
				}
				int position = id ^ (2006278411 ^ seed ^ delta) ^ key;
				position ^= -38880285 - seed - delta;
				reader.GetStream().Position = position;
				if (sharedKey != null)
				{
					keyBytes = sharedKey;
				}
				else
				{
					short entryKeyLength;
					if (sharedKeyLength == -1)
					{
						entryKeyLength = (short)(reader.ReadInt16() ^ (seed ^ -2129984799) + delta ^ position);
					}
					else
					{
						entryKeyLength = sharedKeyLength;
					}
					if (entryKeyLength == 0)
					{
						keyBytes = null;
					}
					else
					{
						keyBytes = reader.ReadBytes(entryKeyLength);
						// Each key byte is XORed with one byte of streamKey taken low byte first,
						// byte i using bits (i mod 4)*8, so index 5 uses bits 8 to 15.
						for (int i = 0; i != keyBytes.Length; i++)
						{
							keyBytes[i] ^= (byte)(streamKey >> ((i & 3) << 3));
						}
					}
				}
				length = reader.ReadInt32() ^ position ^ ~-(-~~-~-(-~~(seed + -1048763584 ^ delta))) ^ key;
				// A redirect entry: four bytes, taken in the order 2, 0, 3, 1 from low to high,
				// combined with key give the id to look up instead.
				if (length == (seed ^ -2129963617 | delta))
				{
					byte[] redirect = reader.ReadBytes(4);
					id = seed + -2124930500 - delta ^ key;
					id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
					if (cache.TryGetValue(id, out value))
					{
						return value;
					}
					continue;
				}
				// Everything needed after the lock is copied into locals so the decoding below can
				// run unlocked.
				modeSnapshot = mode;
				expectedMode = -1052451161 - seed + delta;
				header = length;
				check = modeSnapshot - 12;
				// The low bits of the header give the payload size; the higher bits hold the flags
				// tested after the lock.
				length &= seed ^ 1896568222 ^ delta;
				data = reader.ReadBytes(length);
				currentTokenKey = tokenKey;
			}
			break;
		}
		bool singleByte = (header & 1093424673 - seed + delta) != 0;
		bool compressed = (header & (-19682849 + seed ^ delta)) != 0;
		bool transient = (header & (-519350883 ^ seed) + delta) != 0;
		byte seedByte = keyBytes[1];
		int dataLength = data.Length;
		byte previous = (byte)(dataLength + 11 ^ 7 + seedByte);
		// keyBytes[0], [1] and [2] and the payload length seed the generator and the chaining
		// byte.
		uint state = (keyBytes[0] | (uint)keyBytes[2] << 8) + ((uint)previous << 3);
		ushort pending = 0;
		// The generator steps on each even index, and its upper 16 bits serve that index with
		// their low byte and the next with their high byte; each output also mixes in the previous
		// encoded byte, so bytes must be processed in order.
		for (int index = 0; index < dataLength; index++)
		{
			if ((index & 1) == 0)
			{
				state = state * (uint)(-2130185694 - seed ^ delta) + (uint)((-2128549158 ^ seed) + delta);
				pending = (ushort)(state >> 16);
			}
			byte streamByte = (byte)pending;
			pending >>= 8;
			byte current = data[index];
			data[index] = (byte)(current ^ seedByte ^ 3 + previous ^ streamByte);
			previous = current;
		}
		// Runs when exactly one holds: a token exists, or mode differs from expectedMode. Byte j
		// is XORed with token byte j mod 8 rotated left by 3, so 0x81 becomes 0x0C.
		if ((currentTokenKey != null) != (modeSnapshot != expectedMode))
		{
			for (int j = 0; j < length; j++)
			{
				byte b = currentTokenKey[7 & j];
				b = (byte)((b << 3) | (b >> 5));
				data[j] = (byte)(data[j] ^ b);
			}
		}
		int outputLength;
		byte[] output;
		if (!compressed)
		{
			outputLength = length;
			output = data;
		}
		else
		{
			// A compressed payload starts with the output size in byte order 2, 3, 0, 1 from low
			// to high; compressed data begins at offset 4.
			outputLength = data[2] | (data[0] << 16) | (data[3] << 8) | (data[1] << 24);
			output = new byte[outputLength];
			Decompress(data, 4, output);
		}
		// One-byte entries widen each byte to a char; otherwise byte pairs form little-endian
		// UTF-16 units, so 0x41,0x00 gives 'A'.
		if (singleByte && check == expectedMode - 12)
		{
			char[] chars = new char[outputLength];
			for (int k = 0; k < outputLength; k++)
			{
				chars[k] = (char)output[k];
			}
			value = new string(chars);
		}
		else
		{
			char[] chars = new char[outputLength / 2];
			int byteIndex = 0;
			int charIndex = 0;
			while (byteIndex < outputLength)
			{
				chars[charIndex++] = (char)(output[byteIndex] | (output[byteIndex + 1] << 8));
				byteIndex += 2;
			}
			value = new string(chars);
		}
		check += seed + 1054059102 - delta + (check & 3) << 5;
		// When check does not match the same expression applied to expectedMode - 12, the string
		// is replaced by a number formatted from the length, id and check.
		if (check != expectedMode - 12 + ((-2130266976 - seed ^ delta) + (expectedMode - 12 & 3) << 5))
		{
			int number = length + id ^ (seed ^ -2126995867) + delta ^ check & -2130265686 - seed - delta;
			StringBuilder formatBuilder = new StringBuilder();
			int formatChar = 2130267067 + seed + delta;
			formatBuilder.Append((char)(byte)formatChar);
			value = number.ToString(formatBuilder.ToString());
		}
		if (!transient & intern)
		{
			value = string.Intern(value);
			cache[id] = value;
			// When the cache reaches this count the reader and key bytes are released under the
			// lock; the null check keeps a second thread from releasing twice.
			if (cache.Count == -2130265867 - seed - delta)
			{
				lock (cache)
				{
					if (reader != null)
					{
						reader.Release();
						reader = null;
						sharedKey = null;
						tokenKey = null;
					}
				}
			}
		}
		return value;
	}

	/// <summary>
	/// Falls back to parsing FullName if GetName throws.
	/// </summary>
	private static AssemblyName GetAssemblyName(Assembly assembly)
	{
		try
		{
			return assembly.GetName();
		}
		catch
		{
			return new AssemblyName(assembly.FullName);
		}
	}

	/// <summary>
	/// An empty token becomes null, so callers need test only for null.
	/// </summary>
	private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
	{
		byte[] array = assemblyName.GetPublicKeyToken();
		if (array != null && array.Length == 0)
		{
			array = null;
		}
		return array;
	}

	/// <summary>
	/// Each control byte supplies eight flags, lowest bit first; a set flag means a two-byte
	/// back-reference and a clear one a literal byte. Count is the first byte's top six bits plus
	/// 3, and distance is the low ten bits of both bytes, so 0x0C,0x05 copies 6 bytes from 5 back.
	/// Copying byte by byte lets a run overlap its own output, and decoding stops if a distance
	/// points before the start.
	/// </summary>
	private static void Decompress(byte[] source, int sourceIndex, byte[] destination)
	{
		int outputIndex = 0;
		int mask = 128;
		int control = 0;
		int outputLength = destination.Length;
		while (outputIndex < outputLength)
		{
			if ((mask <<= 1) == 256)
			{
				mask = 1;
				control = source[sourceIndex++];
			}
			if ((control & mask) != 0)
			{
				int count = (source[sourceIndex] >> 2) + 3;
				int distance = ((int)source[sourceIndex] << 8 | source[sourceIndex + 1]) & 0x3FF;
				sourceIndex += 2;
				int copyIndex = outputIndex - distance;
				if (copyIndex < 0)
				{
					break;
				}
				while ((count = count - 1) >= 0 && outputIndex < outputLength)
				{
					destination[outputIndex++] = destination[copyIndex++];
				}
			}
			else
			{
				destination[outputIndex++] = source[sourceIndex++];
			}
		}
	}

	private sealed class ResourceStreamReader
	{
		private Stream stream;

		private byte[] buffer;

		public ResourceStreamReader(Stream stream)
		{
			this.stream = stream;
			buffer = new byte[4];
		}

		public Stream GetStream()
		{
			return stream;
		}

		public short ReadInt16()
		{
			Fill(2);
			return (short)(buffer[0] | (buffer[1] << 8));
		}

		public int ReadInt32()
		{
			Fill(4);
			return buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24);
		}

		private static void ThrowEndOfStream()
		{
			throw new EndOfStreamException();
		}

		/// <summary>
		/// Loops until count bytes fill the four-byte buffer, throwing EndOfStreamException if the
		/// stream ends first.
		/// </summary>
		private void Fill(int count)
		{
			int num = 0;
			int num2 = 0;
			if (count == 1)
			{
				num2 = stream.ReadByte();
				if (num2 == -1)
				{
					ThrowEndOfStream();
				}
				buffer[0] = (byte)num2;
				return;
			}
			do
			{
				num2 = stream.Read(buffer, num, count - num);
				if (num2 == 0)
				{
					ThrowEndOfStream();
				}
				num += num2;
			}
			while (num < count);
		}

		public void Release()
		{
			Stream current = stream;
			stream = null;
			if (current != null)
			{
				current.Close();
			}
			buffer = null;
		}

		/// <summary>
		/// A stream that ends early is not an error here: the array is shortened to the bytes
		/// actually read.
		/// </summary>
		public byte[] ReadBytes(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] array = new byte[count];
			int num = 0;
			do
			{
				int num2 = stream.Read(array, num, count);
				if (num2 == 0)
				{
					break;
				}
				num += num2;
				count -= num2;
			}
			while (count > 0);
			if (num != array.Length)
			{
				byte[] array2 = new byte[num];
				Buffer.BlockCopy(array, 0, array2, 0, num);
				array = array2;
			}
			return array;
		}
	}
}
