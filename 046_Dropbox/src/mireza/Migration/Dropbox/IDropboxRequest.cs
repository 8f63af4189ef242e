/*
 * Declares the HTTP-level calls to Dropbox: opening a file stream over a byte range, reading a
 * file in chunks into a hashed resettable stream, and posting a request for a member with a chosen
 * request method.
 */
namespace mireza.Migration.Dropbox
{
    using mireza.Common;
    using mireza.Migration.Core;
    using System;
    using System.IO;
    using System.Net;

    public interface IDropboxRequest
    {
        /// <summary>
        /// adminMemberId is optional and defaults to null; from and to give the byte range asked
        /// for.
        /// </summary>
        Stream GetDropboxFileStream(InternalDocument document, string resourceUrl, long from, long to, string payLoad, string userTeamMemberId, string tempFile, string adminMemberId = null);

        /// <summary>
        /// Unlike the overload further down, this one takes the request wrapper factory and retry
        /// executer as arguments.
        /// </summary>
        Stream GetDropboxFileStreamChunk(IHttpWebRequestWrapperFactory httpWebRequestWrapperFactory, InternalDocument document, IRetryExecuter retryExecuter, int chunkSize, HashedResettableCryptoStreamWrapper hashedStream, Uri uri, WebHeaderCollection headers);

        void DownloadChunk(IHttpWebRequestWrapper httpWebRequestWrapper, HashedResettableCryptoStreamWrapper hashedStream);

        /// <summary>
        /// adminMemberId and pathRoot default to null.
        /// </summary>
        string PostRequest(
            string resourceUrl,
            string payLoad,
            string memberId,
            DropboxRequest.RequestMethod requestMethod,
            string adminMemberId = null,
            string pathRoot = null);

        Stream GetDropboxFileStreamChunk(
            InternalDocument document,
            int chunkSize, HashedResettableCryptoStreamWrapper
            hashedStream, Uri uri, WebHeaderCollection headers);
    }
}
