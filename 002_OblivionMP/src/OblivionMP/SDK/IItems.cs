using System.Numerics;
using BraviLor.Relay.Common.Oblivion;

namespace OblivionMP.SDK;

/// <summary>
/// Thin forwarding SDK services onto the host-app DI container, so mods reach the
/// same instances as everything else without mod-side factories or caching.
/// </summary>
public interface IItems
{
    /// <summary>
    /// The item is identified by FormId, and the stack is created at a world position.
    /// </summary>
    /// <remarks>Unlike the older sync API, this takes no durability or charge arguments.</remarks>
    void SpawnDroppedItem(FormId item, int stackSize, Vector3 position);
}
