using System;
using System.Numerics;
using Friflo.Engine.ECS;
using OblivionMpCSharpMod;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.ECS.Entities;
using OblivionMpCSharpMod.GameEvents;
using OblivionMpCSharpMod.Logging;
using BraviLor.Api.Idents;
using BraviLor.Api.Mapping.Data;
using BraviLor.Api.Mapping.Events;
using BraviLor.Api.Mapping.Tags;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Systems;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.SDK.Common.Entities;
using BraviLor.Native.Container;

namespace OblivionMP.SDK.Entities.Player;

/// <summary>
/// Represents the main character in the game world, which could be you or another player.
/// </summary>
/// <remarks>
/// Can be casted to <see cref="ReadyCharacter" />
/// </remarks>
[Obsolete("Use the MainCharacter archetype instead.")]
public readonly struct ReadyMainCharacter : IReadyEntity<ReadyMainCharacter>,
	IReadyConvertable<ReadyMainCharacter, ReadyCharacter>,
	IReadyConvertable<ReadyMainCharacter, ReadyActor>,
	IReadyConvertable<ReadyMainCharacter, ReadyObject>
{
	/// <summary>
	/// Methods used to play animations on the character.
	/// </summary>
	/// <remarks>
	/// This api is deprecated because you can play animations on any character.
	/// </remarks>
	[Obsolete("Use the AnimationState mixin instead.")]
	public readonly ref struct AnimationApi(ReadyMainCharacter character)
	{
		private readonly MainCharacterEntity _entity = character.Entity;
	}
	
	public AnimationApi Animation => new AnimationApi(this);

	/// <summary>
	/// Let you easy get actor sex.
	/// </summary>
	public CharacterSex Sex
	{
		get => Entity.GetAppearance().Sex;
		set {
			// Writes go through the mapped-field setter so the change is only applied when this
			// client may set the appearance; otherwise it is only logged.
			if (DI.Instance.MappedField.CanSetFromApi<AppearanceComponent>(Entity.Entity, out var setter))
				setter.SetFromApi(AppearanceComponent.Fields.Sex, value);
			else
				Logging.LogError("Attempted to set {Property} on a non-owned entity. This is not allowed.", "Sex");
		}
	}

	/// <summary>
	/// Let you easy get value of specific actor attribute.
	/// </summary>
	public float GetAttribute(CharacterAttribute attribute) => Entity.GetSkillAttributes().GetAttribute((byte)attribute);

	/// <summary>
	/// Let you easy set actor attribute.
	/// </summary>
	public void SetAttribute(CharacterAttribute attribute, float value)
	{
		// The setter is used only as an ownership check; the write then goes straight to the
		// component.
		if (!DI.Instance.MappedField.CanSetFromApi<SkillAttributesComponent>(Entity.Entity, out _))
		{
			Logging.LogError("Attempted to call {Method} on a non-owned entity. This is not allowed.", "SetAttribute");
			return;
		}

		Entity.GetSkillAttributes().SetAttribute((byte)attribute, value);
	}
	
	/// <summary>
	/// Let you easy get value of specific actor effect.
	/// </summary>
	public float GetEffectValue(CharacterEffect effect) => Entity.GetEffectsAttributes().GetAttribute((byte)effect);
	
	/// <summary>
	/// Let you easy set actor effect.
	/// </summary>
	public void SetEffectValue(CharacterEffect effect, float value)
	{
		if (!DI.Instance.MappedField.CanSetFromApi<EffectsAttributesComponent>(Entity.Entity, out _))
		{
			Logging.LogError("Attempted to call {Method} on a non-owned entity. This is not allowed.", "SetEffectValue");
			return;
		}

		Entity.GetEffectsAttributes().SetAttribute((byte)effect, value);
	}

	/// <summary>
	/// Let you easy get value of specific actor social attribute.
	/// </summary>
	public float GetSocialAttribute(CharacterSocialAttribute attribute) => Entity.GetSocialAttributes().GetAttribute((byte)attribute);
	
	/// <summary>
	/// Let you easy set actor social attribute.
	/// </summary>
	public void SetSocialAttribute(CharacterSocialAttribute attribute, float value)
	{
		if (!DI.Instance.MappedField.CanSetFromApi<SocialAttributesComponent>(Entity.Entity, out _))
		{
			Logging.LogError("Attempted to call {Method} on a non-owned entity. This is not allowed.", "SetSocialAttribute");
			return;
		}
		
		Entity.GetSocialAttributes().SetAttribute((byte)attribute, value);
	}

	/// <summary>
	/// Clears the inventory of the character.
	/// </summary>
	/// <remarks>
	/// Does not un-equip any items, but removes all items from the inventory.
	/// </remarks>
	public void ClearInventory()
	{
		if (DI.Instance.MappedField.CanSetFromApi<EquipmentComponent>(Entity.Entity, out var setter))
		{
			// Replaces the list with an empty default list in one mapped write instead of removing
			// entries one by one.
			setter.SetFromApi(EquipmentComponent.Fields.Items, default(NativeList<InventoryEntry>));
		}
		else
		{
			Logging.LogError("Attempted to call {Method} on a non-owned entity. This is not allowed.", "ClearInventory");
		}
	}

	/// <summary>
	/// Adds an item to the character's inventory.
	/// </summary>
	/// <param name="itemId">The Object's FormID to be added.</param>
	/// <param name="quantity">How many items will be added.</param>
	/// <remarks>
	/// Does not equip the item, but adds it to the inventory.
	/// </remarks>
	public void AddItemToInventory(FormId itemId, int quantity)
	{
		// Only ownership is checked here; the edit is made in place through a ref to the equipment
		// component.
		if (!DI.Instance.MappedField.CanSetFromApi<EquipmentComponent>(Entity.Entity, out _))
		{
			Logging.LogError("Attempted to call {Method} on a non-owned entity. This is not allowed.", "AddItemToInventory");
			return;
		}

		ref var equipment = ref Entity.GetEquipment();

		// Stacks into the first entry with the same FormId, so an item keeps a single entry;
		// adding 5 to an entry of 3 leaves one entry of 8.
		for (int i = 0; i < equipment.ItemsCount; i++)
		{
			var inventoryEntry = equipment.GetItems(i);
			if (inventoryEntry.FormId == itemId)
			{
				inventoryEntry.Count += quantity;
				// The entry is a copy, so it must be written back or the new count is lost.
				equipment.SetItems(i, inventoryEntry);
				return;
			}
		}

		// Reached only when no entry matched.
		equipment.AddItems(new(itemId,quantity));
	}

	/// <summary>
	/// Removes an item from the character's inventory.
	/// </summary>
	/// <param name="itemId">The Object's FormID to be removed.</param>
	/// <param name="quantity">How many items will be removed.</param>
	/// <remarks>
	/// If the quantity to be removed exceeds the amount present, the item is removed completely (including equipped instances).
	/// </remarks>
	/// <remarks>
	/// Also if item is left in a non-zero quantity, the equip state is seconded.
	/// </remarks>
	public void RemoveItemFromInventory(FormId itemId, int quantity=int.MaxValue)
	{
		if (!DI.Instance.MappedField.CanSetFromApi<EquipmentComponent>(Entity.Entity, out _))
		{
			Logging.LogError("Attempted to call {Method} on a non-owned entity. This is not allowed.", "RemoveItemFromInventory");
			return;
		}
		
		ref var equipment = ref Entity.GetEquipment();

		for (int i = 0; i < equipment.ItemsCount; i++)
		{
			var inventoryEntry = equipment.GetItems(i);
			if (inventoryEntry.FormId != itemId)
				continue;
				
			// Example: count 3, quantity 5 gives -2, so the entry is removed; quantity 2 gives 1
			// and the entry is kept.
			var newCount = inventoryEntry.Count - quantity;

			if (newCount <= 0)
			{
				equipment.RemoveAtItems(i);
			}
			else
			{
				inventoryEntry.Count = newCount;
				equipment.SetItems(i, inventoryEntry);
			}

			// Only the first matching entry is changed, in line with AddItemToInventory keeping
			// one entry per FormId.
			return;
		}
	}

	/// <summary>
	/// Checks if the character has a specific item in their inventory.
	/// </summary>
	/// <param name="itemId">The Object's FormID to check for.</param>
	/// <returns>True if the character has the item, false otherwise.</returns>
	public bool HasItemInInventory(FormId itemId) => 
		HasItemInInventory(itemId, out _);

	/// <summary>
    /// Checks if the character has a specific item in their inventory.
    /// </summary>
	/// <param name="itemId">The Object's FormID to check for.</param>
	/// <param name="itemCount">The amount of items in inventory of that type.</param>
    /// <returns>True if the character has the item, false otherwise.</returns>
	public bool HasItemInInventory(FormId itemId, out int itemCount)
	{
		itemCount = 0;

		// Even this read is refused for characters this client cannot set, so a remote character
		// always reports false with a count of 0.
		if (!DI.Instance.MappedField.CanSetFromApi<EquipmentComponent>(Entity.Entity, out _))
		{
			Logging.LogError("Attempted to call {Method} on a non-owned entity. This is not allowed.", "HasItemInInventory");
			return false;
		}

		// Taken by value, unlike the edit methods, since nothing is written back.
		var equipment = Entity.GetEquipment();

		for (int i = 0; i < equipment.ItemsCount; i++)
		{
			var inventoryEntry = equipment.GetItems(i);
			if (inventoryEntry.FormId != itemId)
				continue;

			itemCount+=inventoryEntry.Count;
			// Returns on the first match; a matching entry with a count of zero or below reports false.
			return itemCount >0;
		}

		return false;
	}
	
	/// <summary>
	/// Let you easy check if actor has torch equipped.
	/// </summary>
	public bool HasTorchEquipped => Entity.GetAnimationState().CharacterStateFlags.HasFlag(CharacterFlag3p.TorchEquipped);

	/// <summary>
	/// Let you easy check if actor has quiver equipped.
	/// </summary>
	public bool HasQuiverEquipped => Entity.GetQuiver().HasQuiver;

	/// <summary>
	/// Let you easy access count of arrows in actor quiver.
	/// </summary>
	public int ArrowCount
	{
		get => Entity.GetQuiver().ArrowCount;
		// Setting needs both a quiver and ownership; either missing only logs an error.
		[Obsolete("Doesn't seem to do anything")]
		set {
			if (!HasQuiverEquipped)
			{
				Logging.LogError("Attempted to set {Property} on an entity without a quiver equipped. This is not allowed.", "ArrowCount");
				return;
			}

			if (DI.Instance.MappedField.CanSetFromApi<QuiverComponent>(Entity.Entity, out var setter))
				setter.SetFromApi(QuiverComponent.Fields.ArrowCount, value);
			else
				Logging.LogError("Attempted to set {Property} on a non-owned entity. This is not allowed.", "ArrowCount");
		}
	}

	/// <summary>
	/// The unique identifier for the player (correlates to SteamId).
	/// </summary>
	public PlayerId PlayerId => Get<MainCharacterComponent>().PlayerId;

	/// <summary>
	/// The nickname of the player.
	/// </summary>
	public string Nickname => GetGlobal<NicknameComponent>().Nickname.ToString();

	private ISynchronizationApi Api { get; }
	internal MainCharacterEntity Entity { get; }

	internal ReadyMainCharacter(ISynchronizationApi api, Entity entity)
	{
		Api = api;
		Entity = new MainCharacterEntity(entity);
	}

	/// <inheritdoc />
	public bool IsValid => !Entity.Entity.IsNull;

	/// <summary>
	/// Implicit cast to <see cref="ReadyObject" />.
	/// </summary>
	public static implicit operator ReadyObject(ReadyMainCharacter mainCharacter) => new(mainCharacter.Api, mainCharacter.Entity.Entity);

	/// <summary>
	/// Explicit cast from <see cref="ReadyObject" />.
	/// </summary>
	/// <exception cref="InvalidCastException">Thrown when the provided <see cref="ReadyObject" /> is not a ReadyMainCharacter.</exception>
	public static explicit operator ReadyMainCharacter(ReadyObject obj)
	{
		// The entity is checked before wrapping, so a cast can never produce a wrapper around a
		// non-main character.
		if (!MainCharacterEntity.IsMainCharacter(obj.Entity))
			throw new InvalidCastException("The provided ReadyObject is not ReadyMainCharacter.");

		return new ReadyMainCharacter(obj.Api, obj.Entity);
	}

	/// <summary>
	/// Implicit cast to <see cref="ReadyCharacter" />.
	/// </summary>
	public static implicit operator ReadyCharacter(ReadyMainCharacter mainCharacter) => new(mainCharacter.Api, mainCharacter.Entity.Entity);

	/// <summary>
	/// Explicit cast from <see cref="ReadyCharacter" />.
	/// </summary>
	/// <exception cref="InvalidCastException">Thrown when the provided <see cref="ReadyCharacter" /> is not a ReadyMainCharacter.</exception>
	public static explicit operator ReadyMainCharacter(ReadyCharacter character)
	{
		if (!MainCharacterEntity.IsMainCharacter(character.Entity))
			throw new InvalidCastException("The provided ReadyCharacter is not MainCharacterEntity.");

		return new ReadyMainCharacter(character.Api, character.Entity);
	}

	/// <summary>
	/// Explicit interface members let generic code build and unpack this wrapper without exposing
	/// Api.
	/// </summary>
	ReadyMainCharacter IReadyEntity<ReadyMainCharacter>.Construct(ISynchronizationApi api, Entity entity) => new(api, entity);
	void IReadyEntity<ReadyMainCharacter>.Deconstruct(out ISynchronizationApi api, out Entity entity)
	{
		api    = Api;
		entity = Entity.Entity;
	}

	/// <summary>
	/// Retrieves the singleton component of type T associated with the main character.
	/// </summary>
	/// <typeparam name="T">The type of the component to retrieve, must be a struct that implements IComponent.</typeparam>
	/// <returns>A reference to the component of type T.</returns>
	public ref T GetGlobal<T>()
		where T : struct, IComponent
	{
		var playerId = PlayerId;
		Entity entity = default;
		// Scans every player scope entity on each call; if several match, the last one wins.
		DI.Instance.World.Query<PlayerScopeComponent>().ForEachEntity((ref PlayerScopeComponent player, Entity e) =>
		{
			if(player.PlayerId == playerId)
				entity = e;
		});
		// When no scope entity matches, entity stays default and the component lookup runs on a
		// null entity.
		return ref entity.GetComponent<T>();
	}

	/// <summary>
	/// (Non-global) - Retrieves the component of type T associated with the main character.
	/// </summary>
	public ref T Get<T>()
		where T : struct, IComponent
	{
		return ref Entity.Entity.GetComponent<T>();
	}
	
	/// <summary>
	/// Rebirths the local player, effectively respawning them in the game world.
	/// </summary>
	public void RebirthLocalPlayer()
	{
		var localPlayerPawn = DI.Instance.EntityActorState.GetLocalPlayerPawn();
		// Compares native pawns, so only the character currently driving the local pawn can be
		// reborn.
		if (Entity.Pawn != localPlayerPawn)
		{
			Logging.LogWarning("RebirthLocalPlayer is local-player only and was called on a remote character. Ignoring.");
			return;
		}

		var receiveSystem = DI.Instance.Resolve<ReceiveSystem>();
		// The event is raised later on the receive system's scheduler, and the pawn is read again
		// there because it may change before the callback runs.
		receiveSystem.Scheduler.Schedule(cb =>
		{
			var localPlayerPawn = DI.Instance.EntityActorState.GetLocalPlayerPawn();
			DI.Instance.MappedEventManager.InvokeInGameIfApplicable(new CharacterRebirthEvent(localPlayerPawn));
		});
	}
	
	/// <summary>
	/// Whether the player is currently in combat.
	/// </summary>
	public bool InCombat => Entity.GetPlayerActivity().InCombat;
	
	/// <summary>
	/// Whether the player is currently in dialogue.
	/// </summary>
	public bool InDialogue => Entity.GetPlayerActivity().InDialogue;

	/// <summary>
	/// The position of the character in the game world.
	/// </summary>
	public Vector3 Position
	{
		get => Entity.GetTransform().Position;
		set
		{
			if(DI.Instance.MappedField.CanSetFromApi<TransformComponent>(Entity.Entity, out var setter))
				setter.SetFromApi(TransformComponent.Fields.Position, value);
			else
				Logging.LogError("Attempted to set {Property} on a non-owned entity. This is not allowed.", "Position");
		}
	}

	/// <summary>
	/// The rotation of the character in the game world.
	/// </summary>
	public float Rotation
	{
		get => Entity.GetTransform().Rotation;
		set
		{
			if(DI.Instance.MappedField.CanSetFromApi<TransformComponent>(Entity.Entity, out var setter))
				setter.SetFromApi(TransformComponent.Fields.Rotation, value);
			else
				Logging.LogError("Attempted to set {Property} on a non-owned entity. This is not allowed.", "Rotation");
		}
	}
	
	/// <summary>
	/// Visibility of character.
	/// </summary>
	/// <remarks>
	/// This value is reversed on local clients because client hides player.
	/// </remarks>
	public float Visibility
	{
		get
		{
			var character = Entity.Entity;
			// Characters without the local visibility component count as fully visible.
			if (!character.HasComponent<LocalVisibilityComponent>())
				return 1f;
			// Hidden is stored inverted, so Hidden 0.25 reads as Visibility 0.75.
			return 1f - character.GetComponent<LocalVisibilityComponent>().Hidden;
		}
	}
	
	/// <summary>
	/// Whether the character is dead.
	/// </summary>
	public bool IsDead => Entity.GetVitals().IsDead;
	
	/// <summary>
	/// The character's current health.
	/// </summary>
	public float Hp
	{
		get => Entity.GetVitals().Hp;
		set
		{
			if (DI.Instance.MappedField.CanSetFromApi<VitalsComponent>(Entity.Entity, out var setter))
				setter.SetFromApi(VitalsComponent.Fields.Hp, value);
			else
				Logging.LogError("Attempted to set {Property} on a non-owned entity. This is not allowed.", "Hp");
		}
	}
	
	/// <summary>
	/// The character's maximum health.
	/// </summary>
	public float MaxHp
	{
		// MaxHp maps to HpBase, so getting and setting both use the base value.
		get => Entity.GetVitals().HpBase;
		set
		{
			if (DI.Instance.MappedField.CanSetFromApi<VitalsComponent>(Entity.Entity, out var setter))
				setter.SetFromApi(VitalsComponent.Fields.HpBase, value);
			else
				Logging.LogError("Attempted to set {Property} on a non-owned entity. This is not allowed.", "MaxHp");
		}
	}
	
	/// <summary>
	/// The character's current magicka.
	/// </summary>
	public float Magicka
	{
		get => Entity.GetVitals().Magicka;
		set
		{
			if (DI.Instance.MappedField.CanSetFromApi<VitalsComponent>(Entity.Entity, out var setter))
				setter.SetFromApi(VitalsComponent.Fields.Magicka, value);
			else
				Logging.LogError("Attempted to set {Property} on a non-owned entity. This is not allowed.", "Magicka");
		}
	}
	
	/// <summary>
	/// The character's current stamina.
	/// </summary>
	public float Fatigue
	{
		get => Entity.GetVitals().Fatigue;
		set
		{
			if (DI.Instance.MappedField.CanSetFromApi<VitalsComponent>(Entity.Entity, out var setter))
				setter.SetFromApi(VitalsComponent.Fields.Fatigue, value);
			else
				Logging.LogError("Attempted to set {Property} on a non-owned entity. This is not allowed.", "Fatigue");
		}
	}
}
