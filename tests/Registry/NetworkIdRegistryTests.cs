/*
 * Tests that the network id registry pushes its table of pawn, network id and owner rows to a
 * native function only when the table has changed since the last push. The static callback copies
 * each table out of the native buffer during the call, so later asserts see every push as it was.
 * An entity whose mapping holds pawn 0 stays out of the table.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Values;
using OblivionMpCSharpMod.ECS.Registry;

namespace OblivionMpCSharpMod.Tests.Registry;

public unsafe class NetworkIdRegistryTests
{
    /// <summary>Each table the game received, copied during the call.</summary>
    private static readonly List<PawnNetId[]> Pushed = [];

    /// <summary>
    /// Reads *count rows and copies them with ToArray, because the buffer is only read while the
    /// call lasts.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void Update(void* target, PawnNetId* rows, int* count, int max)
        => Pushed.Add(new ReadOnlySpan<PawnNetId>(rows, *count).ToArray());

    [Fact]
    public void The_table_is_pushed_only_on_the_frames_it_changed()
    {
        var world = new Store([]);
        var registry = new NetworkIdRegistry(world);
        registry.BindNative(new() { Target = (void*)1, Update = &Update });

        var meta = new MetadataComponent { NetId = new NetworkId(7), Owner = new PlayerId(1) };
        var mapping = new MappingComponent<nint>(0x100);
        var pawn = world.CreateEntity();
        pawn.AddComponent(ref meta);
        pawn.AddComponent(ref mapping);
        // A mapping of 0 gives this second entity no pawn, so the expected table holds only the
        // first entity's row.
        var noPawn = new MappingComponent<nint>(0);
        var unmapped = world.CreateEntity();
        unmapped.AddComponent(ref meta);
        unmapped.AddComponent(ref noPawn);

        registry.PushSnapshot();
        // Nothing changed between the two pushes, so the second one sends nothing and Pushed keeps
        // a single table.
        registry.PushSnapshot();
        Assert.Equal([[new PawnNetId { Pawn = 0x100, NetId = new NetworkId(7), Owner = new PlayerId(1) }]], Pushed);

        // The write reaches the stored component, so the next push sends a new table and the one
        // after it sends nothing. That leaves two tables.
        pawn.GetComponent<MetadataComponent>().Owner = new PlayerId(2);
        registry.PushSnapshot();
        registry.PushSnapshot();
        Assert.Equal(2, Pushed.Count);
        Assert.Equal(new PlayerId(2), Pushed[1].Single().Owner);
    }
}
