/*
 * Disposable byte store that is read and written by index and can flush itself and produce a
 * clone.
 */
using System;

internal interface IByteStream : IDisposable
{
    int GetPosition();

    void TryReadByte(int index, out byte value);

    void WriteByte(int index, ref byte value);

    void Flush();

    IByteStream Clone();
}
