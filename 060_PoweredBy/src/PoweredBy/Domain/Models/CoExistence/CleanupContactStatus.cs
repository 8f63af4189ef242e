/*
 * Lists outcomes of a contact cleanup; None is 0, and the others step by ten.
 */
namespace PoweredBy.Domain.Models.CoExistence;

public enum CleanupContactStatus
{
	None, Error = 10, NotFound = 20, CoExistenceAttributeNotFound = 30, Removed = 40
}
