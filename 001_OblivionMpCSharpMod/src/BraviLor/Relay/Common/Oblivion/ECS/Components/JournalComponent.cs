using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Native.LowLevel;
using BraviLor.Relay.Common.Oblivion.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// The quest stages the players reached together, so every game's journal shows them.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct JournalComponent : INetworkedComponent
{
    public InlineList<QuestStage, Storage32<QuestStage>> Quests;
}
