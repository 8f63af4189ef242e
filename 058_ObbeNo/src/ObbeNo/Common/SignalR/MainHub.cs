/*
 * An authorized SignalR hub that tracks live clients. On connect it records the connection id with
 * the user, and on disconnect it drops that id, before calling the base hub. The registry is
 * static and created once, so all hub instances share it.
 */
namespace PoweredBy.Common.SignalR;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using NLog;

/// <summary>
/// Signal R Hub
/// </summary>
[Authorize]
public partial class MainHub : Hub
{
	static readonly Logger _logger = LogManager.GetLogger("ObbeNo.Migrator.Api.MainHub");

	#region Constructors

	/// <summary>
	/// Constructor
	/// </summary>
	static MainHub()
	{
		Connections = new SignalRConnections();
	}

	#endregion

	#region Properties

	/// <summary>
	/// Gets the connections.
	/// </summary>
	public static ISignalRConnections Connections { get; private set; }

	#endregion

	#region Methods

	public override async Task OnConnectedAsync()
	{
		LogClientEvent("Client connected");
		Connections.AddUser(Context.ConnectionId, Context.User);
		await base.OnConnectedAsync();
	}

	public override async Task OnDisconnectedAsync(Exception? exception)
	{
		LogClientEvent("Client disconnected");
		Connections.RemoveUser(Context.ConnectionId);
		await base.OnDisconnectedAsync(exception);
	}

	#endregion
}
