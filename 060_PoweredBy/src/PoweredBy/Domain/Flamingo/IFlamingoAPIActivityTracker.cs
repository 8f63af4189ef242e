using System.Threading.Tasks;
using MelveVia.Grpc.Common.Interfaces;

namespace PoweredBy.Domain.Flamingo
{
	/// <summary>
	/// Reports user log-in and log-off activity to the hosting portal. Each call is asynchronous
	/// and carries the caller's user context and user name.
	/// </summary>
	public interface IFlamingoAPIActivityTracker
	{
		/// <summary>
		/// Tracks the user log-in activity
		/// </summary>
		/// <param name="userContext">The user context for log-in action</param>
		/// <param name="userName">The user name</param>
		public Task TrackLogIn( IUserContext userContext, string userName );

		/// <summary>
		/// Tracks the user log-off activity
		/// </summary>
		/// <param name="userContext">The user context for log-off action</param>
		/// <param name="userName">The user name</param>
		public Task TrackLogOff( IUserContext userContext, string userName );
	}
}
