/*
 * Hands archetype ids to native code. The native side supplies a binding of nine ArchetypeId
 * pointers, and BindNative writes the matching id from ClientOblivionMpArchetypeRegistration
 * through each one. It must run after that registration's Register, since each property read
 * throws until its archetype is set. The alchemy, spell and enchanted item form archetypes are not
 * part of the binding.
 */
using System.Runtime.InteropServices;
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Attributes;
using BraviLor.Api.Idents;

namespace OblivionMpCSharpMod.ECS.Registry;

internal partial class NativeOblivionMpArchetypeRegistration(ClientOblivionMpArchetypeRegistration oblivionMpArchetype)
{
    [DeriveNativeBinding]
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct NativeBinding
    {
        /// <summary>
        /// Each pointer is storage owned by the native side that BindNative fills in; with
        /// sequential layout, the field order is the layout the native side reads.
        /// </summary>
        public ArchetypeId* MainCharacterArchetype;
        public ArchetypeId* DroppedItemArchetype;
        public ArchetypeId* FurnitureArchetype;
        public ArchetypeId* NpcArchetype;
        public ArchetypeId* SummonArchetype;
        public ArchetypeId* ContainerArchetype;
        public ArchetypeId* FloraArchetype;
        public ArchetypeId* DoorArchetype;
        public ArchetypeId* ActivatorArchetype;
    }

    private NativeBinding _binding;

    public unsafe void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();
        _binding = binding;
        *_binding.MainCharacterArchetype = oblivionMpArchetype.MainCharacterArchetype;
        *_binding.DroppedItemArchetype = oblivionMpArchetype.DroppedItemArchetype;
        *_binding.FurnitureArchetype = oblivionMpArchetype.FurnitureArchetype;
        *_binding.NpcArchetype = oblivionMpArchetype.NpcArchetype;
        *_binding.SummonArchetype = oblivionMpArchetype.SummonArchetype;
        *_binding.ContainerArchetype = oblivionMpArchetype.ContainerArchetype;
        *_binding.FloraArchetype = oblivionMpArchetype.FloraArchetype;
        *_binding.DoorArchetype = oblivionMpArchetype.DoorArchetype;
        *_binding.ActivatorArchetype = oblivionMpArchetype.ActivatorArchetype;
    }
}
