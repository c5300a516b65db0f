// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
namespace Friflo.Engine.ECS.Systems;

/// <summary>A node of the system tree: a system, a <see cref="SystemGroup"/> or a <see cref="SystemRoot"/>.</summary>
public abstract class BaseSystem
{
    protected BaseSystem()
    {
    }

    /// <summary>The tick of the current (or last) update.</summary>
    public UpdateTick Tick { get; private set; }

    internal SystemGroup? ParentGroup { get; set; }

    public void Update(UpdateTick tick)
    {
        Tick = tick;
        OnUpdateGroup();
    }

    /// <summary>Called once per update. A group updates its children here; a query system calls OnUpdate.</summary>
    protected virtual void OnUpdateGroup()
    {
    }

    /// <summary>Tells the system which store it now works on (null when it has none).</summary>
    internal virtual void SetStore(EntityStore? store)
    {
    }
}
