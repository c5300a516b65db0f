// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
namespace Friflo.Engine.ECS;

/// <summary>Marks a struct as a component that entities can carry.</summary>
public interface IComponent
{
}
