/*
 * Id and name pair identifying a connection configuration.
 */
using System;

namespace PoweredBy.DataAccess.Models;

public class ConnectionConfigInfoEntry
{
    public Guid Id { get; set; }
    public string Name { get; set; }
}
