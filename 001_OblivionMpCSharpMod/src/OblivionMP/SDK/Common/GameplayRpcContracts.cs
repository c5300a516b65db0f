namespace OblivionMP.SDK.Common;

/// <summary>
/// The SDK's verbs between clients, relayed as they are, by code within
/// <see cref="ServerRpcManifest"/>'s client block: the SDK's GameplayRpcHandlers send and receive
/// exactly these codes plus the block's offset.
/// </summary>
public static class GameplayRpcContracts
{
    public const ushort BowRelease = 13;
    public const ushort CharacterDied = 14;
    public const ushort GroupTimeSkip = 15;
    public const ushort MeleeHit = 16;
    public const ushort ProjectileAimUpdate = 17;
}
