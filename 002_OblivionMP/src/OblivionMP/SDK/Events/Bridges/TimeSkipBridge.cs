/*
 * Applies the configured wait-menu setting to the native sleep/wait control at startup and logs
 * it, then forwards each local time-skip request event to the server as a networked event. Startup
 * runs once behind a flag, and a module initializer holds the service type in the service
 * registry.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod;
using OblivionMpCSharpMod.GameEvents;
using BraviLor.Api.Mapping.Events;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Events;
using BraviLor.SDK.Services;

namespace OblivionMP.SDK.Events.Bridges;

/// <summary>
/// Time-skip (sleep/wait) coordination for multiplayer. Applies the configured wait-menu setting at
/// startup and reports the local player's skip requests to the server as a networked event.
/// </summary>
[Service]
internal sealed class TimeSkipBridge : IService, IStartedService
{
	private const bool DebugBuild = false;

	readonly ClientConfig config;
	readonly NativeSleepWaitControl sleepWait;
	readonly IMappedEventManager eventManager;
	readonly INetworkedEvents networkedEvents;
	readonly ILogger logger;

	readonly ServiceSwitch _switch = new();
	bool _started;

	public TimeSkipBridge(ClientConfig config, NativeSleepWaitControl sleepWait,
		IMappedEventManager eventManager, INetworkedEvents networkedEvents, ILogger logger)
	{
		this.config = config;
		this.sleepWait = sleepWait;
		this.eventManager = eventManager;
		this.networkedEvents = networkedEvents;
		this.logger = logger;
	}

	void Start()
	{
		var hidden = config.HideWaitMenu;
		sleepWait.SetHideWaitMenu(hidden);
		logger.LogInformation("The wait menu is {State} (HideWaitMenu {Setting}, debug build {DebugBuild})",
			hidden ? "hidden" : "shown", config.HideWaitMenu, DebugBuild);

		// The lambda is static and receives this as state, so no closure is captured; each
		// matching event goes through SendTimeSkipRequest.
		eventManager.RegisterEcsEventHandler<TimeSkipRequestEvent, TimeSkipBridge>(static (@event, self) =>
			self.SendTimeSkipRequest(@event), this);
	}

	void SendTimeSkipRequest(TimeSkipRequestEvent @event)
	{
		// Hours is copied as is and a nonzero Sleeping becomes true, so Hours 8 with Sleeping 1 is
		// sent as Hours 8, Sleeping true.
		networkedEvents.Raise(new OblivionMP.SDK.Common.Events.TimeSkipRequestEvent
		{
			Hours = @event.Hours,
			Sleeping = @event.Sleeping != 0,
		});
	}

	public bool Enabled => _switch.On;
	ServiceSwitch IService.Switch => _switch;
	void IService.Switched(bool enabled) { }
	void IStartedService.Start()
	{
		// A repeated Start would register the handler again and send each request twice.
		if (_started) return;
		_started = true;
		Start();
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal static class Registration
	{
		private static bool _registered;
		[ModuleInitializer]
		public static void Register()
		{
			if (_registered) return;
			_registered = true;
			ServiceRegistry.Hold<TimeSkipBridge>();
		}
	}
}
