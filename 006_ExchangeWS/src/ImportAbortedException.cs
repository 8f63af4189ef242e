/*
 * Exception for an aborted import. Its constructors pass the message through, format it with
 * string.Format, or append a source id. Only the message-and-fileid constructor keeps the
 * unformatted message for GetFormatTemplate, which otherwise returns null.
 */
using System;

internal sealed class ImportAbortedException : System.Exception
{
    private string FormatTemplate;

    public ImportAbortedException()
    {

    }

    public ImportAbortedException(string message) : base(message)
    {

    }

    public ImportAbortedException(string message, params object[] args) : base(string.Format(message, args))
    {

    }

    public ImportAbortedException(string message, System.Exception innerException) : base(message, innerException)
    {

    }

    /// <summary>
    /// Two string arguments bind here rather than to the params overload. For example, "Bad row"
    /// with "A7" gives "Bad row Unique Source Id: A7".
    /// </summary>
    public ImportAbortedException(string message, string fileid) : base(String.Format("{0} Unique Source Id: {1}", message, fileid))
    {
        SetFormatTemplate(message);
    }

    public ImportAbortedException(string message, System.Exception innerException, params object[] args) : base(string.Format(message, args), innerException)
    {

    }

    public string GetFormatTemplate()
    {
        return FormatTemplate;
    }

    private void SetFormatTemplate(string formatTemplate)
    {
        FormatTemplate = formatTemplate;
    }
}
