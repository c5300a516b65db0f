/*
 * Builds a networked RelayClient for the given host, port and ticket and attaches it to the
 * container's relay client. The new client takes net stats from DI.Instance rather than the passed
 * container, the RPC offset provider and a logger from the container, and a wait callback that
 * delays one millisecond and honours the cancellation token.
 */
using OblivionMpCSharpMod.RPC;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Api.Multiplayer.RPC;
using BraviLor.SDK.Client.Relay;
using System.Threading.Tasks;

namespace OblivionMpCSharpMod;

internal static class RelayUtils
{
    public static void InitRelay(DI container, string host, int port, ConnectionTicket ticket, bool noDisconnect)
    {
        container.RelayClient.Attach(CreateRelayNetworked(container, host, port, ticket, noDisconnect));
    }

    private static RelayClient CreateRelayNetworked(
        DI container,
        string host,
        int port,
        ConnectionTicket ticket,
        bool noDisconnect
    )
    {
        var connectOptions = new RelayConnectionOptions
        {
            Ticket = ticket,
        };

        return new RelayClient(
            host,
            port,
            connectOptions,
            DI.Instance.NetStats,
            container.Resolve<RpcOffsetProvider>(),
            token => Task.Delay(1, token),
            container.LoggerFactory.CreateLogger("Relay Client"),
            noDisconnect
        );
    }
}
