/*
 * A value record of one local AI intent: sequence number, package type, target and location as ref
 * id plus position, radius and flags. Equality and hashing use the same eight fields.
 */
using System;
using System.Numerics;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace OblivionMpCSharpMod.ECS.Values;

internal struct LocalAiIntentEntry : IEquatable<LocalAiIntentEntry>
{
    public ushort Seq;
    public AiPackageType PackageType;
    public uint TargetRefId;
    public Vector3 TargetPosition;
    public uint LocationRefId;
    public Vector3 LocationPosition;
    public float Radius;
    public AiIntentFlags Flags;

    /// <summary>
    /// Floats and vectors are compared exactly, so positions differing in the last bit count as
    /// different entries.
    /// </summary>
    public bool Equals(LocalAiIntentEntry other) =>
        Seq == other.Seq
        && PackageType == other.PackageType
        && TargetRefId == other.TargetRefId
        && TargetPosition == other.TargetPosition
        && LocationRefId == other.LocationRefId
        && LocationPosition == other.LocationPosition
        && Radius == other.Radius
        && Flags == other.Flags;

    public override bool Equals(object? obj) => obj is LocalAiIntentEntry other && Equals(other);

    /// <summary>
    /// The hash combines the same eight fields as Equals, so equal entries hash equally.
    /// </summary>
    public override int GetHashCode() =>
        HashCode.Combine(Seq, PackageType, TargetRefId, TargetPosition, LocationRefId, LocationPosition, Radius, Flags);
}
