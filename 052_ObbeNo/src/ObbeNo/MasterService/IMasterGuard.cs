/*
 * Contract for detecting, registering and locating a running master instance.
 */
namespace PoweredBy.MasterService
{
    public interface IMasterGuard
    {
        bool IsThereRunningMaster();

        void RegisterMasterStart();

        string GetPrimaryHostName();
    }
}
