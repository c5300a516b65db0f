/*
 * Pairs a ref id with the LinkedPathPoints state it asks for, marked to propagate to the ECS only;
 * without a constructor both fields start at their defaults.
 */
using System.ComponentModel;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// Ref is requesting a change to shared LinkedPathPoints state.
/// </summary>
#pragma warning disable CS1591 // Missing XML comment
[InteropType]
public partial struct LinkedPathPointsChangeRequestedEvent : IAlwaysPropagatesToEcsOnly, IInteropType
{
    public uint RefId;

    public LinkedPathPoints State;

    /// <summary>
    /// Static, so GetClassId returns the same Id for all instances.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int Id;
    int IInteropType.GetClassId() => Id;
}
#pragma warning restore CS1591 // Missing XML comment
