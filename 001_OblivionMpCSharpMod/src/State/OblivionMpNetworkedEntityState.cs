/*
 * Translates between network ids and game object pointers through the ECS world. A network id
 * finds an entity via the networked entity manager, then the entity's MappingComponent gives the
 * pointer. The reverse lookup goes through the pawn state's index and the entity's metadata NetId.
 */
using System;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.Logging;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Values;
using BraviLor.Api.Multiplayer.ECS.Managers;

namespace OblivionMpCSharpMod.State;

class OblivionMpNetworkedEntityState
{
    INetworkedEntityManager _netEntity;

    OblivionMpPawnState _pawnState;

    public OblivionMpNetworkedEntityState(INetworkedEntityManager netEntity,
        OblivionMpPawnState pawnState)
    {
        _netEntity = netEntity;
        _pawnState = pawnState;
    }

    public IntPtr GetPawnByNetworkId(NetworkId netId)
    {
        // Either lookup missing yields IntPtr.Zero, so callers see one "no pawn" value.
        if (!_netEntity.TryGetEntityByNetworkId(netId, out var entity))
            return IntPtr.Zero;
        if (entity.Value.TryGetComponent<MappingComponent<IntPtr>>(out var component))
        {
            return component.GameObject;
        }
        return IntPtr.Zero;
    }

    public NetworkId? GetNetworkIdByPawn(IntPtr pawn)
    {
        // A zero pointer is never looked up and means no network id.
        if (pawn == IntPtr.Zero)
            return null;
        if (_pawnState.GetEntityByPawn(pawn) is {} entity)
        { 
            return entity.GetMeta().NetId;
        }
        return null;
    }
}
