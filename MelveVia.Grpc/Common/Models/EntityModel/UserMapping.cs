namespace MelveVia.Grpc.Common.Models.EntityModel
{
    /// <summary>
    /// The source-to-target user mapping of a connection test (callers only pass it around).
    /// </summary>
    public class UserMapping
    {
    }
}
