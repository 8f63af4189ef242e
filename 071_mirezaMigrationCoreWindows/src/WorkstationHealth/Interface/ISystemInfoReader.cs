/*
 * Generic contract for a component that produces one snapshot of system information as a T.
 */
namespace mireza.Migration.Core.Windows.WorkstationHealth.Interface
{
    public interface ISystemInfoReader<T>
    {
        T Read();
    }
}
