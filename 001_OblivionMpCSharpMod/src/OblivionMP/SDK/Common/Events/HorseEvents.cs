using OblivionMP.SDK.Common.Archetypes;

namespace OblivionMP.SDK.Common.Events;

/// <summary>
/// A character asks to mount a horse; a refusal comes back with a <see cref="HorseMountReject"/>
/// and the rider's game is told to stay on foot.
/// </summary>
public struct HorseMountRequestedEvent
{
    public Character Rider;
    public Npc Horse;
}

/// <summary>A character got off a horse.</summary>
public struct HorseDismountedEvent
{
    public Character Rider;
    public Npc Horse;
}

/// <summary>
/// Why a mount was refused. The reasons are named by the mod that refuses it; the SDK only logs
/// them and keeps the rider on foot.
/// </summary>
public enum HorseMountReject
{
}
