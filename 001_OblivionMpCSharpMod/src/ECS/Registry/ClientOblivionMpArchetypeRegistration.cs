/*
 * Builds the client's ECS archetypes from the server archetype shapes, adds the components that
 * exist only on this client, and exposes the resulting ids; it also translates between network
 * form ids and the game's local form ids. Register must run before any archetype property or
 * Bindings is read, because every getter throws until its backing field is set.
 * DynamicFormRegistry relies on LocalDynamicFormComponent on form entities. A form entity whose
 * form id is still 0 is treated as waiting for its game form. A dynamic local form id maps back to
 * a network id only once its form entity has a MetadataComponent.
 */
using Friflo.Engine.ECS;
using BraviLor.Api.Multiplayer.ECS.Managers;
using BraviLor.Api.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using OblivionMpCSharpMod.ECS.Components;
using BraviLor.Api.ECS.Registry;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using OblivionMpCSharpMod.ECS.Values;
using static BraviLor.Relay.Common.Oblivion.ECS.Registry.OblivionComponentUtils;

namespace OblivionMpCSharpMod.ECS.Registry;

internal class ClientOblivionMpArchetypeRegistration : IArchetypeRegistration, IArchetypeShapeBindings
{
    /// <summary>
    /// Each field stays null until Register assigns it, and the matching public property turns a
    /// null into an InvalidOperationException rather than returning a default id.
    /// </summary>
    private ArchetypeId? _mainCharacterArchetype;
    private ArchetypeId? _droppedItemArchetype;
    private ArchetypeId? _furnitureArchetype;
    private ArchetypeId? _alchemyFormEntityArchetype;
    private ArchetypeId? _spellFormEntityArchetype;
    private ArchetypeId? _npcArchetype;
    private ArchetypeId? _summonArchetype;
    private ArchetypeId? _containerArchetype;
    private ArchetypeId? _floraArchetype;
    private ArchetypeId? _enchantedItemFormEntityArchetype;
    private ArchetypeId? _doorArchetype;
    private ArchetypeId? _activatorArchetype;

    public ArchetypeId MainCharacterArchetype
    {
        get => _mainCharacterArchetype ?? throw new InvalidOperationException("Main character archetype has not been registered yet.");
        private set => _mainCharacterArchetype = value;
    }

    public ArchetypeId DroppedItemArchetype
    {
        get => _droppedItemArchetype ?? throw new InvalidOperationException("Dropped item archetype has not been registered yet.");
        private set => _droppedItemArchetype = value;
    }

    public ArchetypeId FurnitureArchetype
    {
        get => _furnitureArchetype ?? throw new InvalidOperationException("Furniture archetype has not been registered yet.");
        private set => _furnitureArchetype = value;
    }

    public ArchetypeId AlchemyFormEntityArchetype
    {
        get => _alchemyFormEntityArchetype ?? throw new InvalidOperationException("Alchemy form entity archetype has not been registered yet.");
        private set => _alchemyFormEntityArchetype = value;
    }

    public ArchetypeId SpellFormEntityArchetype
    {
        get => _spellFormEntityArchetype ?? throw new InvalidOperationException("Spell form entity archetype has not been registered yet.");
        private set => _spellFormEntityArchetype = value;
    }

    /// <summary>
    /// Pairs a fully qualified archetype name with each of the twelve registered ids. The
    /// collection is built on every read, so reading it before Register throws at the first unset
    /// property, MainCharacterArchetype.
    /// </summary>
    public IEnumerable<(string FullName, ArchetypeId Id)> Bindings =>
    [
        ("OblivionMP.SDK.Common.Archetypes.MainCharacter", MainCharacterArchetype),
        ("OblivionMP.SDK.Common.Archetypes.DroppedItem", DroppedItemArchetype),
        ("OblivionMP.SDK.Common.Archetypes.Furniture", FurnitureArchetype),
        ("OblivionMP.SDK.Common.Archetypes.AlchemyForm", AlchemyFormEntityArchetype),
        ("OblivionMP.SDK.Common.Archetypes.SpellForm", SpellFormEntityArchetype),
        ("OblivionMP.SDK.Common.Archetypes.Npc", NpcArchetype),
        ("OblivionMP.SDK.Common.Archetypes.ServerSummon", SummonArchetype),
        ("OblivionMP.SDK.Common.Archetypes.Container", ContainerArchetype),
        ("OblivionMP.SDK.Common.Archetypes.Flora", FloraArchetype),
        ("OblivionMP.SDK.Common.Archetypes.EnchantedItemForm", EnchantedItemFormEntityArchetype),
        ("OblivionMP.SDK.Common.Archetypes.Door", DoorArchetype),
        ("OblivionMP.SDK.Common.Archetypes.WorldActivator", ActivatorArchetype),
    ];

