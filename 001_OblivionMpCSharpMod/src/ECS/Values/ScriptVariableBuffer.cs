using System.Runtime.CompilerServices;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace OblivionMpCSharpMod.ECS.Values;

/// <summary>
/// Inline room for the 64 script variables a change request can carry, the request's Capacity;
/// held by value so the request stays blittable for the game.
/// </summary>
[InlineArray(GameEvents.ScriptVariablesChangeRequestedEvent.Capacity)]
public struct ScriptVariableBuffer
{
    private ScriptVariable _element0;
}
