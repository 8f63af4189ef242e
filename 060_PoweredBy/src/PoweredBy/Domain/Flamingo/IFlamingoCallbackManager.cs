using System.Threading.Tasks;
using mireza.Migration.Core;
using MelveVia.Grpc.Common.Interfaces;
using System;

namespace PoweredBy.Domain.Flamingo;

/// <summary>
/// Callbacks and activity tracking sent to the hosting portal, plus shared-user invitations and
/// blocking.
/// </summary>
public interface IFlamingoCallbackManager
{
	/// <summary>
	/// Sends callback request to flamingo with APIAddress equals to hostName.
	/// </summary>
	/// <param name="hostName">The address for flamingo callback request.</param>
	Task FlamingoAddressCallbackAsync( string hostName );

	/// <summary>
	/// Activity is reported under a domain, so callers must pass the domain the activity belongs
	/// to.
	/// </summary>
	Task TrackUserActivityAsync( string domain,  FlamingoActivityItem activityItem );

	Configuration GetFirstConfigurationByCustomerId( Guid customerId );

	void CheckIsFlamingoVersion();

	Task TrackInfrastructureActivityAsync( FlamingoInfrastructureActivityItem activityItem );

	/// <summary>
	/// Reports this server's address along with its primary role and update and defender state.
	/// </summary>
	Task FlamingoMultiServerAddressCallbackAsync( bool isPrimary, string hostName, bool windowsUpdateDisabled, bool windowsDefenderInstalled );

	Task InviteSharedUser( string domain, InviteSharedUserModel user );

	Task BlockSharedUser( string domain, BlockSharedUserModel user );
}
