using System.Runtime.InteropServices;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Values;

namespace OblivionMpCSharpMod.ECS.Registry;

/// <summary>
/// One row of the table the game looks pawns up in: which networked entity a pawn stands for and
/// which player owns it. Handed to the game as an array.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct PawnNetId
{
    public nint Pawn;
    public NetworkId NetId;
    public PlayerId Owner;
}
