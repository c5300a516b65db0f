using OblivionMp.Sdk.Common.Archetypes;
using BraviLor.SDK.Archetypes.Core;
using BraviLor.SDK.Client.Entities;

namespace OblivionMp.Sdk;

/// <summary>
/// LocalPlayer and LocalMainCharacter are nullable, so callers must handle the case where neither
/// exists yet.
/// </summary>
public interface IPlayers
{
    Player? LocalPlayer { get; }
    MainCharacter? LocalMainCharacter { get; }
    ScopedQuery<MainCharacter> AreaPlayers { get; }
}
