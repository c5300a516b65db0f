// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.InteropServices;
using LiteNetLib.Utils;

namespace BraviLor.Api.Idents;

/// <summary>
/// A connected player, as the relay numbers them. Zero is no player, so zeroed native memory
/// reads as <see cref="Invalid"/>.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public readonly record struct PlayerId(uint RawValue)
{
    public static PlayerId Invalid => default;

    public void Serialize(NetDataWriter writer) => writer.Put(RawValue);
}
