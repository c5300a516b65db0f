/*
 * Adds a nullable Pawn property to ready entities that can convert to ReadyActor, reading the pawn
 * through the entity's MainCharacterEntity view.
 */
using System;
using OblivionMP.SDK.Entities.Player;
using OblivionMpCSharpMod.ECS.Entities;
using BraviLor.SDK.Common.Entities;

namespace OblivionMP.SDK.Entities.Extensions;

[Obsolete("Use the archetype instead.")]
public static class ReadyActorExtensions
{
	extension<TSelf>(TSelf obj)
		where TSelf : struct, IReadyEntity<TSelf>, IReadyConvertable<TSelf, ReadyActor>
	{
		public nint? Pawn
		{
			get
			{
				obj.Deconstruct(out _, out var entity);
				
				// Wraps the raw ECS entity through an implicit conversion, without checking that
				// it is a main character.
				MainCharacterEntity actorEntity = entity;
				return actorEntity.Pawn;
			}
		}
	}
}
