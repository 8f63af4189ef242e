namespace PoweredBy.Common.Models;

using MelveVia.Grpc.Common.Models.Enums;

/// <summary>
/// A model structure keeping record about whether secondary services required update operations
/// </summary>
public class SecondaryServicePendingState
{
	#region Properties

	/// <summary>
	/// Specifying what operations is pending for destination migration service
	/// </summary>
	public PendingOperation PendingOperation { get; private set; }

	#endregion

	#region Public methods

	/// <summary>
	/// Add specified operation type for pending queue
	/// </summary>
	public void AddPendingOperation(PendingOperation toAdd)
	{
		// Treats PendingOperation as bit flags. The OR runs only when at least one requested bit
		// is missing. Example: state 1, add 3, gives 3.
		if ((PendingOperation & toAdd) != toAdd)
		{
			this.PendingOperation = this.PendingOperation | toAdd;
		}
	}

	/// <summary>
	/// Remove specified operation type from pending queue
	/// </summary>
	public void RemovePendingOperation(PendingOperation toRemove)
	{
		if ((PendingOperation & toRemove) == toRemove)
		{
			// Clears the bits only when every requested bit is set. Example: state 1, remove 3,
			// leaves 1 unchanged rather than clearing bit 1.
			this.PendingOperation = this.PendingOperation & ~toRemove;
		}
	}

	#endregion
}
