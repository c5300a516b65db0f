// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Mapping.Tags;

/// <summary>Reads the propagation tags a mapped type carries.</summary>
internal static class PropagationTagsOf
{
    /// <summary>Whether the type carries one of the fixed-direction tags (IAlwaysPropagates*).</summary>
    public static bool IsFixed(Type type)
        => typeof(IAlwaysPropagates).IsAssignableFrom(type)
           || typeof(IAlwaysPropagatesToEcsOnly).IsAssignableFrom(type)
           || typeof(IAlwaysPropagatesToGameOnly).IsAssignableFrom(type);

    /// <summary>Whether a type with a fixed-direction tag reaches the ECS world.</summary>
    public static bool ReachesEcs(Type type)
        => typeof(IAlwaysPropagates).IsAssignableFrom(type) || typeof(IAlwaysPropagatesToEcsOnly).IsAssignableFrom(type);

    /// <summary>Whether a type with a fixed-direction tag reaches the game.</summary>
    public static bool ReachesGame(Type type)
        => typeof(IAlwaysPropagates).IsAssignableFrom(type) || typeof(IAlwaysPropagatesToGameOnly).IsAssignableFrom(type);
}
