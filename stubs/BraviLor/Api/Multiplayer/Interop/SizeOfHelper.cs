// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.CompilerServices;

namespace BraviLor.Api.Multiplayer.Interop;

/// <summary>The managed size of T in bytes, which is what the game must agree on for a struct passed by pointer.</summary>
public static class SizeOfHelper<T>
{
    public static readonly int Size = Unsafe.SizeOf<T>();
}

/// <summary>The same size for a type known only at run time.</summary>
public static class SizeOfHelper
{
    public static int SizeOfType(Type type) =>
        (int)typeof(SizeOfHelper<>).MakeGenericType(type).GetField(nameof(SizeOfHelper<int>.Size))!.GetValue(null)!;
}
