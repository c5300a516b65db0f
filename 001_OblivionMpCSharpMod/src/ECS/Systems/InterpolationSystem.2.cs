using System.Diagnostics;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.Interpolation;
using OblivionMpCSharpMod.Logging;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
///     Interpolates <typeparamref name="T" /> between an entity's incoming and displayed
///     (<see cref="LocalInterpolationComponent{T}.Current" />) values so remote entities transition smoothly rather than snapping.
///     The per-entity smoothing is done by <see cref="InterpolationPlayback{T}"/>. Locally owned entities, and all entities while
///     interpolation is disabled, snap to the incoming value.
/// </summary>
internal class InterpolationSystem<T>(
    InterpolationSettings settings,
    ClientOwnershipManager ownership,
    IValueInterpolation<T> valueInterp
)
    : QuerySystem<MetadataComponent, LocalInterpolationComponent<T>, T>
    where T : unmanaged, IComponent
{
    private readonly InterpolationPlayback<T> _playback = new(settings, valueInterp);

    protected override void OnUpdate()
    {
        // Timestamps are converted to seconds as a double, so playback timing does not depend on
        // the tick frequency.
        var now = (double)Stopwatch.GetTimestamp() / Stopwatch.Frequency; // seconds

        Query.ForEachEntity(
            (ref MetadataComponent metaComp, ref LocalInterpolationComponent<T> interpComp, ref T inComp, Entity entity) =>
            {
                // Locally owned entities are OURS, NEVER interpolate them. 
                if (ownership.OwnsEntity(metaComp.NetId) || !settings.InterpolationEnabled)
                {
                    interpComp.Current = inComp; // Local player snaps instantly
                    return;
                }

                // A true result means the playback detected a teleport and snapped instead of
                // smoothing. It is logged and nothing else is done.
                if (_playback.Advance(ref interpComp, in inComp, now))
                {
                    Logging.Logging.LogInformation("[INTERP] Teleport detected for entity={Entity}, snapping.", entity);
                }
            });
    }
}
