/*
 * Maps integer ids to strings stored in an embedded resource, and holds web filters, binders and a
 * settings class that sit beside it. StringResolver.ResolveString answers from a concurrent cache
 * when it can. On a miss, Decrypt opens the resource once under a lock and reads its header. It
 * builds a key from static fields, the assembly fingerprint and values drawn from the nested
 * Sequences enumerators, then seeks to an entry whose position comes from the id. The entry is
 * unscrambled outside the lock, maybe decompressed, turned into text and cached. The filters use
 * resolved strings for trace output, route values and error messages.
 */
#define TRACE

using PoweredBy.Common.User;
using PoweredBy.Domain.Platforms;
using PoweredBy.Web.ZenroVoApi.Attributes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Web.Http.Controllers;
using System.Web.Mvc;
using System.Web.Routing;

/// <summary>
/// Three hand-written enumerator state machines chained together. SeedSequence pulls from
/// PageSequence, which pulls from DoublingSequence. State codes: -2 means created but not yet
/// handed out, 0 means handed out and not started, -1 means running or done, -3 means an inner
/// enumerator is open, and 1 means paused after yielding. IRunnable.Run acts as dispose.
/// </summary>
internal static class Sequences
{
    /// <summary>
    /// Yields at most seven values, each a PageSequence value XORed with the seed and then maybe
    /// XORed with constants. Decrypt folds these values into its key.
    /// </summary>
    internal sealed class SeedSequence : ICollectionSource<int>, IItemSource, IEnumeratorState<int>, IRunnable, IEnumeratorBase
    {
        private int state;
        private int current;
        private int threadId;
        private int seedCopy;
        public int Seed;
        private int remaining;
        private IEnumeratorState<int> inner;

        [DebuggerHidden]
        public SeedSequence(int state)
        {
            this.state = state;
            threadId = Thread.CurrentThread.ManagedThreadId;
        }

        [DebuggerHidden]
        void IRunnable.Run()
        {
            // An inner enumerator can only be open in states -3 and 1, so only those states need
            // it released before the state becomes -2.
            if (state == -3 || state == 1)
                ReleaseInner();
            inner = null;
            state = -2;
        }

        bool IEnumeratorBase.MoveNext()
        {
            bool finished = false;
            try
            {
                switch (state)
                {
                case 0:
                    state = -1;
                    // This counter caps the sequence at seven yields, whatever the inner sequence
                    // could still produce.
                    remaining = 7;
                    PageSequence pages = new PageSequence(-2);
                    // The page count equals the seed, so a different seed changes both how many
                    // inner values exist and what they are.
                    pages.Limit = seedCopy;
                    inner = ((ICollectionSource<int>)pages).GetEnumerator();
                    state = -3;
                    break;
                case 1:
                    state = -3;
                    // The counter is checked before pulling again. After the seventh yield, the
                    // next call releases the inner enumerator and ends without reading it.
                    if (remaining == 0)
                    {
                        ReleaseInner();
                        finished = true;
                        return false;
                    }
                    break;
                default:
                    finished = true;
                    return false;
                }
                if (inner.MoveNext())
                {
                    int value = inner.CurrentObject() ^ seedCopy;
                    // Both tests look at the low bits after the seed XOR. The second test sees the
                    // result of the first XOR, so a value can be changed twice.
                    if ((value & 3) == 0)
                        value = value ^ 2005660044;
                    remaining = remaining - 1;
                    if ((value & 15) == 0)
                        value = value ^ -1189707964;
                    current = value;
                    state = 1;
                    finished = true;
                    return true;
                }
                ReleaseInner();
                inner = null;
                finished = true;
                return false;
            }
            finally
            {
                // finished stays false only if an exception leaves the try block, and then the
                // whole chain is released before the exception goes on.
                if (!finished)
                    ((IRunnable)this).Run();
            }
        }

        private void ReleaseInner()
        {
            state = -1;
            if (inner != null)
                inner.Run();
        }

        [DebuggerHidden]
        int IEnumeratorState<int>.CurrentObject() => current;

        [DebuggerHidden]
        void IEnumeratorBase.Reset() => throw new NotSupportedException();

        [DebuggerHidden]
        object IEnumeratorBase.CurrentObject() => current;

