/*
 * Pushes each player's nickname to the game on every update. For each entity with a player scope
 * and a nickname, it passes the raw player id and the nickname as a string to a native import.
 * There is no level check and no change detection.
 */
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using OblivionMpCSharpMod.Interop;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

internal sealed class NicknameNativeSyncSystem : QuerySystem<PlayerScopeComponent, NicknameComponent>
{
    protected override void OnUpdate()
    {
        Query.ForEachEntity((ref PlayerScopeComponent playerScope, ref NicknameComponent nickname, Entity _) =>
        {
            NativeImports.SetPlayerNickname(playerScope.PlayerId.RawValue, nickname.Nickname.ToString());
        });
    }
}
