/*
 * Abstract base for the WMI-tagged models; each subclass supplies a display Title.
 */
namespace mireza.Migration.Core.Windows.WorkstationHealth.Models;


public abstract class WmiInfoModel
{
    public abstract string Title { get; }
}
