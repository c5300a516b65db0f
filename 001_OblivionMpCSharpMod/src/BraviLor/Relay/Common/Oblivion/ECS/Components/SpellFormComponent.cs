using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.Container;
using BraviLor.Native.LowLevel;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// A spell one player made, carried by its form entity, so every other game can create the same
/// spell under an id of its own.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct SpellFormComponent : INetworkedComponent
{
    public int MagickaCost;

    /// <summary>Spell, power or ability, as the game numbers them.</summary>
    public byte SpellType;
    public byte Flags;
    public InlineList<MagicEffectEntry, Storage32<MagicEffectEntry>> Effects;

    /// <summary>Replaces every effect with the list's, in its order.</summary>
    public void SetEffects(in NativeList<MagicEffectEntry> effects) => Effects.CopyFrom(in effects);
}
