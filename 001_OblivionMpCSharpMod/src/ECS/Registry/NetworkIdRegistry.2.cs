using System;
using BraviLor.Api.Attributes;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Values;
using System.Collections.Generic;
using Friflo.Engine.ECS;

namespace OblivionMpCSharpMod.ECS.Registry;

/// <summary>
/// Lets the native mod find the network id and owner of one of its pawns.
///
/// Each frame, the pawns that have a game object are gathered into a buffer with
/// their net id and owner. A "last" and a "current" buffer are kept, so the native
/// registry only needs to change on the frames where the buffer differs from the last one.
/// </summary>
internal class NetworkIdRegistry(Store world)
{
    [DeriveNativeBinding]
    public unsafe partial struct NativeBinding
    {
        public required nuint Target;

        // May-have-changed signal: picks up the buffer built in managed code
        // when it changed.
        public required func* Update;
    }

    private NativeBinding _binding;

    private readonly Store _world = world;
    /// <summary>
    /// Both buffers start with room for 64 entries, so the usual frames add pawns without growing
    /// the lists.
    /// </summary>
    private List<PawnNetId> _buffer = new(64);
    private List<PawnNetId> _lastBuffer = new(64);

    public void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();
        _binding = binding;
    }

    // Whether this frame's buffer differs from the last one, entry by entry.
    private bool HasChanged()
    {
        // The comparison goes by position, so the same pawns in another order count as a change
        // and make the native registry update again.
        if (_buffer.Count != _lastBuffer.Count) return true;
        for (var i = 0; i < _buffer.Count; i++)
            if (_buffer[i].Pawn != _lastBuffer[i].Pawn ||
                !_buffer[i].NetId.Equals(_lastBuffer[i].NetId) ||
                _buffer[i].Owner != _lastBuffer[i].Owner) return true;

        return false;
    }

    /// <summary>
    /// Adds an entity's pawn, net id and owner to this frame's buffer,
    /// skipping entities without a game object.
    /// </summary>
    private void Accumulate(ref MetadataComponent meta, ref MappingComponent<nint> mapping, Entity entity)
    {
        var pawn = mapping.GameObject;
        // A pawn without a game object has nothing for the native side to look up, so it is left
        // out of the buffer.
        if (pawn == nint.Zero) return;
        _buffer.Add(new PawnNetId { Pawn = pawn, NetId = meta.NetId, Owner = meta.Owner });
    }
}
