using System.Runtime.InteropServices;
using Friflo.Engine.ECS;
using BraviLor.Native.Container;
using BraviLor.Native.LowLevel;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using OblivionMpCSharpMod.ECS.Values;

namespace OblivionMpCSharpMod.ECS.Components;

/// <summary>
/// The AI package queue of another client's actor, with target and location named by this
/// client's ref ids, for the game to run on its copy of the actor.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct LocalAiIntentComponent : IComponent
{
    private InlineList<LocalAiIntentEntry, Storage32<LocalAiIntentEntry>> _intents;

    /// <summary>
    /// The sequence number of the newest intent the queue was built from, so the game can tell a
    /// new queue from the one it already runs.
    /// </summary>
    public ushort LastSeq;

    /// <summary>
    /// Replaces the whole queue, so an intent dropped on the sender is dropped here too.
    /// </summary>
    public void SetIntents(in NativeList<LocalAiIntentEntry> intents, ushort lastSeq)
    {
        _intents.CopyFrom(in intents);
        LastSeq = lastSeq;
    }
}
