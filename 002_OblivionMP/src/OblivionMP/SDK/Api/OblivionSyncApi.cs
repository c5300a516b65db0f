/*
 * Implements the synchronization contract over a Friflo ECS Store, wrapping matching entities in
 * ReadyMainCharacter or ReadyDroppedItem objects that carry this instance with them.
 * OblivionMpPlayerState supplies the local character and id lookups, and ClientState supplies
 * which players are in the area. Spawning a dropped item resolves services from DI and hands
 * entity creation to the receive system's scheduler.
 */
using System.Numerics;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Systems;
using BraviLor.Api.State;
using BraviLor.SDK.Client.Relay.State;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.SDK.Common.Entities;
using OblivionMP.SDK.Entities.DroppedItem;
using OblivionMP.SDK.Entities.Player;
using OblivionMpCSharpMod;
using OblivionMpCSharpMod.ECS.Entities;
using OblivionMpCSharpMod.State;
using Friflo.Engine.ECS;

namespace OblivionMP.SDK.Api;

[Obsolete("Use IEntities instead.")]
internal sealed class OblivionSyncApi : IOblivionSyncApi
{
    private readonly OblivionMpPlayerState _state;
    private readonly ClientState _clientState;
    private readonly Store _world;

    public OblivionSyncApi(OblivionMpPlayerState state, ClientState clientState, Store world)
    {
        _state = state;
        _clientState = clientState;
        _world = world;
    }

    /// <summary>
    /// Throws when no local character exists; LocalPlayer is the form that returns null instead.
    /// </summary>
    public ReadyMainCharacter RequireLocalPlayer()
    {
        if (!_state.LocalMainCharacter.HasValue)
        {
            throw new InvalidOperationException("Local player does not exist.");
        }

        return new ReadyMainCharacter(this, _state.LocalMainCharacter.Value.Entity);
    }

    /// <summary>
    /// Builds a new wrapper on every read rather than caching one.
    /// </summary>
    public ReadyMainCharacter? LocalPlayer => _state.LocalMainCharacter.HasValue
        ? new ReadyMainCharacter(this, _state.LocalMainCharacter.Value.Entity)
        : null;

    /// <summary>
    /// The iterator is deferred: the query runs when the caller enumerates, not when the property
    /// is read, and it yields one wrapper per entity with a MainCharacterComponent.
    /// </summary>
    public IEnumerable<ReadyMainCharacter> AllPlayers
    {
        get
        {
            foreach (Chunks<MainCharacterComponent> chunk in _world.Query<MainCharacterComponent>().Chunks)
            {
                foreach (Entity entity in chunk.Entities)
                {
                    yield return new ReadyMainCharacter(this, entity);
                }
            }
        }
    }

    public IEnumerable<ReadyMainCharacter> AreaPlayers
    {
        get
        {
            // Area ids with no matching character in the player state are skipped, so this can
            // yield fewer players than ClientState.AreaPlayers holds.
            foreach (PlayerId id in _clientState.AreaPlayers)
            {
                MainCharacterEntity? character = _state.GetMainCharacterById(id);
                if (character.HasValue)
                    yield return new ReadyMainCharacter(this, character.Value.Entity);
            }
        }
    }

    public IEnumerable<ReadyDroppedItem> AllDroppedItems
    {
        get
        {
            // A dropped item here means any entity that has a TransformComponent and no
            // QuiverComponent.
            ComponentTypes quiver = ComponentTypes.Get<QuiverComponent>();
            foreach (Chunks<TransformComponent> chunk in _world.Query<TransformComponent>().WithoutAnyComponents(in quiver).Chunks)
            {
                foreach (Entity entity in chunk.Entities)
                {
                    yield return new ReadyDroppedItem(this, entity);
                }
            }
        }
    }

    public void SpawnDroppedItem(FormId item, int stackSize, Vector3 position, float durability = -1, float charge = -1)
    {
        if (!_state.LocalMainCharacter.HasValue)
        {
            throw new InvalidOperationException("Cannot spawn a dropped item before the local main character exists.");
        }

        // The cell is read before scheduling and captured by the lambda, so the item goes into the
        // cell the local character had when the call was made.
        ParentCellComponent localCell = _state.LocalMainCharacter.Value.Entity.GetComponent<ParentCellComponent>();
        IClientEntityManager manager = DI.Instance.Resolve<IClientEntityManager>();
        var archetype = DI.Instance.OblivionArchetypes.DroppedItemArchetype;
        // Creation is only scheduled, so the item does not exist yet when this method returns.
        DI.Instance.Resolve<ReceiveSystem>().Scheduler.Schedule(_ => manager.CreateAreaEntity(archetype, b =>
        {
            // Each component is put in a local first because the builder's Add takes it by ref.
            var transform = new TransformComponent { Position = position };
            b.Add(ref transform);
            var baseId = new BaseIdComponent { BaseId = item };
            b.Add(ref baseId);
            var stackCount = new StackCountComponent(stackSize);
            b.Add(ref stackCount);
            var extraData = new DroppedItemExtraDataComponent(durability, charge);
            b.Add(ref extraData);
            b.Add(ref localCell);
        }));
    }
}
