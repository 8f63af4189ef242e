/*
 * Holds an attachment's id, name and content type, all nullable.
 */
using System.Text.Json.Serialization;

namespace mireza.Migration.Core;

public class ChatAttachment
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? ContentType { get; set; }
}
