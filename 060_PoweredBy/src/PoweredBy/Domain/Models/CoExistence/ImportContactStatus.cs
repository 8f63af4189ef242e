/*
 * Lists outcomes of a contact import; None is 0, and Error, Exists and Created step by ten.
 */
namespace PoweredBy.Domain.Models.CoExistence;

public enum ImportContactStatus
{
	None, Error = 10, Exists = 20, Created = 30
}
