/// <summary>
/// Exception for Box failures that can carry an HTTP status code and a parsed BoxError, each set
/// and read through explicit getter and setter methods after construction.
/// </summary>
[System.Serializable]
internal sealed class BoxException : System.Exception
{
    private System.Net.HttpStatusCode statusCode;

    private mireza.Migration.Box.BoxError error;

    public BoxException()
    {
    }

    public BoxException(string message) : base(message)
    {
    }

    public BoxException(string message, System.Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// Attaches the error at construction, but the status code keeps its default value until
    /// SetStatusCode is called.
    /// </summary>
    public BoxException(string message, mireza.Migration.Box.BoxError boxError) : base(message)
    {
        SetError(boxError);
    }

    /// <summary>
    /// Restores only the base Exception data from info; statusCode and error are not read here, so
    /// they hold default values after deserialization.
    /// </summary>
    protected BoxException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
    }

    /// <summary>
    /// Returns default(HttpStatusCode), numeric 0, if SetStatusCode was never called.
    /// </summary>
    public System.Net.HttpStatusCode GetStatusCode()
    {
        return statusCode;
    }

    public void SetStatusCode(System.Net.HttpStatusCode value)
    {
        statusCode = value;
    }

    public mireza.Migration.Box.BoxError GetError()
    {
        return error;
    }

    public void SetError(mireza.Migration.Box.BoxError value)
    {
        error = value;
    }
}
