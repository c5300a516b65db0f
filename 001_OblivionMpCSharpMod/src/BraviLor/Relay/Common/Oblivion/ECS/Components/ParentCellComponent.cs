using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// The cell a reference stands in, which decides in which players' active cells it is.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ParentCellComponent : INetworkedComponent
{
    public ParentCellKind Kind;

    /// <summary>Grid coordinates, meaningful for an exterior cell only.</summary>
    public int X;
    public int Y;
}
