using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.Container;
using BraviLor.Native.LowLevel;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// A potion one player brewed, carried by its form entity, so every other game can create the same
/// potion under an id of its own.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct AlchemyFormComponent : INetworkedComponent
{
    public int Value;
    public float Weight;
    public byte Flags;
    public NativeString64 Name;
    public NativeString256 ModelPath;
    public NativeString256 IconPath;
    public InlineList<MagicEffectEntry, Storage32<MagicEffectEntry>> Effects;

    /// <summary>Replaces every effect with the list's, in its order.</summary>
    public void SetEffects(in NativeList<MagicEffectEntry> effects) => Effects.CopyFrom(in effects);
}
