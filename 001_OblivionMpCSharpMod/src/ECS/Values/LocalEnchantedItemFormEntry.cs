using System.Runtime.InteropServices;
using BraviLor.Native.Container;

namespace OblivionMpCSharpMod.ECS.Values;

/// <summary>
/// An item the local player's game enchanted, as the game reports it: its local form id, the item's
/// data with its models and icons, the enchantment, and the slice of the shared effect list that
/// holds its effects.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct LocalEnchantedItemFormEntry
{
    public uint LocalFormId;

    /// <summary>Index of the first effect in the effect list the game fills beside the entries.</summary>
    public int EffectStart;
    public int EffectCount;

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
}
