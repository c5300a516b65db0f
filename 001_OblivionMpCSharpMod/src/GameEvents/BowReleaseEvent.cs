using System.ComponentModel;
using System.Numerics;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// Player / NPC has released a bow and an arrow projectile should start flying.
/// </summary>
#pragma warning disable CS1591 // Missing XML comment
[EditorBrowsable(EditorBrowsableState.Never)]
[InteropType]
public partial struct BowReleaseEvent(
    IntPtr shooter,
    Vector3 direction,
    Vector3 spawnPosition,
    float drawDuration,
    byte isSwimming,
    uint actionIndex
) : IOwnershipBased, IInteropType
{
    /// <summary>
    /// ActorValues pointer and/or Character ref id
    /// </summary>
    public IntPtr Shooter = shooter;
    /// <summary>
    /// Arrow trajectory.
    /// </summary>
    public Vector3 Direction = direction;
    /// <summary>
    /// In world space
    /// </summary>
    public Vector3 SpawnPosition = spawnPosition;
    /// <summary>
    /// 0-1
    /// </summary>
    public float DrawDuration = drawDuration;
    /// <summary>
    /// If the shooter was swimming
    /// </summary>
    public byte IsSwimming = isSwimming;
    /// <summary>
    /// Animator index, so prevent replays
    /// </summary>
    public uint ActionIndex = actionIndex;

    /// <summary>
    /// Class id used by the interop registry to identify this event type. It is set outside this
    /// struct.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int Id;
    /// <summary>
    /// Returns the shared static id, so every instance reports the same class.
    /// </summary>
    int IInteropType.GetClassId() => Id;
}
#pragma warning restore CS1591 // Missing XML comment
