/*
 * Drives InterpolationPlayback for each entity holding metadata, a local interpolation component
 * and an incoming value of type T. The time in seconds comes from the high-resolution stopwatch,
 * and a teleport that Advance reports is logged. For entities this client owns, or when
 * interpolation is disabled, the incoming value is copied straight into Current.
 */
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.Interpolation;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.SDK.Client.Relay.State;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Generic system that interpolates entities of type <typeparamref name="T"/> using the supplied <see cref="IValueInterpolation{T}"/> implementation.
/// </summary>
/// <remarks>Skips locally owned entities.</remarks>
internal class InterpolationSystem<T> : QuerySystem<
    MetadataComponent,
    LocalInterpolationComponent<T>,
    T>
    where T : unmanaged, IComponent
{
    private readonly InterpolationSettings _interpolationSettings;
    private readonly ClientOwnershipManager _ownership;
    private readonly InterpolationPlayback<T> _playback;
    
    public InterpolationSystem(
        InterpolationSettings settings,
        ClientOwnershipManager ownership,
        IValueInterpolation<T> valueInterp)
    {
        _interpolationSettings = settings;
        _ownership = ownership;
        _playback = new InterpolationPlayback<T>(_interpolationSettings, valueInterp);
    }

    protected override void OnUpdate()
    {
        // Converts stopwatch ticks to seconds. For example, a timestamp of 25,000,000 at a
        // frequency of 10,000,000 gives 2.5.
        var now = (double)System.Diagnostics.Stopwatch.GetTimestamp() / System.Diagnostics.Stopwatch.Frequency;

        Query.ForEachEntity((
            ref MetadataComponent metaComp,
            ref LocalInterpolationComponent<T> interpComp,
            ref T inComp,
            Entity entity) =>
        {
            if (_ownership.OwnsEntity(metaComp.NetId) || !_interpolationSettings.InterpolationEnabled)
            {
                // Copying keeps Current up to date, so playback starts from a real value if
                // interpolation is re-enabled or ownership changes.
                interpComp.Current = inComp;
                return;
            }

            if (_playback.Advance(ref interpComp, in inComp, now))
            {
                Logging.Logging.LogInformation("[INTERP] Teleport detected for entity={Entity}, snapping.", entity);
            }
        });
    }
}
