/*
 * Hosted service that turns level transitions into area membership: when the event bus reports
 * that a gameplay level began, it joins that area through ConnectionManager, and when the level
 * ends it leaves the current area. Subscriptions are added in OnScopeStart and removed in Dispose,
 * so transitions raised before the scope starts or after disposal are not acted on.
 */
using BraviLor.Api.DI;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Api.Multiplayer.Protocol;
using BraviLor.Api.Multiplayer.RPC;
using OblivionMP.SDK.Common;
using OblivionMpCSharpMod.State;

namespace OblivionMpCSharpMod;

internal class OblivionMpLevelTransitionConnectionController : IHostedService, IDisposable
{
    private readonly OblivionMpEventBus _eventBus;
    private readonly ConnectionManager _connection;
    private readonly ILogger _logger;

    public OblivionMpLevelTransitionConnectionController(
        Store world,
        OblivionMpEventBus eventBus,
        ConnectionManager connection,
        MappingComponentExtensions.NativeEntityDeleteImpl deleteImpl,
        ILogger logger
    )
    {
        _eventBus = eventBus;
        _connection = connection;
        _logger = logger;
    }

    public void OnScopeStart()
    {
        _eventBus.OnBeginPlayGameplayLevel += OnBeginPlayGameplayLevel;
        _eventBus.OnEndPlayGameplayLevel += OnEndPlayGameplayLevel;
    }

    public void Dispose()
    {
        _eventBus.OnEndPlayGameplayLevel -= OnEndPlayGameplayLevel;
        _eventBus.OnBeginPlayGameplayLevel -= OnBeginPlayGameplayLevel;
    }

    private void OnBeginPlayGameplayLevel(AreaId areaId)
    {
        _logger.LogDebug($"Trying to join an area with ID {areaId}.");
        // Runs synchronously inside the bus invocation, before TryInvokeBeginPlayGameplayLevel
        // returns to its caller.
        _connection.JoinArea(areaId);
    }

    private void OnEndPlayGameplayLevel()
    {
        // Runs while the bus still reports IsGameplayLevel as true.
        _connection.LeaveArea();
    }
}
