using OblivionMpCSharpMod.State;
using BraviLor.Api.Idents;
using BraviLor.SDK.Archetypes.Core;
using BraviLor.SDK.Client.Entities;
using BraviLor.SDK.Entities;
using BraviLor.Sdk.Common.Archetypes;
using BraviLor.Relay.Client.State;
using OblivionMp.Sdk.Common.Archetypes;

namespace OblivionMp.Sdk.Internal;

internal class Players : IPlayers
{
    private readonly IEntities entities;
    private readonly OblivionMpPlayerState state;
    private readonly ClientState clientState;

    public Players(IEntities entities, OblivionMpPlayerState state, ClientState clientState)
    {
        this.entities = entities;
        this.state = state;
        this.clientState = clientState;
    }


    /// <summary>
    /// Null when no local player id is known yet or the id has no Player entity; callers must
    /// handle both cases.
    /// </summary>
    public Player? LocalPlayer => state.LocalPlayerId is PlayerId playerId && entities.TryLookup<Player, PlayerId>(playerId, out var obj)
        ? obj
        : null;

    public MainCharacter? LocalMainCharacter => state.LocalPlayerId is PlayerId playerId && entities.TryLookup<MainCharacter, PlayerId>(playerId, out var obj)
        ? obj
        : null;

    /// <summary>
    /// With no current area, or an area id whose entity is missing, this yields a default query
    /// rather than one over every main character.
    /// </summary>
    public ScopedQuery<MainCharacter> AreaPlayers => clientState.CurrentAreaId is AreaId areaId && entities.TryLookup<Area, AreaId>(areaId,out var area)
        ? entities.Query<MainCharacter>().InScope(area)
        : default ;
}
