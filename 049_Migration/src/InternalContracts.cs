/*
 * Declares internal contracts: a pair of ints, a block transformer, record sources, row cursors,
 * an entry container for GData AbstractEntry, a Drive auth interceptor built from Google's HTTP
 * interceptor, handler and initializer interfaces, and several delegates. The typed cursor extends
 * both the plain cursor and IReleasable. ICursorSource supplies a typed cursor through
 * GetEnumerator alongside the untyped one from IHasCursor.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using Google.Apis.Http;
using Google.GData.Client;

internal struct IntPair
{
  public int First;

  public int Second;
}

internal interface IBlockTransformer
{
  int GetInputBlockSize();

  int GetOutputBlockSize();

  /// <summary>
  /// Reads inputCount bytes from input starting at inputOffset and writes into output starting at
  /// outputOffset, with a RandomNumberGenerator supplied by the caller.
  /// </summary>
  int TransformBlock(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset, RandomNumberGenerator random);
}

internal interface IRecordSource
{
  int GetRecordCount();

  byte[] GetRecordBytes();

  long GetTotalBytes();
}

internal interface IRowCursor
{
  bool MoveNext();

  object GetCurrentItem();

  void Reset();
}

internal interface IReleasable
{
  void Release();
}

internal interface IHasCursor
{
  IRowCursor GetCursor();
}

internal delegate List<string> StringListSelector(string value);

internal interface ITypedRowCursor<T> : IRowCursor, IReleasable
{
  /// <summary>
  /// The new modifier hides IRowCursor.GetCurrentItem, so callers holding this interface get T
  /// while callers through IRowCursor get object; implementers must provide both.
  /// </summary>
  new T GetCurrentItem();
}

internal interface IEntryContainer
{
  AbstractEntry GetEntry();

  void SetEntry(AbstractEntry entry);

  string GetLabel();

  void SetLabel(string label);
}

internal interface IDriveAuthInterceptor : IHttpExecuteInterceptor, IHttpUnsuccessfulResponseHandler, IConfigurableHttpClientInitializer
{
  string GetAccountName();
}

internal delegate void DriveFileCallback(Google.Apis.Drive.v2.Data.File file, string first, string second);

internal delegate string StringTransform(string value);

internal interface ICursorSource<T> : IHasCursor
{
  ITypedRowCursor<T> GetEnumerator();
}

internal delegate void ThreeStringAction(string first, string second, string third);
