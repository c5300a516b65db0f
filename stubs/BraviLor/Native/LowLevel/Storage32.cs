// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BraviLor.Native.LowLevel;

/// <summary>Inline room for 32 values of T.</summary>
[InlineArray(32)]
[StructLayout(LayoutKind.Sequential)]
public struct Storage32<T> : IStorage<T> where T : unmanaged
{
    private T _element0;

    public static int Capacity => 32;
}
