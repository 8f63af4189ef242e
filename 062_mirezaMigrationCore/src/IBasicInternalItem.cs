namespace mireza.Migration.Core
{
    /// <summary>
    /// A stored per-user setting (signature, filter, delegate...) that the settings migrators load
    /// by id and hand on as a value with its extra information.
    /// </summary>
    public interface IBasicInternalItem
    {
        string UserId { get; set; }

        string Value { get; set; }

        string ExtraInfo { get; set; }

        bool Load(string id);
    }
}
