/*
 * Declares one parameterless call that processes logs and returns nothing.
 */
namespace PoweredBy.Domain.Flamingo;

public interface IWindowUpdatesLogManager
{
	void ProcessLogs();
}
