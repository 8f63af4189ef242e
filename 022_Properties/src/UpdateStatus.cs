/// <summary>
/// State of one machine's upgrade in the upgrade grids (UpdateForm, UpgradeForm): every machine
/// starts NotUpdated, turns Updating while its remote run goes on, and ends Updated or Failed.
/// </summary>
public enum UpdateStatus
{
    NotUpdated,
    Updating,
    Updated,
    Failed
}
