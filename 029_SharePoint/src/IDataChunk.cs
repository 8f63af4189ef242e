/// <summary>
/// Byte payload that exposes an int count and a separate long length.
/// </summary>
internal interface IDataChunk
{
    int GetCount();

    byte[] GetPayload();

    long GetLength();
}
