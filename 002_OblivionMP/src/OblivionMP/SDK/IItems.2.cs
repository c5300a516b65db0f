/*
 * Declares spawning a stack of an item form at a world position.
 */
using System.Numerics;
using BraviLor.Relay.Common.Oblivion;

namespace OblivionMp.Sdk;

public interface IItems
{
    void SpawnDroppedItem(FormId item, int stackSize, Vector3 position);
}
