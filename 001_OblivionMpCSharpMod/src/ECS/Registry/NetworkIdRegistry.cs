using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Friflo.Engine.ECS;
using BraviLor.Api.Attributes;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Registry;

/// <summary>
/// Lets the native mod find the network id and owner of one of its pawns.
///
/// Each frame, the pawns that have a game object are gathered into a buffer with
/// their net id and owner. A "last" and a "current" buffer are kept, so the native
/// registry only needs to change on the frames where the buffer differs from the last one.
/// </summary>
internal class NetworkIdRegistry
{
    private NativeBinding _binding;
    private readonly Store _world;
    private readonly ArchetypeQuery<MetadataComponent, MappingComponent<nint>> _pawns;
    private readonly ForEachEntity<MetadataComponent, MappingComponent<nint>> _accumulate;
    /// <summary>
    /// Both buffers start with room for 64 entries, so the usual frames add pawns without growing
    /// the lists. They swap after each push, so the pushed table becomes the last one.
    /// </summary>
    private List<PawnNetId> _buffer;
    private List<PawnNetId> _lastBuffer;

    public NetworkIdRegistry(Store world)
    {
        _buffer = new List<PawnNetId>(64);
        _lastBuffer = new List<PawnNetId>(64);
        _world = world;
        _pawns = world.Query<MetadataComponent, MappingComponent<nint>>();
        // Cached once so each frame's pass does not allocate a new delegate.
        _accumulate = Accumulate;
    }

    /// <summary>
    /// Validated before storing, so an incomplete binding throws and leaves the previous one in
    /// place.
    /// </summary>
    public void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();
        _binding = binding;
    }

    /// <summary>
    /// Gathers this frame's table and hands it to the game only when it differs from the last one
    /// pushed; on the other frames the game keeps the table it has.
    /// </summary>
    public unsafe void PushSnapshot()
    {
        _buffer.Clear();
        _pawns.ForEachEntity(_accumulate);
        if (!HasChanged()) return;

        var count = _buffer.Count;
        // The game copies the rows during the call; the list is not touched until it returns.
        fixed (PawnNetId* rows = CollectionsMarshal.AsSpan(_buffer))
        {
            _binding.Update(_binding.Target, rows, &count, _buffer.Capacity);
        }
        (_buffer, _lastBuffer) = (_lastBuffer, _buffer);
    }

    /// <summary>
    /// Order-sensitive: the same entries in a different order count as a change. Pawn, network id
    /// and owner are compared for each entry.
    /// </summary>
    private bool HasChanged()
    {
        if (_buffer.Count != _lastBuffer.Count)
        {
            return true;
        }

        for (int i = 0; i < _buffer.Count; i++)
        {
            if (_buffer[i].Pawn != _lastBuffer[i].Pawn
                || !_buffer[i].NetId.Equals(_lastBuffer[i].NetId)
                || _buffer[i].Owner != _lastBuffer[i].Owner)
            {
                return true;
            }
        }

        return false;
    }

    private void Accumulate(ref MetadataComponent meta, ref MappingComponent<nint> mapping,
        Entity entity)
    {
        // A pawn without a game object has nothing for the native side to look up, so it is left
        // out of the buffer.
        nint pawn = mapping.GameObject;
        if (pawn == IntPtr.Zero)
        {
            return;
        }

        _buffer.Add(new PawnNetId
        {
            Pawn = pawn,
            NetId = meta.NetId,
            Owner = meta.Owner
        });
    }

    /// <summary>
    /// The game's table of pawns; the target is handed back as the first argument.
    /// </summary>
    [DeriveNativeBinding]
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct NativeBinding
    {
        public void* Target;

        /// <summary>
        /// May-have-changed signal: (target, rows, row count, rows the memory holds). The game picks
        /// up the table built in managed code.
        /// </summary>
        public delegate* unmanaged[Cdecl]<void*, PawnNetId*, int*, int, void> Update;

        public readonly bool IsValid => Target != null && Update != null;

        public readonly void EnsureValid() => EnsureValid(nameof(NativeBinding));

        public readonly void EnsureValid(string path)
        {
            if (Target == null) throw new InvalidOperationException(path + ".Target is null");
            if (Update == null) throw new InvalidOperationException(path + ".Update is null");
        }
    }
}
