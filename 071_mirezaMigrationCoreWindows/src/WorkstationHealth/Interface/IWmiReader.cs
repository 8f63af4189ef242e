/*
 * Contract for reading a WMI-backed model of any type with a parameterless constructor.
 */
using System.Runtime.Remoting;

namespace mireza.Migration.Core.Windows.WorkstationHealth.Interface
{
    public interface IWmiReader
    {
        T Read<T>() where T : new();
    }
}
