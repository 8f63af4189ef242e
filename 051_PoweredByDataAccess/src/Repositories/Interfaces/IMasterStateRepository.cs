/*
 * State entities scoped by machine name: read all, update one, or clear all for a machine.
 */
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IMasterStateRepository
{
    IEnumerable<MasterStateEntity> GetAll(string machineName);
    void Update(MasterStateEntity entity);
    void ClearAll(string machineName);
}
