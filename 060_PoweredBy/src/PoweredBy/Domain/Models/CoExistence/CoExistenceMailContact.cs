namespace PoweredBy.Domain.Models.CoExistence;

/// <summary>
/// A mail contact read from the remote organization, to be created in the local directory.
/// </summary>
public class CoExistenceMailContact
{
    public string Name { get; set; }

    public string Email { get; set; }

    public override string ToString()
    {
        return $"{Name} <{Email}>";
    }
}
