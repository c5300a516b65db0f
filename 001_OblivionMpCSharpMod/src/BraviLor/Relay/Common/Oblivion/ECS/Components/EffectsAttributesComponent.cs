using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.LowLevel;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// The values magic effects change on a character, one per slot; the slot is a <see cref="Values.CharacterEffect"/>.
/// The values sit inline in a fixed row of slots, which the game reads in place.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct EffectsAttributesComponent : INetworkedComponent
{
    private Storage32<float> _values;

    /// <summary>A slot past the row throws.</summary>
    public readonly float GetAttribute(byte slot) => _values[slot];

    public void SetAttribute(byte slot, float value) => _values[slot] = value;
}
