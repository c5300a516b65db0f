/*
 * Registers every game-event component type with the native component registry. Register makes one
 * RegisterComponent call per event type, 35 in all, and hands over that type's default value. It
 * holds no state, so the same types go to whatever registry is passed in, in the order written.
 */
using BraviLor.Api.ECS.Registry;

using System.Diagnostics.CodeAnalysis;
using BraviLor.Api.Idents;

using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Values;

using BraviLor.Api.Multiplayer.ECS.Registry;

using OblivionMpCSharpMod.ECS.Entities;
using OblivionMpCSharpMod.ECS.Values;
using OblivionMpCSharpMod.ECS.Components;

using OblivionMpCSharpMod.GameEvents;

namespace OblivionMpCSharpMod.Mappings;

/// <summary>
/// Implements INativeComponentRegistration and has no fields or constructor logic, so Register is
/// its only behavior.
/// </summary>
internal class OblivionEventsRegistration : INativeComponentRegistration
{
    /// <summary>
    /// Each call passes default(T), so the registry receives a typed value that carries no event
    /// data. A new event type needs its own line here; otherwise this method never registers it.
    /// </summary>
    public void Register(INativeComponentRegistry registry)
    {
        registry.RegisterComponent(default(MeleeHitEvent));
        registry.RegisterComponent(default(ShieldBashHitEvent));
        registry.RegisterComponent(default(CharacterRebirthEvent));
        registry.RegisterComponent(default(GameSaveRequestedEvent));
        registry.RegisterComponent(default(GameLoadedEvent));
        registry.RegisterComponent(default(CharacterDiedEvent));
        registry.RegisterComponent(default(HealthChangedEvent));
        registry.RegisterComponent(default(ItemTransferRequestedEvent));
        registry.RegisterComponent(default(LockChangeRequestedEvent));
        registry.RegisterComponent(default(LockpickRequestedEvent));
        registry.RegisterComponent(default(LockpickReleasedEvent));
        registry.RegisterComponent(default(DoorTransitionRequestedEvent));
        registry.RegisterComponent(default(LockpickAcceptedEvent));
        registry.RegisterComponent(default(ScriptEventDetectedEvent));
        registry.RegisterComponent(default(ScriptEventReceivedEvent));
        registry.RegisterComponent(default(PresenceChangeRequestedEvent));
        registry.RegisterComponent(default(SequenceChangeRequestedEvent));
        registry.RegisterComponent(default(ScriptVariablesChangeRequestedEvent));
        registry.RegisterComponent(default(LinkedPathPointsChangeRequestedEvent));
        registry.RegisterComponent(default(PlacementChangeRequestedEvent));
        registry.RegisterComponent(default(SpellCastEvent));
        registry.RegisterComponent(default(SpellReleaseCastEvent));
        registry.RegisterComponent(default(ProjectileAimUpdateEvent));
        registry.RegisterComponent(default(BowReleaseEvent));
        registry.RegisterComponent(default(PlayerConsumeEvent));
        registry.RegisterComponent(default(TimeSkipRequestEvent));
        registry.RegisterComponent(default(TimeChangeEvent));
        registry.RegisterComponent(default(GroupTimeSkipRequestEvent));
        registry.RegisterComponent(default(GroupTimeSkipResultEvent));
        registry.RegisterComponent(default(WeatherChangeEvent));
        registry.RegisterComponent(default(DockEvent));
        registry.RegisterComponent(default(UndockEvent));
        registry.RegisterComponent(default(HorseMountRequestedEvent));
        registry.RegisterComponent(default(HorseMountRefusedEvent));
        // The list ends here: only the types named above reach the registry from this method, and
        // a type written twice would be passed to the registry twice.
        registry.RegisterComponent(default(HorseDismountedEvent));
    }
}
