/// <summary>
/// Represents an identifier together with its generation number.
/// </summary>
internal sealed class Ticket
{
    private int _id;
    private readonly int _generation;

    /// <summary>
    /// Contructs a new Ticket with the specified identifier and generation.
    /// </summary>
    /// <param name="id">The identifier</param>
    /// <param name="generation">The generation number</param>
    public Ticket(int id, int generation)
    {
        SetId(id);
        _generation = generation;
    }

    /// <summary>
    /// Gets the identifier.
    /// </summary>
    public int GetId()
    {
        return _id;
    }

    /// <summary>
    /// Sets the identifier.
    /// </summary>
    public void SetId(int id)
    {
        // Equality and the hash code both follow _id, so the id of a Ticket held as a dictionary
        // key or in a hash set must not change while it is there, or lookups will miss it.
        _id = id;
    }

    /// <summary>
    /// Gets the generation number.
    /// </summary>
    public int GetGeneration()
    {
        return _generation;
    }

    /// <summary>
    /// Compares the current object to another Ticket to determine if they are the same.
    /// </summary>
    /// <param name="obj">The object with which to compare the current object.</param>
    /// <returns></returns>
    public override bool Equals(object obj)
    {
        // Null or any non-Ticket object compares unequal.
        var typeObj = obj as Ticket;

        if (ReferenceEquals(typeObj, null))
        {
            return false;
        }
        else
        {
            return IdEquals(typeObj);
        }            
    }

    /// <summary>
    /// Indicates whether the current object has the same identifier as another object.
    /// </summary>
    /// <param name="other">The object to compare with the current object.</param>
    /// <returns></returns>
    public bool IdEquals(Ticket other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }

        // The generation is ignored here, so tickets with the same id and different generations
        // are equal.
        return other.GetId() == GetId();
    }

    public static bool operator == (Ticket x, Ticket y)
    {
        // This also makes two null references equal.
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        // A null reference never equals a Ticket.
        if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
        {
            return false;
        }

        return x.IdEquals(y);
    }

    public static bool operator != (Ticket x, Ticket y)
    {
        return !(x == y);
    }

    /// <summary>
    /// Gets the hash code.
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
        return GetId().GetHashCode();
    }

    /// <summary>
    /// Converts the Ticket to a string.
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        return GetId().ToString();
    }
}
