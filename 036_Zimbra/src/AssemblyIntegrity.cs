using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

/// <summary>
/// Produces a token derived from this assembly's identity. ResourceStrings mixes it into its key.
/// </summary>
internal static class AssemblyIntegrity
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static long GetVerificationToken()
	{
		// Callers outside this assembly, or stacks that fail the frame check, get 0 and end up
		// with a different key.
		if (Assembly.GetCallingAssembly() != typeof(AssemblyIntegrity).Assembly)
		{
			return 0L;
		}
		if (!AssemblyIntegrity.IsTrustedCaller())
		{
			return 0L;
		}
		long result;
		// The token is computed once and stored encrypted in cipher. A stored value of 0 means it
		// has not been computed yet.
		lock (AssemblyIntegrity.cipher)
		{
			long token = AssemblyIntegrity.cipher.LoadState();
			if (token == 0L)
			{
				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				List<byte> list = new List<byte>();
				AssemblyName assemblyName;
				try
				{
					assemblyName = executingAssembly.GetName();
				}
				catch
				{
					assemblyName = new AssemblyName(executingAssembly.FullName);
				}
				byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
				if (publicKeyToken != null && publicKeyToken.Length == 0)
				{
					publicKeyToken = null;
				}
				if (publicKeyToken != null)
				{
					list.AddRange(publicKeyToken);
				}
				// The hash input is the public key token (if any), the UTF-16 assembly name, then
				// eight bytes interleaving typeToken and mixedToken.
				list.AddRange(Encoding.Unicode.GetBytes(assemblyName.Name));
				int typeToken = AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity));
				int mixedToken = AssemblyIntegrity.TokenTypeB.ComputeTypeTokenB();
				list.Add((byte)(typeToken >> 8));
				list.Add((byte)(mixedToken >> 16));
				list.Add((byte)(typeToken >> 16));
				list.Add((byte)(mixedToken >> 24));
				list.Add((byte)typeToken);
				list.Add((byte)mixedToken);
				list.Add((byte)(typeToken >> 24));
				list.Add((byte)(mixedToken >> 8));
				int count = list.Count;
				// Each byte is mixed with add, shift and XOR, and list entries are zeroed after
				// use.
				ulong hash = 0UL;
				for (int i = 0; i != count; i++)
				{
					hash += list[i];
					hash += hash << 20;
					hash ^= hash >> 12;
					list[i] = 0;
				}
				hash += hash << 6;
				hash ^= hash >> 22;
				hash += hash << 30;
				token = (long)hash;
				// If this XOR ever gives 0, the token is recomputed on every call, because 0 means
				// not computed.
				token ^= -7260931528777278117L;
				AssemblyIntegrity.cipher.SaveState(token);
			}
			result = token;
		}
		return result;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool IsTrustedCaller()
	{
		return AssemblyIntegrity.IsCallerInAssembly();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool IsCallerInAssembly()
	{
		StackTrace stackTrace = new StackTrace();
		// Frame 3 counts from here through IsTrustedCaller and the calling method to that method's
		// caller. Adding or removing a wrapper changes which frame is checked. NoInlining keeps
		// the frame count stable.
		StackFrame frame = stackTrace.GetFrame(3);
		MethodBase methodBase = (frame == null) ? null : frame.GetMethod();
		Type type = (methodBase == null) ? null : methodBase.DeclaringType;
		return type != typeof(RuntimeMethodHandle) && type != null && type.Assembly == typeof(AssemblyIntegrity).Assembly;
	}

	private static int GetTypeToken(Type type)
	{
		return type.MetadataToken;
	}

	private static AssemblyIntegrity.TeaCipher cipher = new AssemblyIntegrity.TeaCipher();

	/// <summary>
	/// Holds one 64-bit value encrypted with 32 rounds under a fixed key. LoadState reverses
	/// SaveState. The constructor stores 0, so the first LoadState returns 0. Calls that fail the
	/// caller checks get a constant from LoadState, and SaveState ignores them.
	/// </summary>
	private sealed class TeaCipher
	{
		internal TeaCipher()
		{
			this.SaveState(0L);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal long LoadState()
		{
			if (Assembly.GetCallingAssembly() != typeof(TeaCipher).Assembly)
			{
				return 2918384L;
			}
			if (!AssemblyIntegrity.IsTrustedCaller())
			{
				return 2918384L;
			}
			int[] array = new int[4];
			array[3] = 0x01010101;
			array[1] = 0x02020202;
			array[2] = 0x03030303;
			array[0] = 0x04040404;
			int low = this.low;
			int high = this.high;
			int delta = -1640531527;
			// The starting sum is 32 × delta wrapped to 32 bits, so decryption runs the rounds in
			// reverse.
			int sum = -957401312;
			for (int i = 0; i != 32; i++)
			{
				high -= (low << 4 ^ low >> 5) + low ^ sum + array[sum >> 11 & 3];
				sum -= delta;
				low -= (high << 4 ^ high >> 5) + high ^ sum + array[sum & 3];
			}
			for (int j = 0; j != 4; j++)
			{
				array[j] = 0;
			}
			ulong value = (ulong)high << 32;
			value |= (uint)low;
			return (long)value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SaveState(long value)
		{
			if (Assembly.GetCallingAssembly() != typeof(AssemblyIntegrity.TeaCipher).Assembly)
			{
				return;
			}
			if (!AssemblyIntegrity.IsTrustedCaller())
			{
				return;
			}
			int[] array = new int[4];
			array[1] = 0x02020202;
			array[0] = 0x04040404;
			array[2] = 0x03030303;
			array[3] = 0x01010101;
			int low = (int)value;
			int high = (int)(value >> 32);
			int delta = -1640531527;
			int sum = 0;
			for (int i = 0; i != 32; i++)
			{
				low += (high << 4 ^ high >> 5) + high ^ sum + array[sum & 3];
				sum += delta;
				high += (low << 4 ^ low >> 5) + low ^ sum + array[sum >> 11 & 3];
			}
			for (int j = 0; j != 4; j++)
			{
				array[j] = 0;
			}
			this.low = low;
			this.high = high;
		}

		private int low;

		private int high;
	}

	private sealed class TokenSeed
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeSeedToken()
		{
			return AssemblyIntegrity.TokenMixer.MixThird(AssemblyIntegrity.TokenMixer.MixFirst(AssemblyIntegrity.TokenTypeE.ComputeTypeTokenE() ^ 527758446, AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenTypeA))), AssemblyIntegrity.TokenMixer.MixSecond(AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenTypeB)) ^ AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenTypeC)), 1278802706));
		}
	}

	/// <summary>
	/// All mixers wrap around on overflow instead of throwing.
	/// </summary>
	private static class TokenMixer
	{
		internal static int MixFirst(int first, int second)
		{
			return unchecked(first ^ (second - 857903478));
		}

		internal static int MixSecond(int first, int second)
		{
			return unchecked((first + 177831253) ^ (second - 940680601));
		}

		internal static int MixThird(int first, int second)
		{
			return unchecked(first ^ ((second - 416625641) ^ (first - second)));
		}
	}

	private sealed class TokenTypeA
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeTypeTokenA()
		{
			return AssemblyIntegrity.TokenMixer.MixThird(AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenTypeA)), AssemblyIntegrity.TokenMixer.MixFirst(AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenTypeB)), AssemblyIntegrity.TokenMixer.MixSecond(AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenTypeE)), AssemblyIntegrity.TokenMixer.MixThird(AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenSeed)), AssemblyIntegrity.TokenMixer.MixFirst(AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenTypeD)), AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenTypeC)))))));
		}
	}

	private sealed class TokenTypeB
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeTypeTokenB()
		{
			// These values depend only on the metadata tokens of the nested types. Adding,
			// removing or reordering types changes the result. The calls between types do not form
			// a cycle.
			return AssemblyIntegrity.TokenMixer.MixThird(AssemblyIntegrity.TokenMixer.MixSecond(AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenTypeE)), AssemblyIntegrity.TokenMixer.MixThird(AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenTypeB)), AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenTypeD)))), AssemblyIntegrity.TokenTypeC.ComputeTypeTokenC());
		}
	}

	private sealed class TokenTypeC
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeTypeTokenC()
		{
			return AssemblyIntegrity.TokenMixer.MixFirst(AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenTypeC)), AssemblyIntegrity.TokenMixer.MixThird(AssemblyIntegrity.TokenMixer.MixSecond(AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenTypeD)), AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenTypeB))), AssemblyIntegrity.TokenMixer.MixThird(AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenSeed)) ^ -1226950623, AssemblyIntegrity.TokenTypeD.ComputeTypeTokenD())));
		}
	}

	private sealed class TokenTypeD
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeTypeTokenD()
		{
			return AssemblyIntegrity.TokenMixer.MixSecond(AssemblyIntegrity.TokenMixer.MixSecond(AssemblyIntegrity.TokenSeed.ComputeSeedToken(), AssemblyIntegrity.TokenMixer.MixFirst(AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenTypeD)), AssemblyIntegrity.TokenTypeE.ComputeTypeTokenE())), AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenTypeC)));
		}
	}

	private sealed class TokenTypeE
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeTypeTokenE()
		{
			return AssemblyIntegrity.TokenMixer.MixFirst(AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenSeed)), AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenTypeA)) ^ AssemblyIntegrity.TokenMixer.MixSecond(AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenTypeE)), AssemblyIntegrity.TokenMixer.MixThird(AssemblyIntegrity.GetTypeToken(typeof(AssemblyIntegrity.TokenTypeC)), AssemblyIntegrity.TokenTypeA.ComputeTypeTokenA())));
		}
	}
}
