// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Api.ECS.Registry;

/// <summary>The framework's own components the game reads: every networked entity's metadata and the scopes.</summary>
public class DefaultNativeComponentRegistration : INativeComponentRegistration
{
    public void Register(INativeComponentRegistry registry)
    {
        registry.RegisterComponent(default(MetadataComponent));
        registry.RegisterComponent(default(AreaScopeComponent));
        registry.RegisterComponent(default(PlayerScopeComponent));
    }
}