        [DebuggerHidden]
        IEnumeratorState<int> ICollectionSource<int>.GetEnumerator()
        {
            SeedSequence sequence;
            // The instance is reused only on the thread that created it and only while it is still
            // fresh (-2). Any other call gets a new instance in state 0. In both cases the public
            // Seed is copied into seedCopy, which is the value the enumeration reads.
            if (state == -2 && threadId == Thread.CurrentThread.ManagedThreadId)
            {
                state = 0;
                sequence = this;
            }
            else
                sequence = new SeedSequence(0);
            sequence.seedCopy = Seed;
            return sequence;
        }

        [DebuggerHidden]
        IEnumeratorBase IItemSource.GetSource() => ((ICollectionSource<int>)this).GetEnumerator();
    }

    /// <summary>
    /// Endless sequence that doubles its value, except that 64 is replaced by 5. It yields 1, 2, 4,
    /// 8, 16, 32, 5, 10, 20, 40 and so on. PageSequence ends it by disposing it.
    /// </summary>
    internal sealed class DoublingSequence : ICollectionSource<int>, IItemSource, IEnumeratorState<int>, IRunnable, IEnumeratorBase
    {
        private int state;
        private int current;
        private int threadId;
        private int value;

        [DebuggerHidden]
        public DoublingSequence(int state)
        {
            this.state = state;
            threadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Holds no inner resources, so disposing only marks the instance as spent.
        /// </summary>
        [DebuggerHidden]
        void IRunnable.Run() => state = -2;

        bool IEnumeratorBase.MoveNext()
        {
            switch (state)
            {
            case 0:
                state = -1;
                value = 1;
                break;
            case 1:
                state = -1;
                value += value;
                if (value == 64)
                    value = 5;
                break;
            default:
                return false;
            }
            current = value;
            state = 1;
            return true;
        }

        [DebuggerHidden]
        int IEnumeratorState<int>.CurrentObject() => current;

        [DebuggerHidden]
        void IEnumeratorBase.Reset() => throw new NotSupportedException();

        [DebuggerHidden]
        object IEnumeratorBase.CurrentObject() => current;

        [DebuggerHidden]
        IEnumeratorState<int> ICollectionSource<int>.GetEnumerator()
        {
            DoublingSequence sequence;
            if (state == -2 && threadId == Thread.CurrentThread.ManagedThreadId)
            {
                state = 0;
                sequence = this;
            }
            else
                sequence = new DoublingSequence(0);
            return sequence;
        }

        [DebuggerHidden]
        IEnumeratorBase IItemSource.GetSource() => ((ICollectionSource<int>)this).GetEnumerator();
    }

    /// <summary>
    /// Yields a Fibonacci-like series. Each new value mixes the last two values and the countdown
    /// with the previous DoublingSequence value. Limit sets how many values come out.
    /// </summary>
    internal sealed class PageSequence : ICollectionSource<int>, IItemSource, IEnumeratorState<int>, IRunnable, IEnumeratorBase
    {
        private int state;
        private int current;
        private int threadId;
        private int remaining;
        public int Limit;
        private int previous;
        private int value;
        private IEnumeratorState<int> inner;
        private int step;

        [DebuggerHidden]
        public PageSequence(int state)
        {
            this.state = state;
            threadId = Thread.CurrentThread.ManagedThreadId;
        }

        [DebuggerHidden]
        void IRunnable.Run()
        {
            if (state == -3 || state == 1)
                ReleaseInner();
            inner = null;
            state = -2;
        }

        bool IEnumeratorBase.MoveNext()
        {
            bool finished = false;
            try
            {
                switch (state)
                {
                case 0:
                    state = -1;
                    previous = 0;
                    value = 1;
                    inner = ((ICollectionSource<int>)new DoublingSequence(-2)).GetEnumerator();
                    state = -3;
                    break;
                case 1:
                    state = -3;
                    // The countdown is decremented before it is tested. With a Limit of 3, values
                    // are yielded on the first three calls, and the fourth call finds remaining at
                    // 0 and stops. A Limit of 0 or less never reaches 0 here, so the sequence runs
                    // until the caller stops it.
                    remaining = remaining - 1;
                    if (remaining == 0)
                    {
                        ReleaseInner();
                        finished = true;
                        return false;
                    }
                    int last = value;
                    // Addition binds tighter than XOR, so this is (last + previous + remaining)
                    // XOR (constant + step). step still holds the doubling value read on the
                    // previous call; it is replaced after this line.
                    value = last + previous + remaining ^ -1358275320 + step;
                    previous = last;
                    break;
                default:
                    finished = true;
                    return false;
                }
                if (inner.MoveNext())
                {
                    // The doubling value read here is used by the next call, not by the value
                    // yielded now.
                    step = inner.CurrentObject();
                    current = value;
                    state = 1;
                    finished = true;
                    return true;
                }
                ReleaseInner();
                inner = null;
                finished = true;
                return false;
            }
            finally
            {
                if (!finished)
                    ((IRunnable)this).Run();
            }
        }

