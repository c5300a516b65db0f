using BraviLor.Api.Mapping.Tags;
using BraviLor.SDK.Archetypes.Core;
using BraviLor.SDK.Client.Entities;
using OblivionMP.SDK.Common.Archetypes;

namespace OblivionMP.SDK;

/// <summary>
/// Thin forwarding SDK services onto the host-app DI container, so mods reach the
/// same instances as everything else without mod-side factories or caching.
/// </summary>
public interface IPlayers
{
    /// <summary>
    /// Nullable. Check for null before use.
    /// </summary>
    Player? LocalPlayer { get; }

    /// <summary>
    /// The local <see cref="MainCharacter"/> — <c>null</c> until the local
    /// entity is mapped (the underlying query yields nothing then).
    /// </summary>
    MainCharacter? LocalMainCharacter { get; }

    /// <summary>
    /// Query over every mapped main character — the players added to the
    /// game.
    /// </summary>
    ScopedQuery<MainCharacter> AreaPlayers { get; }
}
