/*
 * Forwards weather and time changes reported by the game mod as networked events tied to an Area
 * entity. Start registers one handler per event type with the mapped event manager. Each handler
 * looks up the event's area id, copies the event's fields into the networked event of the same
 * name and raises it. When the id matches no Area, the event is dropped without logging. A module
 * initializer holds the service in the registry, and the started flag keeps the handlers from
 * being registered twice.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using OblivionMpCSharpMod.GameEvents;
using BraviLor.Api.Mapping.Events;
using BraviLor.SDK.Archetypes.Core;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Client.Entities;
using BraviLor.SDK.Events;
using BraviLor.SDK.Services;

namespace OblivionMP.SDK.Events.Bridges;

/// Translates the game mod's per-area events from the local DLL
/// to the replicated area events.
[Service]
internal sealed class AreaEventsBridge(
    IEntities entities,
    IMappedEventManager eventManager,
    INetworkedEvents networkedEvents) : IStartedService
{
    IEntities entities = entities;
    IMappedEventManager eventManager = eventManager;
    INetworkedEvents networkedEvents = networkedEvents;

    private readonly ServiceSwitch _switch = new();

    public bool Enabled => _switch.On;

    ServiceSwitch IService.Switch => _switch;

    void IService.Switched(bool enabled)
    { }

    private bool _started;

    void IStartedService.Start()
    {
        // The flag is never cleared, so a second Start registers nothing and each handler is
        // registered once per instance.
        if (_started)
            return;

        _started = true;

        Start();
    }

    private void Start()
    {
        // The bridge is passed in as handler state instead of being captured, so the lambda
        // captures nothing.
        eventManager.RegisterEcsEventHandler<WeatherChangeEvent, AreaEventsBridge>(
            (@event, self) => self.SendRequestWeatherChange(@event),
            this
        );

        eventManager.RegisterEcsEventHandler<TimeChangeEvent, AreaEventsBridge>(
            (@event, self) => self.SendRequestTimeChange(@event),
            this
        );
    }

    private void SendRequestWeatherChange(WeatherChangeEvent @event)
    {
        if (!entities.TryLookup(@event.AreaId, out Area area))
            return;

        // The type is fully qualified because the game mod's event of the same name is in scope
        // through its using directive.
        networkedEvents.Raise(new OblivionMP.SDK.Common.Events.WeatherChangeEvent
        {
            Area = area,
            WeatherFormId = @event.WeatherFormId,
            TransitionRatio = @event.TransitionRatio,
        });
    }

    private void SendRequestTimeChange(TimeChangeEvent @event)
    {
        if (!entities.TryLookup(@event.AreaId, out Area area))
            return;

        networkedEvents.Raise(new OblivionMP.SDK.Common.Events.TimeChangeEvent
        {
            Area = area,
            GameDaysPassed = @event.GameDaysPassed,
            GameHour = @event.GameHour,
            TimeScale = @event.TimeScale
        });
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class Registration
    {
        private static bool _registered;

        [ModuleInitializer]
        public static void Register()
        {
            // Guards against the initializer running more than once, so the service is held a
            // single time.
            if (_registered)
                return;

            _registered = true;

            ServiceRegistry.Hold<AreaEventsBridge>();
        }
    }
}