        private void ReleaseInner()
        {
            state = -1;
            if (inner != null)
                inner.Run();
        }

        [DebuggerHidden]
        int IEnumeratorState<int>.CurrentObject() => current;

        [DebuggerHidden]
        void IEnumeratorBase.Reset() => throw new NotSupportedException();

        [DebuggerHidden]
        object IEnumeratorBase.CurrentObject() => current;

        [DebuggerHidden]
        IEnumeratorState<int> ICollectionSource<int>.GetEnumerator()
        {
            PageSequence sequence;
            if (state == -2 && threadId == Thread.CurrentThread.ManagedThreadId)
            {
                state = 0;
                sequence = this;
            }
            else
                sequence = new PageSequence(0);
            // Set on the instance that is returned, so a new instance made for another thread
            // still gets the caller's Limit.
            sequence.remaining = Limit;
            return sequence;
        }

        [DebuggerHidden]
        IEnumeratorBase IItemSource.GetSource() => ((ICollectionSource<int>)this).GetEnumerator();
    }
}

/// <summary>
/// Declares no members of its own; all binding behavior comes from DataTableBinderBase.
/// </summary>
internal sealed class EmptyModelBinder : DataTableBinderBase, System.Web.Http.ModelBinding.IModelBinder
{
    public EmptyModelBinder() { }
}

[AttributeUsage(AttributeTargets.Class)]
internal sealed class RedirectUnconfiguredUserAttribute : ActionFilterAttribute
{
    public RedirectUnconfiguredUserAttribute() { }

    /// <summary>
    /// Writes a resolved trace message. If the user is signed in but has an empty ConfigurationId,
    /// it sets a redirect built from two resolved route values and returns before the base filter
    /// runs, so the action does not execute.
    /// </summary>
    public override void OnActionExecuting(ActionExecutingContext filterContext)
    {
        Trace.WriteLine(StringResolver.ResolveString(-755237226));
        if (GetUserInfoProvider().IsAuthenticated && GetUserInfoProvider().ConfigurationId == Guid.Empty)
        {
            filterContext.Result = new RedirectToRouteResult(new RouteValueDictionary(new RouteTarget<string, string>(StringResolver.ResolveString(-755237026), StringResolver.ResolveString(-755329734))));
            return;
        }
        base.OnActionExecuting(filterContext);
    }