    public ArchetypeId NpcArchetype
    {
        get => _npcArchetype ?? throw new InvalidOperationException("Npc archetype has not been registered yet.");
        private set => _npcArchetype = value;
    }

    public ArchetypeId SummonArchetype
    {
        get => _summonArchetype ?? throw new InvalidOperationException("Summon archetype has not been registered yet.");
        private set => _summonArchetype = value;
    }

    public ArchetypeId ContainerArchetype
    {
        get => _containerArchetype ?? throw new InvalidOperationException("Container archetype has not been registered yet.");
        private set => _containerArchetype = value;
    }

    public ArchetypeId FloraArchetype
    {
        get => _floraArchetype ?? throw new InvalidOperationException("Flora archetype has not been registered yet.");
        private set => _floraArchetype = value;
    }

    public ArchetypeId EnchantedItemFormEntityArchetype
    {
        get => _enchantedItemFormEntityArchetype ?? throw new InvalidOperationException("Enchanted item form entity archetype has not been registered yet.");
        private set => _enchantedItemFormEntityArchetype = value;
    }

    public ArchetypeId DoorArchetype
    {
        get => _doorArchetype ?? throw new InvalidOperationException("Door archetype has not been registered yet.");
        private set => _doorArchetype = value;
    }

    public ArchetypeId ActivatorArchetype
    {
        get => _activatorArchetype ?? throw new InvalidOperationException("Activator archetype has not been registered yet.");
        private set => _activatorArchetype = value;
    }

    /// <summary>
    /// Each registration starts from the builder returned by the matching GetServer…Archetype
    /// helper and appends client-only components. Each client archetype is therefore the server
    /// shape plus local extras, so a component added to the server shape also reaches the client.
    /// </summary>
    public void Register(IArchetypeRegistry world)
    {
        // The main character gets the appearance, identity and visibility components that no other
        // archetype here gets, and it has no LocalSyncedComponent, unlike the world objects below.
        MainCharacterArchetype = world.RegisterArchetype(GetServerMainCharacterArchetype()
            .Add<LocalAnimationComponent>()
            .Add<LocalAppearanceComponent>()
            .Add<LocalCharacterIdentityComponent>()
            .Add<LocalEquipmentComponent>()
            .Add<LocalInterpolationComponent<TransformComponent>>()
            .Add<LocalInterpolationComponent<AnimationMovementComponent>>()
            .Add<MappingComponent<nint>>()
            .Add<LocalRefIdComponent>()
            .Add<LocalVisibilityComponent>());

        // Dropped items take the world-object set of MappingComponent<nint>, LocalRefIdComponent
        // and LocalSyncedComponent, plus extra dropped-item data.
        DroppedItemArchetype = world.RegisterArchetype(GetServerDroppedItemArchetype()
            .Add<MappingComponent<nint>>()
            .Add<LocalRefIdComponent>()
            .Add<LocalSyncedComponent>()
            .Add<LocalDroppedItemExtraDataComponent>());

        FurnitureArchetype = world.RegisterArchetype(GetServerFurnitureArchetype()
            .Add<MappingComponent<nint>>()
            .Add<LocalRefIdComponent>()
            .Add<LocalSyncedComponent>());

        // The form-entity archetypes (alchemy, spell and, further down, enchanted item) add only
        // LocalDynamicFormComponent, which DynamicFormRegistry reads and indexes.
        AlchemyFormEntityArchetype = world.RegisterArchetype(GetServerAlchemyFormEntityArchetype()
            .Add<LocalDynamicFormComponent>());

        SpellFormEntityArchetype = world.RegisterArchetype(GetServerSpellFormEntityArchetype()
            .Add<LocalDynamicFormComponent>());

        // NPCs and summons get the same local set from AddNpcLocals, so a component added there
        // reaches both.
        NpcArchetype = world.RegisterArchetype(AddNpcLocals(GetServerNpcArchetype()));
        SummonArchetype = world.RegisterArchetype(AddNpcLocals(GetServerSummonArchetype()));

        // Containers add LocalContainerItemsComponent on top of the world-object set.
        ContainerArchetype = world.RegisterArchetype(GetServerContainerArchetype()
            .Add<MappingComponent<nint>>()
            .Add<LocalRefIdComponent>()
            .Add<LocalSyncedComponent>()
            .Add<LocalContainerItemsComponent>());

        FloraArchetype = world.RegisterArchetype(GetServerFloraArchetype()
            .Add<MappingComponent<nint>>()
            .Add<LocalRefIdComponent>()
            .Add<LocalSyncedComponent>());

        EnchantedItemFormEntityArchetype = world.RegisterArchetype(GetServerEnchantedItemFormEntityArchetype()
            .Add<LocalDynamicFormComponent>());

        DoorArchetype = world.RegisterArchetype(GetServerDoorArchetype()
            .Add<MappingComponent<nint>>()
            .Add<LocalRefIdComponent>()
            .Add<LocalSyncedComponent>());

        ActivatorArchetype = world.RegisterArchetype(GetServerActivatorArchetype()
            .Add<MappingComponent<nint>>()
            .Add<LocalRefIdComponent>()
            .Add<LocalSyncedComponent>());
    }

