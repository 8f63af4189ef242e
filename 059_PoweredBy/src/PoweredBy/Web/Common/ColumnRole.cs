/// <summary>
/// The role a ConfigBindingAttribute gives an action parameter or a model property: which value
/// AuthorizeActionAttribute reads (ConfigurationId, ProjectId, ArchiveId...) or how it is bound.
/// </summary>
public enum ColumnRole
{
    None = 0,
    ConfigurationId,
    ProjectId,
    ArchiveId,
    Archive,
    Configuration,
    ConfigurationModel,
    Customer,
    Identifier,
    Key,
    Model,
    Parameters,
    Binary,
    Full,
    MigrateOnly,
    NoLogging,
    NonEmptyGuid,
    NotNull,
    PositiveNumber,
    Required,
    Trim
}
