/*
 * Lets an object save its state as a string and later restore it from such a string.
 */
namespace PoweredBy.MasterService
{
    public interface IRestorable
    {
        string GetState();

        void RestoreState(string state);
    }
}
