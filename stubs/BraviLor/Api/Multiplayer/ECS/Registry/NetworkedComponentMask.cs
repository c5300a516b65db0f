// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.InteropServices;

namespace BraviLor.Api.Multiplayer.ECS.Registry;

/// <summary>
/// A set of networked component ids, one bit per id, held inline so it crosses to the game by
/// value. Ids past <see cref="Capacity"/> are never contained.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct NetworkedComponentMask
{
    private const int Words = 4;
    private const int Capacity = Words * 64;

    private fixed ulong _bits[Words];

    /// <summary>Every id up to <see cref="Capacity"/>.</summary>
    public static NetworkedComponentMask All
    {
        get
        {
            var mask = new NetworkedComponentMask();
            for (var i = 0; i < Words; i++)
                mask._bits[i] = ulong.MaxValue;
            return mask;
        }
    }

    public readonly bool Contains(NetworkedComponentId id)
        => id.RawValue < Capacity && (_bits[id.RawValue / 64] & (1UL << (id.RawValue % 64))) != 0;
}
