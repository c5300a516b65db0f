using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Friflo.Engine.ECS;
using OblivionMpCSharpMod.ECS.Components;
using BraviLor.Api.Attributes;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Values;

namespace OblivionMpCSharpMod.ECS.Registry;

internal partial class NetworkIdRegistry
{
    public NetworkIdRegistry(Store world)
    {
        // Both lists start with room for 64 entries and grow past that.
        _buffer = new List<PawnNetId>(64);
        _lastBuffer = new List<PawnNetId>(64);
        _world = world;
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
        // Entities without a game object are left out of the buffer.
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

    [DeriveNativeBinding]
    public struct NativeBinding
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UpdateHandler(nint ptr, ref PawnNetId buf, ref int count, int max);
        public nint Target { get; set; }

        public UpdateHandler Update { get; set; }

        public bool IsValid
        {
            get
            {
                unsafe
                {
                    return Target != 0
                           && Update != null;
                }
            }
        }

        public void EnsureValid()
        {
            EnsureValid(nameof(NativeBinding));
        }

        public void EnsureValid(string path)
        {
            unsafe
            {
                if (Target == 0) throw new InvalidOperationException(path + ".Target is null");
                if (Update == null) throw new InvalidOperationException(path + ".Update is null");
            }
        }
    }
}
