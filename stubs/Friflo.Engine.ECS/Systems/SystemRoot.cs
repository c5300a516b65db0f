// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
namespace Friflo.Engine.ECS.Systems;

/// <summary>The top of a system tree; the systems under it query its store.</summary>
public class SystemRoot : SystemGroup
{
    public SystemRoot(EntityStore store)
    {
        ArgumentNullException.ThrowIfNull(store);
        SetStore(store);
    }
}
