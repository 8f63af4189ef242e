/*
 * Declares internal contracts that have no implementation in this file: a byte container read and
 * written by index, a block transform that takes a random generator, a random source, a user
 * export task, and a layered enumerator scheme. The mutable IntRange struct is the only concrete
 * type.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Zimbra;

internal interface IByteStream : IDisposable
{
    int GetSize();

    void ReadByteAt(int index, out byte value);

    void WriteByteAt(int index, ref byte value);

    void Flush();

    IByteStream Duplicate();
}

internal interface IBlockCipher
{
    int GetBlockSize();

    int GetKeySize();

    int TransformBlock(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset, RandomNumberGenerator random);
}

internal struct IntRange
{
    public int Start;

    public int End;
}

internal interface IRandomSource
{
    int NextInt32();

    byte[] NextBytes();

    long NextInt64();
}

internal interface IRewindable
{
    void Rewind();
}

internal interface ITypedEnumerator<T0> : IUntypedEnumerator, IRewindable
{
    /// <summary>
    /// Together with the new modifier, this hides IUntypedEnumerator.Current. Callers holding the
    /// typed interface get a T0, while a cast to IUntypedEnumerator still reaches the
    /// object-returning form.
    /// </summary>
    [SpecialName]
    new T0 Current();
}

/// <summary>
/// An implementer supplies two entry points: this typed GetEnumerator and the untyped
/// OpenEnumerator it inherits from IEnumeratorProvider.
/// </summary>
internal interface IItemSource<T0> : IEnumeratorProvider
{
    ITypedEnumerator<T0> GetEnumerator();
}

internal interface IItemExportTask
{
    void Initialize(ZimbraService zimbraService, string value);

    bool Accepts(string value);

    bool Prepare(UserStatistics statistics);

    /// <summary>
    /// Execute takes IUserStatistics, while Prepare takes the concrete UserStatistics class.
    /// </summary>
    bool Execute(IUserStatistics statistics, bool asyncWrite, IDbAccess dbAccess);

    string GetDescription();

    long OriginalSize
    {
        get;
    }

    string MessageId
    {
        get;
    }
}

internal interface IEnumeratorProvider
{
    IUntypedEnumerator OpenEnumerator();
}

internal interface IUntypedEnumerator
{
    bool MoveNext();

    object Current();

    void Reset();
}
