/*
 * Maps integer ids to strings stored in an embedded manifest resource, caching results in a
 * StringCache behind a lock. The static constructor inspects the calling stack frame and folds the
 * outcome into keyOffset and callerKind. The first Decrypt call opens the resource, reads the key
 * settings, combines keyOffset with other values into streamKey, and sets state. Each lookup seeks
 * to an offset derived from the id and streamKey, reads an entry key and a header, unmasks the
 * bytes, and may XOR them with the assembly's public key token. It then may decompress the bytes
 * and turns them into text. The values of state and callerKind decide which of these branches run.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;

internal static partial class StringResolver
{
    /// <summary>
    /// Null until the first Decrypt call, and set back to null when the cache reaches its
    /// threshold, so the next cache miss reopens the resource.
    /// </summary>
    private static BinaryStreamReader reader;
    /// <summary>
    /// Collects bits from the caller checks; later comparisons against it choose between the marker
    /// return, the token XOR, the ASCII path and the numeric fallback.
    /// </summary>
    private static int state;
    private static CallerKind callerKind;
    /// <summary>
    /// Used only when the resource header declares no shared key; a value of -1 means each entry is
    /// prefixed with its own key length.
    /// </summary>
    private static short fixedKeyLength;
    /// <summary>
    /// Set when the resource header gives a nonzero key length; that key is then used for every
    /// entry.
    /// </summary>
    private static byte[] sharedKey;
    /// <summary>
    /// Computed once each time the reader is opened and reused by every later call while the reader
    /// stays open.
    /// </summary>
    private static int streamKey;
    private static StringCache cache;
    /// <summary>
    /// Written by the static constructor and consumed once; it is zeroed when first read, so a
    /// later reopen starts from zero.
    /// </summary>
    private static int keyOffset;
    /// <summary>
    /// Null when the assembly is unsigned, because GetPublicKeyToken turns an empty token into
    /// null.
    /// </summary>
    private static byte[] publicKeyToken;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringResolver()
    {
        int seed = 1144567954;
        int mask = -1674170514 - seed;
        cache = new StringCache(331729051 ^ seed ^ mask);
        int skip = 2;
        // The trace skips two frames, and skip is then reset to 0, so GetFrame(0) is the first
        // frame left; a trace too shallow to have one falls back to a full trace at index 1.
        StackTrace stackTrace = new StackTrace(skip, false);
        skip -= 2;
        StackFrame frame = stackTrace.GetFrame(skip);
        int frameIndex = skip;
        if (frame == null)
        {
            stackTrace = new StackTrace();
            frameIndex = 1;
            frame = stackTrace.GetFrame(frameIndex);
        }
        int key = -~~-(-~-~~(seed + 1461741079 - mask)) ^ -~-~-~~-~(-25138093 ^ seed ^ mask);
        MethodBase method = frame != null ? frame.GetMethod() : null;
        if (frame != null)
        {
            key ^= -~~-~-~-~(seed + 1359990927 + mask);
        }
        Type declaringType = method != null ? method.DeclaringType : null;
        // A caller declared on RuntimeMethodHandle is flagged Reflected, and its own constant is
        // mixed into key.
        if (declaringType == typeof(RuntimeMethodHandle))
        {
            key ^= (-1674170739 - seed ^ mask) + skip;
            callerKind = CallerKind.Reflected | callerKind;
        }
        else if (declaringType == null)
        {
            if (IsTrustedCaller(stackTrace, frameIndex))
            {
                key ^= ~-(-~~-~-(-~~((seed ^ -331705428) + mask))) - skip;
                callerKind = CallerKind.Trusted | callerKind;
            }
            else
            {
                key ^= -~-~~-(-~~(1674141957 + seed ^ mask));
                callerKind |= CallerKind.Unverified;
            }
        }
        else
        {
            callerKind = CallerKind.Trusted | callerKind;
            key ^= -~~-~-~-~(-331684913 - seed + mask) - skip;
        }
        // keyOffset starts at zero, so this sum equals key.
        keyOffset = key + keyOffset;
    }

    /// <summary>
    /// The lock covers both the lookup and Decrypt, so two threads can't open the reader together
    /// or probe the cache while it grows; cache hits never reach Decrypt.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        StringCache lockObject = cache;
        Monitor.Enter(lockObject);
        try
        {
            string str = cache.Get(id);
            if (str != null)
                return str;
            return Decrypt(id, true);
        }
        finally
        {
            Monitor.Exit(lockObject);
        }
    }

    /// <summary>
    /// The loop only repeats for redirect entries, which rewrite id and then retry; every other
    /// path returns on its first pass.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string Decrypt(int id, bool cacheResult)
    {
        int seed = -1407033255;
        int mask = 30467419 ^ seed;
        string result = null;
        while (true)
        {
            int key;
            if (reader == null)
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                Assembly callingAssembly = Assembly.GetCallingAssembly();
                state |= 1510766553 - seed ^ mask;
                Assembly assembly = executingAssembly;
                // The resource name is 13 characters, built two at a time from the upper and lower
                // 16-bit halves of each int, with the last int adding one.
                StringBuilder resourceName = new StringBuilder();
                int chars = (-567477414 ^ seed) + mask;
                resourceName.Append((char)(chars >> 16)).Append((char)chars);
                chars = 974587234 - seed ^ mask;
                resourceName.Append((char)chars).Append((char)(chars >> 16));
                chars = (1641727312 ^ seed) - mask;
                resourceName.Append((char)chars).Append((char)(chars >> 16));
                chars = 506657623 - seed + mask;
                resourceName.Append((char)chars).Append((char)(chars >> 16));
                chars = seed ^ 567657823 ^ mask;
                resourceName.Append((char)(chars >> 16)).Append((char)chars);
                chars = 2048263526 - seed - mask;
                resourceName.Append((char)chars).Append((char)(chars >> 16));
                chars = seed + -1511310676 + mask;
                resourceName.Append((char)chars);
                Stream manifestResourceStream = assembly.GetManifestResourceStream(resourceName.ToString());
                int skip = 2;
                // This repeats the static constructor's caller check, folding each outcome into
                // state instead of key.
                StackTrace stackTrace = new StackTrace(skip, false);
                state ^= 1511324829 - seed ^ mask | skip;
                skip -= 2;
                StackFrame frame = stackTrace.GetFrame(skip);
                int frameIndex = skip;
                if (frame == null)
                {
                    stackTrace = new StackTrace();
                    frameIndex = 1;
                    frame = stackTrace.GetFrame(frameIndex);
                }
                MethodBase method = frame != null ? frame.GetMethod() : null;
                state ^= skip + ((30467547 ^ seed) - mask);
                Type declaringType = method != null ? method.DeclaringType : null;
                if (frame == null)
                {
                    state ^= -30198774 - seed + mask;
                }
                bool untrusted = declaringType == typeof(RuntimeMethodHandle);
                state ^= 30418249 + seed - mask;
                if (!untrusted)
                {
                    untrusted = declaringType == null;
                    if (untrusted)
                    {
                        if (IsTrustedCaller(stackTrace, frameIndex))
                        {
                            untrusted = false;
                        }
                        else
                        {
                            state ^= -30198806 - seed + mask;
                        }
                    }
                }
                // stackTrace is never null here, so value 32 in state is toggled exactly when the
                // caller was judged untrusted.
                if (untrusted == (stackTrace != null))
                {
                    state = 32 ^ state;
                }
                state ^= seed ^ 30473277 ^ mask | skip + 1;
                reader = new BinaryStreamReader(manifestResourceStream);
                // A nonzero length means a shared key of that many bytes follows; a zero length
                // means the next Int16 gives fixedKeyLength.
                short keyLength = (short)(reader.ReadInt16() ^ (short)(-~~-~-~-~(seed + -1511331024 + mask)));
                if (keyLength == 0)
                {
                    fixedKeyLength = (short)(reader.ReadInt16() ^ (short)~-(-~-~~-(-~~((seed ^ 30465773) - mask))));
                }
                else
                {
                    sharedKey = reader.ReadBytes(keyLength);
                }
                // Reassigning to the executing assembly means the public key token always comes
                // from this assembly.
                callingAssembly = executingAssembly;
                AssemblyName assemblyName = GetAssemblyName(callingAssembly);
                publicKeyToken = GetPublicKeyToken(assemblyName);
                key = keyOffset;
                key ^= seed + 260855043 + mask;
                keyOffset = 0;
                // Only the low 32 bits of this value are folded into key.
                long ticks = k.hs();
                key ^= (int)(uint)ticks;
                key ^= 459988984 ^ seed ^ mask;
                key ^= 1412236640 + seed - mask;
                int scrambled = key * ((seed ^ -30412814) + mask) % (1539060552 - seed - mask);
                int hash = (1781576149 ^ seed ^ mask) + scrambled ^ -1591620604 + seed - mask;
                int step = 30467374 ^ seed ^ mask;
                a.d source = new a.d(-1511318877 + seed | mask);
                source.hn = hash;
                // Each enumerated value is folded into hash, and step shrinks by (hash + 3) >> 8
                // each round, so each value's effect depends on the values before it.
                IIterator2<int> iterator = ((IEnumerableSource<int>)source).GetEnumerator();
                try
                {
                    while (iterator.MoveNext())
                    {
                        int value = iterator.Current();
                        hash ^= value - step;
                        step -= hash + 3 >> 8;
                    }
                }
                finally
                {
                    if (iterator != null)
                    {
                        iterator.Dispose();
                    }
                }
                key ^= -~-~-~~-~-~(seed ^ -2145108730 ^ mask);
                key += hash;
                // Saved so later calls take the else branch and reuse the key without recomputing
                // it.
                streamKey = key;
                state = state & seed + 298853403 - mask ^ (1511325663 - seed ^ mask);
                // If callerKind has none of the tested flag bits, state is overwritten with a
                // fixed value.
                if (((int)callerKind & -~~-(-~~-~-~(-30467403 ^ seed | mask))) == 0)
                {
                    state = 30462051 + seed - mask;
                }
            }
            else
            {
                key = streamKey;
            }

            // In this state every id resolves to the same three-character string and nothing is
            // cached.
            if (state == (30428897 ^ seed ^ mask))
            {
                char[] marker = new char[3];
                marker[0] = (char)(-30418001 - seed + mask);
                marker[1] = '0';
                marker[2] = (char)((30467331 ^ seed) - mask);
                result = new string(marker);
                return result;
            }

            // The offset is pure XOR of id, constants and key, so the same id and key always seek
            // to the same place.
            int position = id ^ -190283645 + seed + mask ^ key;
            position ^= 995383128 - seed ^ mask;
            reader.GetStream().Position = position;
            byte[] entryKey;
            // Key precedence: the shared key first, else a per-entry length prefix when
            // fixedKeyLength is -1, else fixedKeyLength bytes; later steps read key bytes 0 to 2,
            // so entry keys need at least three.
            if (sharedKey != null)
            {
                entryKey = sharedKey;
            }
            else
            {
                short length;
                if (fixedKeyLength == -1)
                {
                    length = (short)(reader.ReadInt16() ^ (-30464838 ^ seed) + mask ^ position);
                }
                else
                {
                    length = fixedKeyLength;
                }
                if (length == 0)
                {
                    entryKey = null;
                }
                else
                {
                    entryKey = reader.ReadBytes(length);
                    for (int index = 0; index != entryKey.Length; index++)
                    {
                        // (3 & index) << 3 yields shifts 0, 8, 16 and 24 in rotation, so key byte
                        // 0 takes bits 0-7 of streamKey, byte 1 takes bits 8-15, and byte 4 wraps
                        // back to bits 0-7.
                        entryKey[index] ^= (byte)(streamKey >> ((3 & index) << 3));
                    }
                }
            }

            int header = reader.ReadInt32() ^ position ^ -~-~~-(-~~(seed + 16660637 - mask)) ^ key;
            // A redirect entry holds four bytes naming another id, assembled high to low from
            // bytes 1, 3, 0 and 2, then XORed with -id; a cache hit returns at once, otherwise the
            // loop decodes the new id.
            if (header == (-30418091 - seed | mask))
            {
                byte[] redirect = reader.ReadBytes(4);
                id = -1497561422 + seed + mask ^ key;
                id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
                result = cache.Get(id);
                if (result != null)
                {
                    return result;
                }
                continue;
            }

            // Three flag bits are tested, and then a mask leaves the payload byte count in header.
            bool isAscii = (header & -1709906597 - seed - mask) != 0;
            bool isCompressed = (header & 636164773 + seed + mask) != 0;
            bool skipCache = (header & 2048189787 - seed - mask) != 0;
            header &= -1242883420 + seed + mask;
            byte[] keyBytes = entryKey;
            byte[] data = reader.ReadBytes(header);
            byte keyByte = keyBytes[1];
            int dataLength = data.Length;
            // Addition binds tighter than XOR, so this is (length + 11) ^ (7 + keyByte); for
            // length 5 and keyByte 2 that is 16 ^ 9 = 25.
            byte previous = (byte)(dataLength + 11 ^ 7 + keyByte);
            uint generator = (keyBytes[0] | (uint)keyBytes[2] << 8) + ((uint)previous << 3);
            ushort pad = 0;
            // generator advances on every even index, and its top 16 bits supply two pad bytes,
            // low byte first. Each output byte is current ^ keyByte ^ (3 + previous) ^ padByte,
            // where previous is the prior input byte, so each byte depends on the stored byte
            // before it.
            for (int index = 0; index < dataLength; index++)
            {
                if ((1 & index) == 0)
                {
                    generator = generator * (uint)(1511270232 - seed ^ mask) + (uint)((-32081512 ^ seed) + mask);
                    pad = (ushort)(generator >> 16);
                }
                byte padByte = (byte)pad;
                pad >>= 8;
                byte current = data[index];
                data[index] = (byte)(current ^ keyByte ^ 3 + previous ^ padByte);
                previous = current;
            }

            // Runs when token presence and the state test disagree; each token byte is rotated
            // left by 3 bits before use, so 0x81 becomes 0x0C.
            if (publicKeyToken != null != (state != (1510763997 - seed ^ mask)))
            {
                for (int index = 0; index < header; index++)
                {
                    byte tokenByte = publicKeyToken[index & 7];
                    tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                    data[index] = (byte)(data[index] ^ tokenByte);
                }
            }

            // check is derived from state and gates both the ASCII path and the numeric fallback
            // below.
            int check = state - 12;
            int resultLength;
            byte[] buffer;
            if (!isCompressed)
            {
                resultLength = header;
                buffer = data;
            }
            else
            {
                // A compressed payload starts with the output length, built high to low from bytes
                // 1, 0, 3 and 2; the compressed stream begins at offset 4.
                resultLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                buffer = new byte[resultLength];
                Decompress(data, 4, buffer);
            }

            // The ASCII path widens each byte to one char; any other case decodes the whole buffer
            // as UTF-16 little-endian.
            if (isAscii && check == seed + -1509711073 + mask)
            {
                char[] chArray = new char[resultLength];
                for (int index = 0; index < resultLength; index++)
                {
                    chArray[index] = (char)buffer[index];
                }
                result = new string(chArray);
            }
            else
            {
                result = Encoding.Unicode.GetString(buffer, 0, buffer.Length);
            }

            // Shift binds looser than addition, so check grows by (constant + (check & 3)) << 5;
            // any result other than the expected value replaces the text with a number formatted
            // by a one-character format string.
            check += (seed ^ 30467364 ^ mask) + (check & 3) << 5;
            if (check != 1512930805 - seed - mask)
            {
                int fallback = id + header ^ (31092513 + seed ^ mask) ^ check & 1511320168 - seed - mask;
                StringBuilder format = new StringBuilder();
                int formatChar = (seed ^ -30467313) + mask;
                format.Append((char)(byte)formatChar);
                result = fallback.ToString(format.ToString());
            }

            // Results are interned and cached unless the header's skip flag is set or the caller
            // passed false; once the count hits the threshold, the reader and keys are dropped and
            // the next miss reopens the resource.
            if (!skipCache & cacheResult)
            {
                result = string.Intern(result);
                cache.Set(id, result);
                if (cache.GetCount() == (1511318576 - seed ^ mask))
                {
                    reader.Close();
                    reader = null;
                    sharedKey = null;
                    publicKeyToken = null;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// If GetName throws, the name is parsed from FullName instead.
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
    /// An empty token is turned into null, so callers only need to test for null.
    /// </summary>
    private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
    {
        byte[] token = assemblyName.GetPublicKeyToken();
        if (token != null && token.Length == 0)
            token = null;
        return token;
    }

    /// <summary>
    /// Checks the frame after index; returns true only when that frame's declaring assembly has an
    /// 8-byte public key token whose first and last bytes match two fixed values.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsTrustedCaller(StackTrace stackTrace, int index)
    {
        StackFrame frame = stackTrace.GetFrame(index + 1);
        Assembly assembly = frame != null ? frame.GetMethod()?.DeclaringType?.Assembly : null;
        if (assembly != null)
        {
            AssemblyName assemblyName = GetAssemblyName(assembly);
            byte[] token = GetPublicKeyToken(assemblyName);
            if (token != null && token.Length == 8 && token[0] == 183 && token[7] == 137)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Expands an LZ-style stream: a flag byte is read before every eight items, and its bits are
    /// consumed low to high. A set bit means a two-byte back-reference with count (b0 &gt;&gt; 2) +
    /// 3 and distance equal to the low 10 bits of b0b1; bytes 0x09 and 0x05 give count 5 and
    /// distance 261. A clear bit means one literal byte.
    /// </summary>
    private static void Decompress(byte[] source, int offset, byte[] target)
    {
        int written = 0;
        int flags = 0;
        // Starting bit at 128 makes the first shift reach 256, so a flag byte is read before the
        // first item.
        int bit = 128;
        int length = target.Length;
        while (written < length)
        {
            if ((bit <<= 1) == 256)
            {
                bit = 1;
                flags = source[offset++];
            }
            if ((flags & bit) != 0)
            {
                int count = (source[offset] >> 2) + 3;
                int distance = (source[offset] << 8 | source[offset + 1]) & 1023;
                offset += 2;
                // A reference reaching before the start of the output stops decoding, leaving the
                // rest of target as zeros.
                int from = written - distance;
                if (from < 0)
                    return;
                // Copying one byte at a time lets a distance smaller than the count repeat recent
                // output.
                while (--count >= 0 && written < length)
                    target[written++] = target[from++];
            }
            else
                target[written++] = source[offset++];
        }
    }

    /// <summary>
    /// Reads little-endian integers and byte runs from the resource stream through a 4-byte scratch
    /// buffer.
    /// </summary>
    private sealed class BinaryStreamReader
    {
        private Stream _stream;
        private byte[] _buffer;

        public BinaryStreamReader(Stream stream)
        {
            this._stream = stream;
            this._buffer = new byte[4];
        }

        public Stream GetStream()
        {
            return this._stream;
        }

        public short ReadInt16()
        {
            this.Fill(2);
            return (short)(this._buffer[0] | this._buffer[1] << 8);
        }

        public int ReadInt32()
        {
            this.Fill(4);
            return this._buffer[0] | this._buffer[1] << 8 | this._buffer[2] << 16 | this._buffer[3] << 24;
        }

        private void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }

        /// <summary>
        /// Loops until count bytes are read and throws EndOfStreamException if the stream ends
        /// first; a count of 1 uses ReadByte.
        /// </summary>
        private void Fill(int count)
        {
            int offset = 0;
            int read = 0;
            if (count == 1)
            {
                read = this._stream.ReadByte();
                if (read == -1)
                    this.ThrowEndOfStream();
                this._buffer[0] = (byte)read;
                return;
            }
            do
            {
                read = this._stream.Read(this._buffer, offset, count - offset);
                if (read == 0)
                    this.ThrowEndOfStream();
                offset += read;
            }
            while (offset < count);
        }

        public void Close()
        {
            Stream stream = this._stream;
            this._stream = null;
            stream?.Close();
            this._buffer = null;
        }

        /// <summary>
        /// Unlike Fill, this does not throw at end of stream: a short read returns an array trimmed
        /// to the bytes actually read.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
                throw new ArgumentOutOfRangeException();
            byte[] numArray = new byte[count];
            int offset = 0;
            do
            {
                int read = this._stream.Read(numArray, offset, count);
                if (read == 0)
                    break;
                offset += read;
                count -= read;
            }
            while (count > 0);
            if (offset != numArray.Length)
            {
                byte[] dst = new byte[offset];
                Buffer.BlockCopy(numArray, 0, dst, 0, offset);
                numArray = dst;
            }
            return numArray;
        }
    }

    /// <summary>
    /// Open-addressing hash table with linear probing over a power-of-two array; the start slot is
    /// key &amp; (length - 1). A null Value marks an empty slot, so a null string cannot be stored
    /// as a value.
    /// </summary>
    internal sealed class StringCache
    {
        private StringCache.CacheEntry[] _entries;
        private int _count;

        public StringCache()
        {
            this._entries = new StringCache.CacheEntry[16];
        }

        /// <summary>
        /// Size is the smallest power of two from 16 up that is at least twice capacity, so
        /// capacity 20 gives 64; if growing the size overflows, it falls back to 16.
        /// </summary>
        public StringCache(int capacity)
        {
            int size = 16;
            capacity <<= 1;
            while (size < capacity && size > 0)
                size <<= 1;
            if (size < 0)
                size = 16;
            this._entries = new StringCache.CacheEntry[size];
        }

        public int GetCount()
        {
            return this._count;
        }

        /// <summary>
        /// Rehashes into an array twice as large and recounts the entries; if doubling overflows,
        /// the table keeps its current size.
        /// </summary>
        private void Grow()
        {
            StringCache.CacheEntry[] entries = this._entries;
            int length = entries.Length;
            int newLength = length * 2;
            if (newLength <= 0)
                return;
            StringCache.CacheEntry[] newEntries = new StringCache.CacheEntry[newLength];
            int count = 0;
            for (int index = 0; index < length; ++index)
            {
                string value = entries[index].Value;
                if (value != null)
                {
                    int key = entries[index].Key;
                    int slot = key & newLength - 1;
                    while (true)
                    {
                        if (newEntries[slot].Value == null)
                        {
                            newEntries[slot].Value = value;
                            newEntries[slot].Key = key;
                            ++count;
                            break;
                        }
                        ++slot;
                        if (slot >= newLength)
                            slot = 0;
                    }
                }
            }
            this._entries = newEntries;
            this._count = count;
        }

        /// <summary>
        /// Probing stops at the matching key or at the first empty slot; empty slots hold Key 0, so
        /// a lookup of 0 that lands on one returns null, the same as a miss.
        /// </summary>
        public string Get(int key)
        {
            StringCache.CacheEntry[] entries = this._entries;
            int length = entries.Length;
            int slot = key & length - 1;
            string str = null;
            while (true)
            {
                if (entries[slot].Key == key)
                {
                    str = entries[slot].Value;
                    break;
                }
                if (entries[slot].Value == null)
                    break;
                ++slot;
                if (slot >= length)
                    slot = 0;
            }
            return str;
        }

        /// <summary>
        /// An existing key has its value overwritten without changing the count; the table grows
        /// once the count exceeds half the array length, which keeps free slots available so
        /// probing ends.
        /// </summary>
        public void Set(int key, string value)
        {
            StringCache.CacheEntry[] entries = this._entries;
            int length = entries.Length;
            int limit = length >> 1;
            int slot = key & length - 1;
            while (true)
            {
                int existingKey = entries[slot].Key;
                bool isEmpty = entries[slot].Value == null;
                if (existingKey == key | isEmpty)
                {
                    entries[slot].Value = value;
                    if (isEmpty)
                    {
                        entries[slot].Key = key;
                        ++this._count;
                        if (this._count > limit)
                            this.Grow();
                    }
                    return;
                }
                ++slot;
                if (slot >= length)
                    slot = 0;
            }
        }

        internal struct CacheEntry
        {
            public int Key;
            public string Value;
        }
    }
}
