// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Multiplayer.ECS.Registry;

namespace BraviLor.SDK.Client;

/// <summary>
/// The networked components the mixins of replicated shapes add. Every mixin here is
/// <see cref="Attributes.Replication.Local"/>, and that enum has no replicated kind, so it registers none.
/// </summary>
public class ReplicatedShapeRegistration : INetworkedComponentRegistration
{
    public void Register(INetworkedComponentRegistry registry)
    {
    }
}
