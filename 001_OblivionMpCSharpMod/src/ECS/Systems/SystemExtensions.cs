/*
 * Finds a system of a given type in a store's system tree, searching from the root. GetSystem
 * throws when none is found; TryGetSystem returns false instead.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Friflo.Engine.ECS.Systems;
using BraviLor.Api.ECS.Worlds;

namespace OblivionMpCSharpMod.ECS.Systems;

internal static class SystemExtensions
{
    public static T GetSystem<T>(this Store world) where T : BaseSystem
    {
        if (!TryGetSystem(world.SystemRoot, out T? result))
            throw new InvalidOperationException($"System of type {typeof(T).FullName} not found in the world.");
        return result;
    }

    public static bool TryGetSystem<T>(this Store world, [NotNullWhen(true)] out T? result) where T : BaseSystem
    {
        return TryGetSystem(world.SystemRoot, out result);
    }

    /// <summary>
    /// Searches depth first. The node itself is tested before its children, and a group's children
    /// are tried in order, so the first match in that order wins. This includes the root, or a
    /// group itself, when it is of type T.
    /// </summary>
    private static bool TryGetSystem<T>(BaseSystem system, [NotNullWhen(true)] out T? result) where T : BaseSystem
    {
        if (system is T t)
        {
            result = t;
            return true;
        }

        if (system is SystemGroup group)
        {
            foreach (var childSystem in group)
            {
                if (TryGetSystem<T>(childSystem, out result))
                    return true;
            }
        }

        result = null;
        return false;
    }
}
