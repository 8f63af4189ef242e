/*
 * Describes one configuration of a customer's domain: its stored configuration text, its name and
 * its parent configuration's name.
 */
using System;

namespace PoweredBy.DataAccess.Models;

public class ChangedConfigurationEntry
{
    public Guid Id { get; set; }
    public Guid CustomerId { get; set; }
    public string Domain { get; set; }
    public string Configuration { get; set; }
    public string Name { get; set; }
    public string ParentConfigurationName { get; set; }
}
