using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.LowLevel;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// A character's attributes and skills, one value per slot; the slot is a <see cref="Values.CharacterAttribute"/>.
/// The values sit inline in a fixed row of slots, which the game reads in place.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct SkillAttributesComponent : INetworkedComponent
{
    private Storage32<float> _values;

    /// <summary>A slot past the row throws.</summary>
    public readonly float GetAttribute(byte slot) => _values[slot];

    public void SetAttribute(byte slot, float value) => _values[slot] = value;
}
