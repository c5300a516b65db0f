/*
 * Binds numpad six, with no modifiers and from polled input, to a request to rotate cell masters.
 * The key handler logs, then queues SendRotateCellMasters on the relay client's scheduler rather
 * than sending from the handler, which runs on the game thread.
 */
using Microsoft.Extensions.Logging;
using BraviLor.SDK.Client.Relay;

namespace OblivionMpCSharpMod.Input;

internal class CellMasterRotationService
{
    private readonly OblivionInputHandler _input;
    private readonly RpcHandlers _rpc;
    private readonly HotSwappableRelayClient _relayClient;
    private readonly ILogger<CellMasterRotationService> _logger;

    public CellMasterRotationService(
        OblivionInputHandler input,
        RpcHandlers rpc,
        HotSwappableRelayClient relayClient,
        ILogger<CellMasterRotationService> logger)
    {
        _input = input;
        _rpc = rpc;
        _relayClient = relayClient;
        _logger = logger;
    }

    public void Register()
    {
        _input.RegisterKeydownEvent(
            Key.NUM_SIX,
            ModifierKeys.None,
            KeySource.Polled,
            _ =>
            {
                _logger.LogInformation("Requesting cell master rotation");
                // The static lambda gets the service as state, so it captures nothing; the RPC
                // handler is read from it when the scheduled work runs.
                _relayClient.Scheduler.Schedule(
                    static (_, self) => self._rpc.SendRotateCellMasters(),
                    this);
            });
    }
}
