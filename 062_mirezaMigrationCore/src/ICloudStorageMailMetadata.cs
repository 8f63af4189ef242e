namespace mireza.Migration.Core
{
    /// <summary>
    /// Marks the mail metadata that is kept beside a message in cloud storage; MappedType maps the
    /// properties of the types that carry it by name.
    /// </summary>
    public interface ICloudStorageMailMetadata
    {
    }
}
