/*
 * Declares int-keyed storage of platform connections, plus reading and deleting all connections of
 * a customer by its Guid.
 */
using System;
using System.Collections.Generic;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories {
    public interface IPlatformConnectionRepository : IRepository<PlatformConnectionEntry, int> {
        IEnumerable<PlatformConnectionEntry> GetByCustomerId(Guid customerId);
        void DeleteByCustomerId(Guid customerId);
    }
}
