using System;
using OblivionMp.Sdk.Entities.Player;
using OblivionMpCSharpMod.ECS.Entities;
using BraviLor.Sdk.Common.Entities;

namespace OblivionMp.Sdk.Entities.Extensions;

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
				
				// The entity is viewed as a main character whatever its type, so this relies on
				// the conversion to MainCharacterEntity accepting any actor.
				MainCharacterEntity actorEntity = entity;
				return actorEntity.Pawn;
			}
		}
	}
}
