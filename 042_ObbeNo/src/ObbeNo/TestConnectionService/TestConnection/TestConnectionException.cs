/*
 * Exception for failed connection tests that carries a TestConnectionStatus; the status is Failed
 * unless a constructor is given another value.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace PoweredBy.TestConnectionService.TestConnection;

[Serializable]
public class TestConnectionException : Exception
{
    private readonly TestConnectionStatus status = TestConnectionStatus.Failed;

    public TestConnectionException()
        : base()
    {
    }

    public TestConnectionException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// A call that passes only a message binds to the one-argument overload, because C# prefers
    /// candidates with no omitted defaults, so the status keeps the initializer's Failed.
    /// </summary>
    public TestConnectionException(string message, TestConnectionStatus status = TestConnectionStatus.Failed)
        : base(message)
    {
        this.status = status;
    }

    public TestConnectionException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public TestConnectionException(string message, Exception innerException, TestConnectionStatus status = TestConnectionStatus.Failed)
        : base(message, innerException)
    {
        this.status = status;
    }

    public TestConnectionStatus Status => status;
}
