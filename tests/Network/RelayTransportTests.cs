extern alias relayserver;
using BraviLor.Api.ECS.Managers;
using BraviLor.Api.ECS.Registry;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Api.Multiplayer.ECS.Archetypes;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Managers;
using BraviLor.Api.Multiplayer.ECS.Registry;
using BraviLor.Api.Multiplayer.ECS.Systems;
using BraviLor.Api.Multiplayer.RPC;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Registry;
using BraviLor.SDK.Client.Relay;
using BraviLor.SDK.Client.Relay.State;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging.Abstractions;
using relayserver::RelayServer;

namespace OblivionMpCSharpMod.Tests.Network;

public class RelayTransportTests
{
    /// <summary>One game's side of the session, built the way the mod's container builds it.</summary>
    private sealed class Side
    {
        public Side(int port)
        {
            World = new Store([
                new DefaultAreaArchetypeRegistration(new AreaComponentRegistry([new OblivionAreaRegistration()])),
                new DefaultPlayerArchetypeRegistration(new PlayerComponentRegistry([new OblivionPlayerRegistration()])),
                new DefaultWorldArchetypeRegistration(new WorldComponentRegistry([new OblivionWorldRegistration()])),
            ]);
            var components = new NetworkedComponentRegistry([new DefaultNetworkedComponentRegistration(), new OblivionNetworkedComponentRegistration()]);
            Relay = new HotSwappableRelayClient(Receive, World, State, components, new NetworkedEntityManager(World),
                new EntityDeleteManager([], World), NullLogger.Instance);
            Relay.Attach(new RelayClient("127.0.0.1", port, new RelayConnectionOptions { Ticket = new ConnectionTicket(Guid.NewGuid()) },
                new NetworkSessionStats("", 0, 1000), new RpcOffsetProvider(), _ => Task.CompletedTask, NullLogger.Instance, false));
        }

        public Store World { get; }
        public ClientState State { get; } = new();
        public ReceiveSystem Receive { get; } = new(NullLogger.Instance);
        public HotSwappableRelayClient Relay { get; }

        public Entity PlayerEntityOf(PlayerId player)
            => World.Query<PlayerScopeComponent>().Entities.ToEntityList().Single(e => e.GetComponent<PlayerScopeComponent>().PlayerId == player);
    }

    [Fact]
    public void Two_clients_get_ids_share_an_area_with_the_first_as_master_and_see_each_others_changes()
    {
        var log = new List<string>();
        var relay = new Relay(log.Add, RpcOffsetProvider.FirstCode);
        relay.Start(0);
        var a = new Side(relay.Port);
        var b = new Side(relay.Port);
        void Pump(Func<bool> done)
        {
            for (var i = 0; i < 300 && !done(); i++)
            {
                relay.Poll();
                a.Receive.Update(new UpdateTick(0.01f));
                b.Receive.Update(new UpdateTick(0.01f));
                Thread.Sleep(10);
            }
            Assert.True(done(), string.Join("\n", log));
        }

        try
        {
            a.Relay.Connect();
            b.Relay.Connect();
            Pump(() => a.State.IsConnected && b.State.IsConnected);
            var (idA, idB) = (a.State.LocalPlayerId!.Value, b.State.LocalPlayerId!.Value);
            Assert.NotEqual(idA, idB);

            var area = new AreaId("Tamriel");
            a.Relay.JoinArea(area);
            Pump(() => a.State.CurrentAreaId == area);
            b.Relay.JoinArea(area);
            Pump(() => a.State.AreaPlayers.Contains(idB) && b.State.AreaPlayers.Contains(idA));
            Assert.Equal(idA, a.State.CurrentAreaEntity!.Value.GetComponent<AreaScopeComponent>().MasterClient);
            Assert.Equal(idA, b.State.CurrentAreaEntity!.Value.GetComponent<AreaScopeComponent>().MasterClient);
            Assert.Single(b.World.Query<MainCharacterComponent>().Entities.ToEntityList(), e => e.GetComponent<MainCharacterComponent>().PlayerId == idA);

            // A's own player entity: a change made in A's world reaches B's copy.
            a.PlayerEntityOf(idA).GetComponent<NicknameComponent>().Nickname = "Alice";
            Pump(() => b.PlayerEntityOf(idA).GetComponent<NicknameComponent>().Nickname.ToString() == "Alice");

            // The relay's console sets a field by name, for both.
            relay.Command($"set {a.PlayerEntityOf(idA).GetMeta().NetId.RawValue} NicknameComponent.Nickname Bob");
            Pump(() => a.PlayerEntityOf(idA).GetComponent<NicknameComponent>().Nickname.ToString() == "Bob"
                       && b.PlayerEntityOf(idA).GetComponent<NicknameComponent>().Nickname.ToString() == "Bob");
        }
        finally
        {
            a.Relay.Disconnect();
            b.Relay.Disconnect();
            relay.Stop();
        }
    }
}
