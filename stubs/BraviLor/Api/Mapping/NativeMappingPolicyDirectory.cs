// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.ECS.Registry;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Native.Logging;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;

namespace BraviLor.Api.Mapping;

/// <summary>
/// The policy directory the game asks too: before it reads a component of an entity into the world
/// or writes it into its own object, it asks which way the data may flow. The game names the
/// component by its index in the <see cref="INativeComponentRegistry"/>.
/// </summary>
public class NativeMappingPolicyDirectory(INativeComponentRegistry components, Store world) : MappingPolicyDirectory
{
    private readonly INativeComponentRegistry _components = components;
    private readonly Store _world = world;

    /// <summary>Handed to the game by value; the functions take <see cref="ManagedTarget"/> as their first argument.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct ManagedBinding
    {
        public nint ManagedTarget;

        /// <summary>(target, component index, entity) → 1 when the game's value may be read into the world.</summary>
        public delegate* unmanaged[Cdecl]<nint, int, RawEntity, byte> CanLoadFromGame;

        /// <summary>(target, component index, entity) → 1 when the world's value may be written to the game; a value a mod set through the API answers 1 once.</summary>
        public delegate* unmanaged[Cdecl]<nint, int, RawEntity, byte> CanSyncToGame;
    }

    /// <summary>The handle keeps this directory reachable while the game holds the pointer; each call allocates a new one.</summary>
    public unsafe ManagedBinding GetManagedBinding() => new()
    {
        ManagedTarget = GCHandle.ToIntPtr(GCHandle.Alloc(this)),
        CanLoadFromGame = &CanLoadFromGameNative,
        CanSyncToGame = &CanSyncToGameNative,
    };

    /// <summary>Exceptions must not reach the game, so they are logged and read as "no".</summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static byte CanLoadFromGameNative(nint target, int componentIndex, RawEntity entity)
        => Ask(target, componentIndex, entity, static (directory, type, policy, e) => !directory.IsSetFromApi(e, type) && policy.CanLoadFromGame(e));

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static byte CanSyncToGameNative(nint target, int componentIndex, RawEntity entity)
        => Ask(target, componentIndex, entity, static (directory, type, policy, e) => directory.TakeSetFromApi(e, type) || policy.CanSyncToGame(e));

    private static byte Ask(nint target, int componentIndex, RawEntity entity,
        Func<NativeMappingPolicyDirectory, Type, Policies.Data.IMappingDataPolicy<Entity>, Entity, bool> question)
    {
        try
        {
            var directory = (NativeMappingPolicyDirectory)GCHandle.FromIntPtr(target).Target!;
            var type = directory._components.GetComponentTypes()[componentIndex];
            return question(directory, type, directory.DataPolicy<Entity>(type), directory._world.GetEntityByRawEntity(entity)) ? (byte)1 : (byte)0;
        }
        catch (Exception e)
        {
            NativeLogging.Logger.LogError(e, "Mapping policy query for component {Index} failed", componentIndex);
            return 0;
        }
    }
}
