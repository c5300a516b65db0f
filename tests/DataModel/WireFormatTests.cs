/*
 * Round-trips each client-to-server payload through a LiteNetLib writer and a reader over the
 * written bytes, then checks that Deserialize gives back equal fields. It also checks how cell IDs
 * and form or ref IDs are classified. Only the first test uses the Sent helper.
 */
using System.Numerics;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.Relay.Common.Oblivion.Rpc;
using BraviLor.Relay.Common.Oblivion.Rpc.Values;
using LiteNetLib.Utils;
using OblivionMpCSharpMod.ECS.Values;

namespace OblivionMpCSharpMod.Tests.DataModel;

/// <summary>The payloads the client sends the server, read back as the server reads them.</summary>
public class WireFormatTests
{
    /// <summary>
    /// The reader is built over a copy of the written bytes, so Deserialize starts at offset zero
    /// and sees exactly what Serialize produced.
    /// </summary>
    private static NetDataReader Sent(Action<NetDataWriter> serialize)
    {
        var writer = new NetDataWriter();
        serialize(writer);
        return new NetDataReader(writer.CopyData());
    }

    [Fact]
    public void Discovery_and_summon_payloads_read_back_field_for_field()
    {
        var actors = new DiscoveredCellActorsData
        {
            Actors = [new DiscoveredCellActor { RefId = 0x14, BaseId = 0x7, Position = new Vector3(1, -2, 3), Rotation = 90 }]
        };
        var readActors = DiscoveredCellActorsData.Deserialize(Sent(actors.Serialize));
        Assert.Equal(actors.Actors, readActors.Actors);

        // The list and its entries are compared as two separate arrays, so this payload
        // round-trips only if both arrays come back in the same order.
        var lists = new DiscoveredLeveledListsData
        {
            Lists = [new DiscoveredLeveledList { FormId = 0xA1, ChanceNone = 25, Flags = 1, EntryStart = 0, EntryCount = 2 }],
            Entries =
            [
                new DiscoveredLeveledListEntry { Level = 1, FormId = 0xB1, Count = 1 },
                new DiscoveredLeveledListEntry { Level = 12, FormId = 0xB2, Count = 3 }
            ]
        };
        var readLists = DiscoveredLeveledListsData.Deserialize(Sent(lists.Serialize));
        Assert.Equal(lists.Lists, readLists.Lists);
        Assert.Equal(lists.Entries, readLists.Entries);

        var summon = new SummonRequestData
        {
            RequestId = 3, BaseId = 0x2001, EffectId = 0x5A, Duration = 30, Position = new Vector3(4, 5, 6), Rotation = 180
        };
        Assert.Equal(summon, SummonRequestData.Deserialize(Sent(summon.Serialize)));
    }

    [Fact]
    public void Exterior_cells_are_told_apart_by_coordinates_and_from_interiors()
    {
        Assert.NotEqual(OblivionCellIds.Exterior(0, 0), OblivionCellIds.Interior);
        Assert.NotEqual(OblivionCellIds.Exterior(-1, 0), OblivionCellIds.Exterior(0, -1));
        Assert.Equal(OblivionCellIds.Exterior(-3, 7), OblivionCellIds.Exterior(-3, 7));
        // An unset cell ID must not equal the (0, 0) exterior, or a blank value would read as a
        // real cell.
        Assert.NotEqual(default, OblivionCellIds.Exterior(0, 0));
    }

    [Fact]
    public void Runtime_forms_and_refs_are_told_from_load_order_ones_by_the_top_byte()
    {
        // These two values differ only in the top byte, 0xFF against 0xFE, and only 0xFF counts as
        // dynamic.
        Assert.True(DynamicFormId.IsDynamic(0xFF000A12));
        Assert.False(DynamicFormId.IsDynamic(0xFE000A12));
        Assert.True(OblivionRefIds.IsServerAssigned(0xFF000001));
        Assert.False(OblivionRefIds.IsServerAssigned(0x00000014));

        // Converting a plain FormId leaves FormEntityNetId at default and keeps the FormId
        // unchanged.
        NetworkFormId loadOrderForm = new FormId(0x000229E3);
        Assert.Equal(default, loadOrderForm.FormEntityNetId);
        Assert.Equal(new FormId(0x000229E3), loadOrderForm.FormId);
    }
}
