/*
 * Lists where an instance id is read from: registry or database.
 */
namespace PoweredBy.Domain.Jwt;

public enum InstanceIdSource
{
    Registry,
    Database
}
