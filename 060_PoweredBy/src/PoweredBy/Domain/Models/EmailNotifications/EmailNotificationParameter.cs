/*
 * Describes an email notification parameter whose Name is fixed at construction as the enum member
 * name of its Type.
 */
using PoweredBy.Common.Models;

namespace PoweredBy.Domain.Models.EmailNotifications;

public class EmailNotificationParameter
{
    public EmailNotificationParameter(EmailNotificationParameterType type, bool isbody = false)
    {
        // Enum.GetName returns null for a value that is not a defined member, so Name can be null.
        SetName(Enum.GetName(typeof(EmailNotificationParameterType), type));
        Type = type;
        IsBody = isbody;
    }


    public string Name { get; private set; }

    private void SetName(string name)
    {
        Name = name;
    }

    public string Description { get; set; }
    public EmailNotificationParameterType Type { get; set; }
    public bool IsBody { get; set; } = false;
}
