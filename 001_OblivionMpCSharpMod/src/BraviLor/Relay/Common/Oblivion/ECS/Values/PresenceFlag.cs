namespace BraviLor.Relay.Common.Oblivion.ECS.Values;

/// <summary>
/// The parts of a reference's presence a script can switch: whether it is disabled, whether it
/// stands open.
/// </summary>
[Flags]
public enum PresenceFlag : byte
{
    Disabled = 1 << 0,
    Open = 1 << 1,
}
