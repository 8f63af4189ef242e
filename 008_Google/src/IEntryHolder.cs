using Google.GData.Client;

/// <summary>
/// Holds the GData entry that a mapper builds, so batches can collect the entries of many mappers.
/// </summary>
internal interface IEntryHolder
{
    AbstractEntry GetEntry();

    void SetEntry(AbstractEntry entry);
}
