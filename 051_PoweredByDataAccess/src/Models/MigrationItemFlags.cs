/*
 * One bit per item kind, so kinds combine with bitwise OR; Mail | Drive is 9.
 */
using System;

namespace PoweredBy.DataAccess.Models
{
    [Flags]
    public enum MigrationItemFlags
    {
        None = 0,
        Mail = 1 << 0,
        Calendar = 1 << 1,
        Contacts = 1 << 2,
        Drive = 1 << 3,
        Notes = 1 << 4,
        Sites = 1 << 5,
        Tasks = 1 << 6,
    }
}