    /// <summary>
    /// Adds the world-object set plus animation, equipment, AI intent, and interpolation of
    /// transform and movement. It returns the same builder chain so the result can go straight to
    /// RegisterArchetype.
    /// </summary>
    private static ArchetypeBuilder AddNpcLocals(ArchetypeBuilder builder)
    {
        return builder
            .Add<MappingComponent<nint>>()
            .Add<LocalRefIdComponent>()
            .Add<LocalSyncedComponent>()
            .Add<LocalAnimationComponent>()
            .Add<LocalEquipmentComponent>()
            .Add<LocalAiIntentComponent>()
            .Add<LocalInterpolationComponent<TransformComponent>>()
            .Add<LocalInterpolationComponent<AnimationMovementComponent>>();
    }
}

/// <summary>
/// Maps between NetworkFormId values and game form ids. A network form with a default form entity
/// net id names a form from the load order. Any other form is resolved through the form entity that
/// carries it.
/// </summary>
internal class DynamicFormRegistry
{
    private readonly INetworkedEntityManager _netEntity;
    /// <summary>
    /// Indexes form entities by the uint value of their LocalDynamicFormComponent, so
    /// TryGetFormNetId can find the entity for a local form id without running a query.
    /// </summary>
    private readonly ComponentIndex<LocalDynamicFormComponent, uint> _formEntitiesByFormId;

    public DynamicFormRegistry(Store world, INetworkedEntityManager netEntity)
    {
        _netEntity = netEntity;
        _formEntitiesByFormId = world.ComponentIndex<LocalDynamicFormComponent, uint>();
    }

    /// <summary>
    /// Returns Materialized with a usable id, Materializing when the form entity exists but its
    /// game form id is still 0, or FormEntityNotFound; localFormId is 0 in the last two cases.
    /// </summary>
    public DynamicFormLookupResult TryGetLocalFormId(
        BraviLor.Relay.Common.Oblivion.ECS.Values.NetworkFormId networkFormId,
        out uint localFormId)
    {
        localFormId = 0;

        // With no form entity, the form's own FormId is handed back as the local id without any
        // lookup.
        if (networkFormId.FormEntityNetId == default)
        {
            localFormId = (uint)networkFormId.FormId;
            return DynamicFormLookupResult.Materialized;
        }

        // An entity that exists but has no LocalDynamicFormComponent counts as not found, the same
        // as an unknown net id.
        if (!_netEntity.TryGetEntityByNetworkId(networkFormId.FormEntityNetId, out var entity) ||
            !entity.Value.HasComponent<LocalDynamicFormComponent>())
        {
            return DynamicFormLookupResult.FormEntityNotFound;
        }

        localFormId = entity.Value.GetComponent<LocalDynamicFormComponent>().FormId;
        return localFormId == 0
            ? DynamicFormLookupResult.Materializing
            : DynamicFormLookupResult.Materialized;
    }

    /// <summary>
    /// The way back: the network form id for a local form id. A form from the load order is its own
    /// network form id; a form made at run time goes by the net id of the form entity that carries
    /// it, and has none (false) until one does.
    /// </summary>
    public bool TryGetFormNetId(uint localFormId, out NetworkFormId networkFormId)
    {
        if (!DynamicFormId.IsDynamic(localFormId))
        {
            networkFormId = new FormId(localFormId);
            return true;
        }

        // One game form has at most one form entity; a form entity without metadata is not
        // networked yet.
        var formEntities = _formEntitiesByFormId[localFormId];
        if (formEntities.Count > 0 && formEntities[0].TryGetComponent(out MetadataComponent metadata))
        {
            networkFormId = new NetworkFormId { FormEntityNetId = metadata.NetId };
            return true;
        }

        networkFormId = default;
        return false;
    }
}
