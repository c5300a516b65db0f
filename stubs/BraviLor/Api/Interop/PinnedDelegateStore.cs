// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.InteropServices;

namespace BraviLor.Api.Interop;

/// <summary>
/// Keeps managed delegates alive while the game holds function pointers to them; a collected
/// delegate would leave the game calling freed code. <see cref="Dispose"/> lets them all go, so it
/// must come after the game has stopped calling them.
/// </summary>
public sealed class PinnedDelegateStore : IDisposable
{
    private readonly Lock _lock = new();
    private readonly List<GCHandle> _handles = [];

    /// <summary>Keeps <paramref name="callback"/> alive and returns the pointer the game calls it through.</summary>
    public nint Pin<TDelegate>(TDelegate callback) where TDelegate : Delegate
    {
        lock (_lock)
        {
            _handles.Add(GCHandle.Alloc(callback));
        }
        return Marshal.GetFunctionPointerForDelegate(callback);
    }

    public void Dispose()
    {
        lock (_lock)
        {
            foreach (var handle in _handles)
                handle.Free();
            _handles.Clear();
        }
    }
}