    private IUserInfoProvider GetUserInfoProvider()
    {
        // Resolved again on each call, so the two reads above may come from separate provider
        // instances.
        return DependencyResolver.Current.GetService<IUserInfoProvider>();
    }
}

internal static partial class StringResolver
{
    /// <summary>
    /// Resolved strings keyed by id. Hits are read without the lock, and the dictionary object
    /// itself serves as the lock for resource access.
    /// </summary>
    private static ConcurrentDictionary<int, string> cache;
    private static short fixedKeyLength;
    private static int extraKey;
    private static int status;
    private static byte[] publicKeyToken;
    /// <summary>
    /// Key derived the first time the resource is opened. Later calls reuse it, and it also masks
    /// the per-entry key bytes.
    /// </summary>
    private static int cachedKey;
    private static byte[] sharedKey;
    private static DecodeOptions options;
    private static ResourceReader reader;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringResolver()
    {
        int offset;
        int baseValue = -741961846;
        offset = 305844552 + baseValue;
        // Other static fields keep their defaults; extraKey and options are changed below and read
        // when the resource is first opened.
        cache = new ConcurrentDictionary<int, string>();
        extraKey += -~~-(-~-~~((-1731975024 ^ baseValue) - offset));
        options = (DecodeOptions)16 | options;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string ResolveString(int id)
    {
        string text;
        // The fast path takes no lock; only a miss pays for reading the resource.
        if (cache.TryGetValue(id, out text))
            return text;
        return Decrypt(id, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string Decrypt(int id, bool cacheResult)
    {
        int seedA = -1650982344;
        int seedB = seedA + 1576171075;
        int key, word;
        string text = null;
        bool redirected = false;
        byte[] data;
        int length;
        int flags;
        byte[] keyBytes;
        byte[] token;
        int statusSnapshot;
        int expectedStatus;
        int check;
        while (true)
        {
            // Set only after a redirect entry has replaced id. The replacement id may already be
            // cached, and then no second read is needed.
            if (redirected && cache.TryGetValue(id, out text))
                return text;
            lock (cache)
            {
                if (reader == null)
                {
                    Assembly executing = Assembly.GetExecutingAssembly();
                    status |= (-1726605249 ^ seedA) + seedB;
                    StringBuilder resourceName = new StringBuilder();
                    word = seedA + 323882465 ^ seedB;
                    // The resource name is nine characters taken from the bytes of three computed
                    // words in a shuffled byte order.
                    resourceName.Append((char)(byte)(word >> 24)).Append((char)(byte)(word >> 16)).Append((char)(byte)word).Append((char)(byte)(word >> 8));
                    word = 23914278 - seedA - seedB;
                    resourceName.Append((char)(byte)(word >> 16)).Append((char)(byte)(word >> 24)).Append((char)(byte)(word >> 8)).Append((char)(byte)word);
                    word = 1725793714 + seedA + seedB;
                    resourceName.Append((char)(byte)word);
                    Stream resource = executing.GetManifestResourceStream(resourceName.ToString());
                    reader = new ResourceReader(resource);
                    short keyLength = (short)(reader.ReadInt16() ^ (short)(-~~-(-~-~~(-1725805869 - seedA - seedB))));
                    // A nonzero first header field gives the length of one key shared by every
                    // entry. Zero means a second field follows that sets the per-entry key length,
                    // where -1 tells each entry to carry its own length prefix.
                    if (keyLength == 0)
                        fixedKeyLength = (short)(reader.ReadInt16() ^ (short)~-(-~~-(-~-~~((seedA ^ -1712477217) + seedB))));
                    else
                        sharedKey = reader.ReadBytes(keyLength);
                    publicKeyToken = GetPublicKeyToken(GetAssemblyName(executing));
                    key = extraKey;
                    // extraKey is consumed once and zeroed, so a later rebuild after release
                    // derives a different key.
                    extraKey = 0;
                    key ^= -841575700 - seedA - seedB;
                    long fingerprint = AssemblyFingerprint.ComputeFingerprint();
                    key ^= (int)(uint)fingerprint;
                    key ^= (seedA ^ -206190022) + seedB;
                    int mix = key ^ 1966347708 - seedA - seedB;
                    int seed = mix;
                    int step = seedA + 1725793730 + seedB;
                    IEnumeratorState<int> sequence = ((ICollectionSource<int>)new Sequences.SeedSequence(-1712486979 ^ seedA ^ seedB) { Seed = seed }).GetEnumerator();
                    try
                    {
                        while (sequence.MoveNext())
                        {
                            int value = sequence.CurrentObject();
                            mix ^= value - step;
                            // Shift binds looser than addition, so this is (mix + 3) >> 8.
                            step -= mix + 3 >> 8;
                        }
                    }
                    finally
                    {
                        if (sequence != null)
                            sequence.Run();
                    }
                    key ^= 1726508671 + seedA + seedB + ~-(-~~-~-(-~~(-1712487281 ^ seedA ^ seedB)));
                    // Built from the folded mix and combined into key below. cachedKey is set from
                    // the final key.
                    int adjustment = mix * (seedA + 1725798906 + seedB) % (-1698051936 - seedA - seedB);
                    key ^= -~-~-~~-~(seedA + -1424571097 - seedB);
                    key += adjustment;
                    status = status & (-1844606655 - seedA ^ seedB) ^ 1576177863 + seedA - seedB;
                    cachedKey = key;
                    if (((int)options & ~-(-~~-~-~(seedA ^ -1712486994 ^ seedB))) == 0)
                        status = -1576127113 - seedA + seedB;
                }
                else
                    key = cachedKey;
                if (status == seedA + 1576215037 - seedB)
                {
                    char[] marker = new char[3];
                    marker[0] = (char)(-1576170987 - seedA + seedB);
                    marker[1] = '0';
                    marker[2] = (char)(1576170987 + seedA ^ seedB);
                    text = new string(marker);
                    return text;
                }
                // XOR binds looser than addition, so this is id XOR ((seedA XOR constant) + seedB)
                // XOR key. Every entry's offset therefore depends on the derived key.
                int position = id ^ (seedA ^ -773781352) + seedB ^ key;
                position ^= seedA + 190923925 ^ seedB;
                reader.GetStream().Position = (long)position;
                if (sharedKey != null)
                    keyBytes = sharedKey;
                else
                {
                    short entryKeyLength;
                    // The per-entry length prefix is masked with the position too, so the same
                    // stored bytes decode differently at another offset.
                    if (fixedKeyLength == -1)
                        entryKeyLength = (short)(reader.ReadInt16() ^ -1576163682 - seedA + seedB ^ position);
                    else
                        entryKeyLength = fixedKeyLength;
                    if (entryKeyLength == 0)
                        keyBytes = null;
                    else
                    {
                        keyBytes = reader.ReadBytes(entryKeyLength);
                        for (int i = 0; i != keyBytes.Length; i++)
                            keyBytes[i] ^= (byte)(cachedKey >> ((i & 3) << 3));
                    }
                }
                length = reader.ReadInt32() ^ position ^ -~-~-~~-~-~((seedA ^ -591476068) - seedB) ^ key;
                // A special length marks a redirect entry. Its four bytes give another id, and the
                // loop starts over with that id.
                if (length == -1576171077 - seedA + seedB)
                {
                    byte[] target = reader.ReadBytes(4);
                    id = 408299034 + seedA - seedB ^ key;
                    // The byte order is shuffled. Bytes [1, 2, 3, 4] assemble to 0x02040103 before
                    // the XOR with the negated value.
                    id = (target[2] | target[3] << 16 | target[0] << 8 | target[1] << 24) ^ -id;
                    redirected = true;
                    continue;
                }
                // The values used after the lock are copied while it is held, so decoding can run
                // without it.
                statusSnapshot = status;
                expectedStatus = -1725238475 - seedA ^ seedB;
                flags = length;
                check = statusSnapshot - 12;
                // flags keeps the full decoded word for the three bit tests below, while length
                // keeps only the masked count of bytes to read.
                length &= 1994229068 + seedA + seedB;
                data = reader.ReadBytes(length);
                token = publicKeyToken;
            }
            break;
        }
        bool singleByte = (flags & -1188922701 - seedA - seedB) != 0;
        bool compressed = (flags & (seedA ^ -638745155) + seedB) != 0;
        bool skipCache = (flags & 421690035 - seedA - seedB) != 0;
        // Reads key bytes 0 to 2, so this path needs a key of at least three bytes.
        byte salt = keyBytes[1];
        int count = data.Length;
        // Addition binds tighter than XOR. With count 10 and salt 2 this is 21 XOR 9, which is 28.
        byte previous = (byte)(11 + count ^ 7 + salt);
        uint generator = (keyBytes[0] | (uint)keyBytes[2] << 8) + ((uint)previous << 3);
        ushort pad = 0;
        for (int i = 0; i < count; i++)
        {
            // One generator step gives 16 bits, used as two pad bytes, low byte then high byte. So
            // the generator advances once per two data bytes.
            if ((i & 1) == 0)
            {
                generator = generator * (uint)(1576089934 + seedA ^ seedB) + (uint)(-1573640064 - seedA + seedB);
                pad = (ushort)(generator >> 16);
            }
            byte padByte = (byte)pad;
            pad >>= 8;
            byte original = data[i];
            // This is original XOR salt XOR (3 + previous) XOR padByte. previous then takes the
            // stored byte, not the decoded one, so each output depends on the stored byte before
            // it.
            data[i] = (byte)(original ^ salt ^ 3 + previous ^ padByte);
            previous = original;
        }
        // When the status matches, the token XOR runs exactly when a public key token exists. When
        // it does not match, the XOR runs only when there is no token.
        if ((token != null) != !(expectedStatus == statusSnapshot))
        {
            for (int i = 0; i < length; i++)
            {
                byte tokenByte = token[i & 7];
                // Rotates the token byte left by three bits; 0x81 becomes 0x0C. The token cycles
                // every eight bytes through i & 7.
                tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                data[i] = (byte)(data[i] ^ tokenByte);
            }
        }
        int size;
        byte[] plain;
        if (!compressed)
        {
            size = length;
            plain = data;
        }
        else
        {
            // Compressed payloads start with a four-byte output size in shuffled order, with
            // data[2] as the lowest byte. The packed stream starts after those four bytes.
            size = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
            plain = new byte[size];
            Decompress(data, 4, plain);
        }
        // One byte per character is used only when the flag is set and the status snapshot
        // matched. Otherwise bytes are read as little-endian UTF-16 pairs.
        if (singleByte && check == expectedStatus - 12)
        {
            char[] chars = new char[size];
            for (int i = 0; i < size; i++)
                chars[i] = (char)plain[i];
            text = new string(chars);
        }
        else
        {
            char[] chars = new char[size / 2];
            int charIndex = 0;
            for (int i = 0; i < size; i += 2)
                chars[charIndex++] = (char)(plain[i] | plain[i + 1] << 8);
            text = new string(chars);
        }
        check += ((1576170956 + seedA ^ seedB) + (check & 3)) << 5;
        // If this check fails, the decoded text is replaced by a number built from id, length and
        // check. It is formatted with a one-character format string taken from a constant.
        if (check != expectedStatus - 12 + ((-1576170948 - seedA + seedB + ((expectedStatus - 12) & 3)) << 5))
        {
            int number = id + length ^ (1575759819 + seedA ^ seedB) ^ check & -1725792320 - seedA - seedB;
            StringBuilder format = new StringBuilder();
            word = 1712486939 ^ seedA ^ seedB;
            format.Append((char)(byte)word);
            text = number.ToString(format.ToString());
        }
        if (!skipCache & cacheResult)
        {
            // Interned, so repeated resolutions share a single string instance. Entries flagged to
            // skip caching are decoded again on every call.
            text = string.Intern(text);
            cache[id] = text;
            // When the cache reaches a set count, the stream is closed and the key material
            // dropped. This is an exact equality test, and the lock keeps two threads from
            // releasing twice.
            if (cache.Count == seedA + 1725796025 + seedB)
                lock (cache)
                {
                    if (reader != null)
                    {
                        reader.Release();
                        reader = null;
                        sharedKey = null;
                        publicKeyToken = null;
                    }
                }
        }
        return text;
    }

    private static AssemblyName GetAssemblyName(Assembly assembly)
    {
        try
        {
            return assembly.GetName();
        }
        catch
        {
            // Used when GetName throws; the name is rebuilt from the full display name instead.
            return new AssemblyName(assembly.FullName);
        }
    }

    private static byte[] GetPublicKeyToken(AssemblyName name)
    {
        byte[] token = name.GetPublicKeyToken();
        if (token != null && token.Length == 0)
            token = null;
        return token;
    }

    /// <summary>
    /// Unpacks a stream of control bytes and items. Each control byte supplies eight flags, read
    /// from the lowest bit up. A clear bit copies one literal byte. A set bit reads two bytes: the
    /// top six bits of the first give the copy length minus three, and the low ten bits of the pair
    /// give the distance back.
    /// </summary>
    private static void Decompress(byte[] source, int offset, byte[] target)
    {
        int written = 0;
        int mask;
        int control = 0;
        // Starting at 128 makes the first shift reach 256, so a control byte is read before the
        // first item.
        mask = 128;
        int total = target.Length;
        while (written < total)
        {
            if ((mask = mask << 1) == 256)
            {
                mask = 1;
                control = source[offset++];
            }
            if ((control & mask) != 0)
            {
                int copyCount = (source[offset] >> 2) + 3;
                // For example, bytes 0x0C and 0x05 give a copy length of 3 + 3 = 6 and a distance
                // of 0x0C05 & 1023 = 5.
                int distance = ((source[offset] << 8) | source[offset + 1]) & 1023;
                offset += 2;
                int from = written - distance;
                // A distance that points before the start stops unpacking. The rest of target
                // keeps whatever it already held, which is zeros for the new array Decrypt passes
                // in.
                if (from < 0)
                    return;
                while ((copyCount = copyCount - 1) >= 0 && written < total)
                    target[written++] = target[from++];
            }
            else
                target[written++] = source[offset++];
        }
    }

    /// <summary>
    /// Small little-endian reader over the resource stream. The 4-byte buffer is reused for each 2-
    /// or 4-byte read.
    /// </summary>
    private sealed class ResourceReader
    {
        private Stream stream;
        private byte[] buffer;

        public ResourceReader(Stream stream)
        {
            this.stream = stream;
            buffer = new byte[4];
        }

        public Stream GetStream() => stream;

        public short ReadInt16()
        {
            // Throws EndOfStreamException if fewer than two bytes remain.
            Fill(2);
            return (short)(buffer[0] | (buffer[1] << 8));
        }

        public int ReadInt32()
        {
            Fill(4);
            return buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24);
        }

        private static void ThrowEndOfStream() => throw new EndOfStreamException();

        private void Fill(int count)
        {
            int offset = 0;
            int read = 0;
            if (count == 1)
            {
                read = stream.ReadByte();
                if (read == -1)
                    ThrowEndOfStream();
                buffer[0] = (byte)read;
                return;
            }
            do
            {
                // Loops because Read may return fewer bytes than asked for. A zero return means
                // the stream ended, and then the read throws.
                read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                    ThrowEndOfStream();
                offset += read;
            }
            while (offset < count);
        }

        public void Release()
        {
            Stream current = stream;
            // Fields are cleared before the stream is closed, so the reader cannot be used
            // afterwards.
            stream = null;
            if (current != null)
                current.Close();
            buffer = null;
        }

        public byte[] ReadBytes(int count)
        {
            if (count < 0)
                throw new ArgumentOutOfRangeException();
            byte[] result = new byte[count];
            int total = 0;
            do
            {
                // count is the number of bytes still wanted, so each pass asks for exactly the
                // rest.
                int read = stream.Read(result, total, count);
                if (read == 0)
                    break;
                total += read;
                count -= read;
            }
            while (count > 0);
            // Unlike Fill, hitting the end returns a shorter array instead of throwing.
            if (total != result.Length)
            {
                byte[] trimmed = new byte[total];
                Buffer.BlockCopy(result, 0, trimmed, 0, total);
                result = trimmed;
            }
            return result;
        }
    }
}

/// <summary>
/// Plain holder for a source and destination platform pair with their locations and an output name.
/// The nullable platforms stay null until set.
/// </summary>
internal sealed class PlatformSettings
{
    private SourcePlatform? sourcePlatform;
    private DestinationPlatform? destinationPlatform;
    private string sourceLocation;
    private string destinationLocation;
    private string outputName;
    public PlatformSettings()
    {
    }
    public SourcePlatform? GetSourcePlatform() => sourcePlatform;
    public void SetSourcePlatform(SourcePlatform? value)
    {
        sourcePlatform = value;
    }
    public DestinationPlatform? GetDestinationPlatform() => destinationPlatform;
    public void SetDestinationPlatform(DestinationPlatform? value)
    {
        destinationPlatform = value;
    }
    public string GetSourceLocation() => sourceLocation;
    public void SetSourceLocation(string value)
    {
        sourceLocation = value;
    }
    public string GetDestinationLocation() => destinationLocation;
    public void SetDestinationLocation(string value)
    {
        destinationLocation = value;
    }
    public string GetOutputName() => outputName;
    public void SetOutputName(string value)
    {
        outputName = value;
    }
}

/// <summary>
/// Declares no members of its own; all binding behavior comes from DataTableBinderBase.
/// </summary>
internal sealed class FallbackModelBinder : DataTableBinderBase, System.Web.Http.ModelBinding.IModelBinder
{
    public FallbackModelBinder() { }
}

/// <summary>
/// Rejects any Web API action that has no AuthorizeActionAttribute while its controller also lacks
/// AuthAccessTokenApiAttribute. Such an action throws instead of running.
/// </summary>
internal sealed class RequireAccessTokenFilter : ControllerFilterBase
{
    public RequireAccessTokenFilter() { }
    public override void OnActionExecuting(HttpActionContext actionContext)
    {
        IEnumerable<Attribute> attributes = ((MemberInfo)HttpActionContextExtensions.GetReflectedMethod(actionContext)).GetCustomAttributes(typeof(AuthorizeActionAttribute));
        // A null result and an empty result are both treated as not marked.
        if (attributes == null || !attributes.Any())
        {
            // The controller attribute is looked up on the runtime controller type, so a subclass
            // is checked by its own type. The error message is a resolved format string filled
            // with the controller and action names.
            if (((object)actionContext.ControllerContext.Controller).GetType().GetCustomAttribute(typeof(AuthAccessTokenApiAttribute)) == null)
                throw new InvalidOperationException(string.Format(StringResolver.ResolveString(-755237176), GetControllerName(actionContext.ControllerContext), GetActionName(actionContext)));
        }
        base.OnActionExecuting(actionContext);
    }
}
