/*
 * Derives a 64-bit key from the executing assembly's identity and a set of type metadata tokens,
 * and caches it in two encrypted ints. ComputeKey first checks that the call comes from this
 * assembly, both through GetCallingAssembly and a stack-frame test, then decrypts the cached
 * value. A zero result means nothing is stored yet, so it hashes the public key token, the simple
 * name and two token-derived ints, and stores the result through Encrypt. The nested seed classes
 * and TokenMixer fold metadata tokens into one of those ints, and TeaCipherState holds the cached
 * key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class IntegrityCheck
{
    /// <summary>
    /// One instance serves every caller and is also the lock object. Its constructor encrypts zero,
    /// so the first Decrypt yields zero and triggers the computation below.
    /// </summary>
    static TeaCipherState cipherState = new TeaCipherState();

    /// <summary>
    /// NoInlining keeps the stack depth fixed. When IsTrustedCaller runs from here, frame 3 in
    /// IsCalledFromOwnAssembly is the method that called ComputeKey.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static long ComputeKey()
    {
        // A call from another assembly, or one whose caller fails the stack test, gets 0 instead
        // of the key.
        if ((Assembly.GetCallingAssembly() != typeof(IntegrityCheck).Assembly) || !IsTrustedCaller())
        {
            return 0;
        }

        // Holding the lock across decrypt, compute and encrypt means concurrent first calls
        // compute one after another, and a later caller reads the value already stored.
        lock (cipherState)
        {
            long result = cipherState.Decrypt();

            // Zero marks an empty cache, so a computed key that happens to be zero is never seen
            // as cached and is recomputed on every call.
            if (result == 0)
            {
                var assembly = Assembly.GetExecutingAssembly();

                var keyHash = new List<byte>();
                var name = default(AssemblyName);

                // If GetName throws, the name is rebuilt by parsing the assembly's full display
                // name.
                try
                {
                    name = assembly.GetName();
                }
                catch
                {
                    name = new AssemblyName(assembly.FullName);
                }

                // An empty token adds nothing, the same as a missing one.
                var token = name.GetPublicKeyToken();
                if (token != null && token.Length == 0)
                    token = null;

                if (token != null)
                    keyHash.AddRange(token);

                keyHash.AddRange(Encoding.Unicode.GetBytes(name.Name));
                // Despite its name, this holds the metadata token of IntegrityCheck (A), and the
                // next variable holds TokenSeedFive's result (B). Their bytes go in as A bits
                // 8–15, B 16–23, A 16–23, B 24–31, A 0–7, B 0–7, A 24–31, B 8–15, and changing
                // that order changes the key.
                int dotNetVersionMajor = GetMetadataToken(typeof(IntegrityCheck));
                int environmentPhysicalTotalMemoryMegaBytes = TokenSeedFive.Compute();
                keyHash.Add((byte)(dotNetVersionMajor >> 0x08));
                keyHash.Add((byte)(environmentPhysicalTotalMemoryMegaBytes >> 0x10));
                keyHash.Add((byte)(dotNetVersionMajor >> 0x10));
                keyHash.Add((byte)(environmentPhysicalTotalMemoryMegaBytes >> 0x18));
                keyHash.Add((byte)dotNetVersionMajor);
                keyHash.Add((byte)environmentPhysicalTotalMemoryMegaBytes);
                keyHash.Add((byte)(dotNetVersionMajor >> 0x18));
                keyHash.Add((byte)(environmentPhysicalTotalMemoryMegaBytes >> 0x08));

                int num1 = keyHash.Count;
                ulong num2 = 0;

                // Each byte is added and then mixed. For example, a first byte of 1 gives 1, then
                // 1 + (1 << 20) = 0x100001, then 0x100001 ^ (0x100001 >> 12 = 0x100) = 0x100101.
                for (int i = 0; i != num1; ++i)

                {
                    num2 += keyHash[i];
                    num2 += num2 << 0x14;
                    num2 ^= num2 >> 0x0C;
                    // Each byte is cleared after it has been mixed in.
                    keyHash[i] = (byte)0;
                }

                // These closing shifts spread the last bytes across all 64 bits before the fixed
                // XOR.
                num2 += num2 << 0x06;
                num2 ^= num2 >> 0x16;
                num2 += num2 << 0x1E;

                result = (long)num2;

                // The cache test above compares this final XORed value with zero.
                result ^= 4414773756644272779L;

                cipherState.Encrypt(result);
            }

            return result;
        }
    }

    /// <summary>
    /// This is a NoInlining wrapper, so it adds exactly one frame, and the frame index 3 in
    /// IsCalledFromOwnAssembly depends on that frame.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool IsTrustedCaller()
    {
        if (!IsCalledFromOwnAssembly())
        {
            return false;
        }

        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool IsCalledFromOwnAssembly()
    {
        // Frame 0 is this method, 1 is IsTrustedCaller, 2 is ComputeKey, Decrypt or Encrypt, and 3
        // is whoever called that method. Adding or removing a wrapper shifts which frame gets
        // tested.
        var stackTrace = new StackTrace();
        var stackFrame = stackTrace.GetFrame(3);
        var method = stackFrame == null ? null : stackFrame.GetMethod();
        var type = method == null ? null : method.DeclaringType;

        // The check fails when frame 3 is declared on RuntimeMethodHandle, when there is no frame,
        // method or declaring type, or when the type lives in another assembly.
        if (type == typeof(RuntimeMethodHandle))
        {
            return false;
        }

        if (type == null)
        {
            return false;
        }

        if (type.Assembly != typeof(IntegrityCheck).Assembly)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// A type's metadata token is fixed within one build of the assembly, so the key changes
    /// whenever these tokens change.
    /// </summary>
    static int GetMetadataToken(Type type)
    {
        return type.MetadataToken;
    }

    /// <summary>
    /// This is the end of the seed chain: it folds six nested-type tokens together and calls no
    /// other Compute, so the recursion through the other seeds stops here.
    /// </summary>
    sealed class TokenSeedOne
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            return TokenMixer.Blend(GetMetadataToken(typeof(TokenSeedOne)), TokenMixer.Mix(GetMetadataToken(typeof(TokenSeedFive)), TokenMixer.Combine(GetMetadataToken(typeof(TokenSeedTwo)), TokenMixer.Blend(GetMetadataToken(typeof(TokenSeedFour)), TokenMixer.Mix(GetMetadataToken(typeof(TokenSeedSix)), GetMetadataToken(typeof(TokenSeedThree)))))));
        }
    }

    sealed class TokenSeedTwo
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            // This calls TokenSeedOne.Compute once.
            return TokenMixer.Mix(GetMetadataToken(typeof(TokenSeedFour)), (GetMetadataToken(typeof(TokenSeedOne)) ^ TokenMixer.Combine(GetMetadataToken(typeof(TokenSeedTwo)), TokenMixer.Blend(GetMetadataToken(typeof(TokenSeedThree)), TokenSeedOne.Compute()))));
        }
    }

    sealed class TokenSeedThree
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            // This continues the chain into TokenSeedSix.Compute.
            return TokenMixer.Mix(GetMetadataToken(typeof(TokenSeedThree)), TokenMixer.Blend(TokenMixer.Combine(GetMetadataToken(typeof(TokenSeedSix)), GetMetadataToken(typeof(TokenSeedFive))), TokenMixer.Blend(GetMetadataToken(typeof(TokenSeedFour)) ^ -350271269, TokenSeedSix.Compute())));
        }
    }

    sealed class TokenSeedFour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            // This continues the chain into TokenSeedTwo.Compute.
            return TokenMixer.Blend(TokenMixer.Mix(TokenSeedTwo.Compute() ^ 527758446, GetMetadataToken(typeof(TokenSeedOne))), TokenMixer.Combine(GetMetadataToken(typeof(TokenSeedFive)) ^ GetMetadataToken(typeof(TokenSeedThree)), -514836621));
        }
    }

    /// <summary>
    /// Subtraction binds tighter than XOR, so Mix is a ^ (b - C), Combine is (a - C1) ^ (b - C2),
    /// and Blend is a ^ ((b - C) ^ (a - b)). Unchecked lets each wrap on overflow.
    /// </summary>
    static class TokenMixer
    {
        internal static int Mix(int a, int b)
        {
            return unchecked(a ^ b - 728859410);
        }

        internal static int Combine(int a, int b)
        {
            return unchecked(a - 805225137 ^ b - 116285188);
        }

        internal static int Blend(int a, int b)
        {
            return unchecked(a ^ (b - 990109824 ^ a - b));
        }

    }

    /// <summary>
    /// Holds one 64-bit value as two encrypted int halves. Decrypt reverses Encrypt by using the
    /// same fixed four-word key and 32 rounds, run in the opposite order.
    /// </summary>
    sealed class TeaCipherState
    {
        private int low;
        private int high;

        internal TeaCipherState()
        {
            Encrypt(0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal long Decrypt()
        {
            if (Assembly.GetCallingAssembly() != typeof(TeaCipherState).Assembly)
            {
                // A rejected caller gets this fixed nonzero value, which ComputeKey would treat as
                // an already cached key.
                return 2918384;
            }

            if (!IsTrustedCaller())
            {
                return 2918384;
            }

            var key = new int[4] { 0x00000001, 0x00000002, 0x00000003, 0x00000004 };

            int num1 = low;
            int num2 = high, num3, index;

            unchecked
            {
                // num3 starts at 32 times num4 wrapped to 32 bits: 32 × -1640531527 =
                // -52497008864, which is -957401312 mod 2^32. That is the sum Encrypt finishes
                // with.
                int num4 = -1640531527;
                num3 = -957401312;

                for (index = 0; index != 32; ++index)
                {
                    // The steps are mirrored. Encrypt updates num1 and then num2, so here num2 is
                    // restored first with the current sum, and the sum is stepped back before num1
                    // is restored.
                    num2 -= ((num1 << 4) ^ (num1 >> 5)) + num1 ^ num3 + key[(num3 >> 11) & 3];
                    num3 -= num4;
                    num1 -= ((num2 << 4) ^ (num2 >> 5)) + num2 ^ num3 + key[num3 & 3];
                }

                // The key array is zeroed once it has been used.
                for (index = 0; index != 4; ++index)
                    key[index] = 0;
            }

            ulong num5 = (ulong)num2 << 32;
            // The uint cast stops a negative low half from sign-extending over the high 32 bits.
            num5 |= (uint)num1;
            return (long)num5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Encrypt(long key)
        {
            if (Assembly.GetCallingAssembly() != typeof(TeaCipherState).Assembly)
            {
                return;
            }

            if (!IsTrustedCaller())
            {
                return;
            }

            var key2 = new int[4] { 0x00000001, 0x00000002, 0x00000003, 0x00000004 };

            unchecked
            {
                int num3 = -1640531527;
                // low takes the lower 32 bits of the value and high the upper 32 bits, matching
                // how Decrypt puts them back together.
                int num1 = (int)key, num2 = (int)(key >> 32), num4 = 0, index;

                for (index = 0; index != 32; ++index)
                {
                    num1 += ((num2 << 4) ^ (num2 >> 5)) + num2 ^ num4 + key2[num4 & 3];
                    num4 += num3;
                    num2 += ((num1 << 4) ^ (num1 >> 5)) + num1 ^ num4 + key2[(num4 >> 11) & 3];
                }

                for (index = 0; index != 4; ++index) key2[index] = 0;

                // The fields change only after all 32 rounds, so a rejected caller leaves the
                // stored value untouched.
                low = num1;
                high = num2;
            }
        }
    }

    sealed class TokenSeedFive
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            // ComputeKey uses this as its entry point. It leads through TokenSeedThree, Six, Four,
            // Two and One, so the result depends only on metadata tokens and constants.
            return TokenMixer.Blend(TokenMixer.Combine(GetMetadataToken(typeof(TokenSeedTwo)), TokenMixer.Blend(GetMetadataToken(typeof(TokenSeedFive)), GetMetadataToken(typeof(TokenSeedSix)))), TokenSeedThree.Compute());
        }
    }

    sealed class TokenSeedSix
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            // This calls both TokenSeedFour, which reaches TokenSeedTwo, and TokenSeedTwo
            // directly, so TokenSeedTwo and TokenSeedOne each run twice per TokenSeedFive call.
            return TokenMixer.Combine(TokenMixer.Combine(TokenSeedFour.Compute(), TokenMixer.Mix(GetMetadataToken(typeof(TokenSeedSix)), TokenSeedTwo.Compute())), GetMetadataToken(typeof(TokenSeedThree)));
        }
    }
}
