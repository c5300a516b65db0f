using System.Runtime.InteropServices;
using Friflo.Engine.ECS;
using BraviLor.Native.LowLevel;
using OblivionMpCSharpMod.Interpolation;

namespace OblivionMpCSharpMod.ECS.Components;

/// <summary>
/// The value of T the game shows for the entity, played back a short delay behind the received
/// one, with the playback state that produces it. Owned entities show the received value as is.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct LocalInterpolationComponent<T> : IComponent where T : unmanaged
{
    /// <summary>
    /// First, so the game finds the value to show at the start of the component.
    /// </summary>
    public T Current;

    public InterpolationBuffer<T, Storage32<InterpolationSnapshot<T>>> Interpolation;
}
