using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.Container;
using BraviLor.Native.LowLevel;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// A weapon, armor or clothing one player enchanted, carried by its form entity: the item's own
/// data, its models, and its enchantment, so every other game can create the same item under an id
/// of its own.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct EnchantedItemFormComponent : INetworkedComponent
{
    /// <summary>Weapon, armor or clothing: the game's form type of the item.</summary>
    public byte ItemFormType;
    public NativeString64 Name;
    public float MaxCharge;
    public int Value;
    public float Weight;
    public uint ScriptFormId;
    public int Health;
    public int AttackDamage;
    public int ArmorRating;
    public byte WeaponType;
    public float WeaponSpeed;
    public float WeaponReach;
    public uint WeaponFlags;
    public NativeString256 ModelPath;
    public float ModelBound;
    public NativeString256 IconPath;

    /// <summary>The body slots the item covers, as the game's bits.</summary>
    public uint BipedSlots;
    public byte BipedFlags;
    public NativeString256 MaleBipedModelPath;
    public float MaleBipedModelBound;
    public NativeString256 FemaleBipedModelPath;
    public float FemaleBipedModelBound;
    public NativeString256 MaleGroundModelPath;
    public float MaleGroundModelBound;
    public NativeString256 FemaleGroundModelPath;
    public float FemaleGroundModelBound;
    public NativeString256 MaleIconPath;
    public NativeString256 FemaleIconPath;
    public NativeString256 BlueprintClassPath;
    public NativeString256 BodyPartActorClassPath;
    public byte EnchantmentType;
    public int EnchantmentCharge;
    public int EnchantmentCost;
    public byte EnchantmentFlags;
    public InlineList<MagicEffectEntry, Storage32<MagicEffectEntry>> Effects;

    /// <summary>Replaces every effect with the list's, in its order.</summary>
    public void SetEffects(in NativeList<MagicEffectEntry> effects) => Effects.CopyFrom(in effects);
}
