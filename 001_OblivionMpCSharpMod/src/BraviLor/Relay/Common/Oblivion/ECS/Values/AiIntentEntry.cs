using System.Numerics;
using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Values;

/// <summary>
/// One AI package an actor runs, as the simulating client sends it. Target and location are named
/// by entity where they have one, since a server-assigned ref id means nothing in another game.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct AiIntentEntry
{
    /// <summary>Numbers the intents of one actor, so a newer intent is told from an older one.</summary>
    public ushort Seq;
    public AiPackageType PackageType;

    /// <summary>Default when the target is named by <see cref="TargetRefId"/> alone.</summary>
    public NetworkId TargetEntity;
    public uint TargetRefId;
    public Vector3 TargetPosition;

    /// <summary>Default when the location is named by <see cref="LocationRefId"/> alone.</summary>
    public NetworkId LocationEntity;
    public uint LocationRefId;
    public Vector3 LocationPosition;

    public float Radius;
    public AiIntentFlags Flags;
}
