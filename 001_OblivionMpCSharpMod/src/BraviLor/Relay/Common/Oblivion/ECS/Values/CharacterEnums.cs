namespace BraviLor.Relay.Common.Oblivion.ECS.Values;

/// <summary>A character's sex, as the game numbers it.</summary>
public enum CharacterSex : byte
{
}

/// <summary>
/// A character's attribute or skill: its slot in <see cref="Components.SkillAttributesComponent"/>.
/// </summary>
public enum CharacterAttribute : byte
{
}

/// <summary>
/// A value magic effects change on a character: its slot in
/// <see cref="Components.EffectsAttributesComponent"/>.
/// </summary>
public enum CharacterEffect : byte
{
}

/// <summary>
/// A character's social attribute: its slot in <see cref="Components.SocialAttributesComponent"/>.
/// </summary>
public enum CharacterSocialAttribute : byte
{
}

/// <summary>
/// What a character is doing, as the game's third-person character state bits tell it.
/// </summary>
[Flags]
public enum CharacterFlag3p : uint
{
    TorchEquipped = 1 << 0,
}
