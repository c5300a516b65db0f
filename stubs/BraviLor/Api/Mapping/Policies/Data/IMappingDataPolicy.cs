// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Mapping.Policies.Data;

/// <summary>Which ways a mapped component's data may flow, for one context (usually the entity carrying it).</summary>
public interface IMappingDataPolicy<TContext>
{
    /// <summary>The game's value may be read into the ECS world.</summary>
    bool CanLoadFromGame(in TContext context);

    /// <summary>The ECS world's value may be written to the game.</summary>
    bool CanSyncToGame(in TContext context);

    /// <summary>A mod may set the value through the API on this client.</summary>
    bool CanSetFromApi(in TContext context);
}

/// <summary>Makes the data policy of the component types it decides for.</summary>
public interface IMappingDataPolicyFactory
{
    /// <summary>The policy of <paramref name="componentType"/> under TContext, or null when this factory does not decide for it.</summary>
    IMappingDataPolicy<TContext>? TryCreate<TContext>(Type componentType);
}
