using System.Runtime.InteropServices;
using LiteNetLib.Utils;

namespace BraviLor.Relay.Common.Oblivion.Rpc.Values;

/// <summary>
/// Leveled lists a client's load order holds, so the server can roll them the way the game would.
/// The entries of all lists sit in one flat list, each list naming its slice of it, the way the
/// game hands them over.
/// </summary>
public sealed class DiscoveredLeveledListsData
{
    public List<DiscoveredLeveledList> Lists { get; init; } = [];
    public List<DiscoveredLeveledListEntry> Entries { get; init; } = [];

    /// <summary>
    /// The lists with their counts, then the entries with theirs; the order must match
    /// <see cref="Deserialize"/>.
    /// </summary>
    public void Serialize(NetDataWriter writer)
    {
        writer.Put(Lists.Count);
        foreach (var list in Lists)
        {
            writer.Put(list.FormId);
            writer.Put(list.ChanceNone);
            writer.Put(list.Flags);
            writer.Put(list.EntryStart);
            writer.Put(list.EntryCount);
        }

        writer.Put(Entries.Count);
        foreach (var entry in Entries)
        {
            writer.Put(entry.Level);
            writer.Put(entry.FormId);
            writer.Put(entry.Count);
        }
    }

    public static DiscoveredLeveledListsData Deserialize(NetDataReader reader)
    {
        var listCount = reader.GetInt();
        var data = new DiscoveredLeveledListsData { Lists = new List<DiscoveredLeveledList>(listCount) };
        for (var i = 0; i < listCount; i++)
        {
            data.Lists.Add(new DiscoveredLeveledList
            {
                FormId = reader.GetUInt(),
                ChanceNone = reader.GetByte(),
                Flags = reader.GetByte(),
                EntryStart = reader.GetInt(),
                EntryCount = reader.GetInt(),
            });
        }

        var entryCount = reader.GetInt();
        data.Entries.Capacity = entryCount;
        for (var i = 0; i < entryCount; i++)
        {
            data.Entries.Add(new DiscoveredLeveledListEntry
            {
                Level = reader.GetUShort(),
                FormId = reader.GetUInt(),
                Count = reader.GetUShort(),
            });
        }
        return data;
    }
}

/// <summary>One leveled list and where its entries sit in the flat entry list.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct DiscoveredLeveledList
{
    public uint FormId;

    /// <summary>Percent chance the list gives nothing.</summary>
    public byte ChanceNone;

    /// <summary>The game's option bits of the list.</summary>
    public byte Flags;
    public int EntryStart;
    public int EntryCount;
}

/// <summary>One entry of a leveled list: from which level it can come, what, and how many.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct DiscoveredLeveledListEntry
{
    public ushort Level;
    public uint FormId;
    public ushort Count;
}
