using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.GameEvents;
using OblivionMP.SDK.Archetypes.Mixins;
using OblivionMP.SDK.Common.Archetypes;
using OblivionMP.SDK.Common.Archetypes.Mixins;
using BraviLor.Api.Mapping.Events;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Client.Entities;
using BraviLor.SDK.Events;
using BraviLor.SDK.Services;

namespace OblivionMP.SDK.Events.Bridges;

// Translates the game's HealthChangedEvent into the networked HealthChangedEvent, predicts the victim's new health value locally, then replicates it.

[Service]
internal sealed partial class HealthChangedEventBridge(
    IMappedEventManager eventManager,
    INetworkedEvents events,
    IEntities entities,
    ILogger logger) : IStartedService
{
    private readonly ServiceSwitch _switch = new();

    public bool Enabled => _switch.On;

    ServiceSwitch IService.Switch => _switch;

    void IService.Switched(bool enabled)
    { }

    private bool _started;

    void IStartedService.Start()
    {
        // Start may be called more than once; without this guard the game events below would be
        // registered twice and every one raised twice.
        if (_started)
            return;

        _started = true;

        Start();
    }

    private void Start()
    {
        // Hooks the game's health event once at startup, the static lambda takes this bridge as
        // state instead of capturing it.
        eventManager.RegisterEcsEventHandler<HealthChangedEvent, HealthChangedEventBridge>(
            static (ev, self) => self.Raise(ev), this);
    }

    private void Raise(HealthChangedEvent ev)
    {
        // The victim is the character taking the damage: resolve the mapped actor first, then take the vitals view off of it.

        // Both steps must succeed: an unmapped pawn and a mapped actor without vitals drop the hit
        // alike, since the networked event needs a victim.
        if (!entities.TryLookup(ev.Victim, out MappedActor victimActor) || !victimActor.TryAs<Vitals>(out var victim))
        {
            logger.LogWarning("Health change {Amount:+0.#;-0.#} dropped: victim {Victim} has no vitals here", ev.Amount, ev.Victim);
            return;
        }

        // The source can be no actor at all, in which case the event goes out without an attacker, a source that is one but isn't a character here drops the whole hit instead.

        Character? attacker = null;
        // A zero source means no actor caused the change, so only a non-zero source is looked up.
        if (ev.Source != IntPtr.Zero)
        {
            if (!entities.TryLookup(ev.Source, out MappedActor sourceActor) || !sourceActor.TryAs<Character>(out var sourceCharacter))
            {
                logger.LogWarning("Health change {Amount:+0.#;-0.#} to {Victim} dropped: source {Source} has no character here", ev.Amount, ev.Victim, ev.Source);
                return;
            }

            attacker = sourceCharacter;
        }

        events.Raise(new OblivionMP.SDK.Common.Events.HealthChangedEvent
        {
            Attacker = attacker,
            Victim = victim,
            Amount = ev.Amount
        }).Predicting(() =>
        {
            // Only a new health of at least 1 is predicted, whether the hit killed is left to the server.

            var hp = victim.Hp + ev.Amount;
            // With Hp 10 and Amount -12 the sum is -2 and nothing is predicted, a positive Amount
            // that lands at 1 or more is predicted as well.
            if (hp >= 1f)
            {
                victim.PredictHp(hp);
            }
        });
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class Registration
    {
        private static bool _registered;

        [ModuleInitializer]
        public static void Register()
        {
            // Guards against a second Hold of the same service if the initializer runs again.
            if (_registered)
                return;

            _registered = true;

            ServiceRegistry.Hold<HealthChangedEventBridge>();
        }
    }
}
