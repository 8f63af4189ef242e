using mireza.Common.Exceptions;
using System;

namespace mireza.Migration.SharePoint.Exceptions
{
    /// <summary>The user's OneDrive for Business (personal site) was not found or never provisioned.</summary>
    [Serializable]
    public class CsomMySiteReaderException : Exception
    {
        public CsomMySiteReaderException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }
    }
}
