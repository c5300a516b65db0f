using System.Collections.Generic;
using OblivionMP.SDK.Common.Events;
using OblivionMP.SDK.Events.Bridges;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Events;

namespace OblivionMP.SDK.Generated;

/// <summary>
/// Replays a dock at its Network stage, and only where the event did not come from the client
/// raising it, so the originator never applies it twice.
/// </summary>
internal sealed class DockEventHandlers(CharacterEventsBridge characterEventsBridge) : INetworkedEventHandlers<DockEvent> { // Server
    public string Mod => "OblivionMP.SDK";
    public IReadOnlyList<string> After { get; } = [];
    /// <summary>
    /// Any stage other than Network is ignored, so a cancelled dock is never replayed or reported.
    /// </summary>
    public void Run(Stage stage, ref DockEvent networkEvent, EventContext context) { if(stage is Stage.Network && !context.IsRaisingClient) { characterEventsBridge.ReplayDock(in networkEvent); } }
}

/// <summary>
/// Acts only on rejection: a door transition cancelled with any reason other than
/// DoorTransitionReject, or not cancelled at all, reaches no bridge call.
/// </summary>
internal sealed class DoorTransitionEventHandlers(DoorEventsBridge doorEventsBridge) : INetworkedEventHandlers<DoorTransitionEvent> { // Server
    public string Mod => "OblivionMP.SDK";
    public IReadOnlyList<string> After { get; } = [];
    public void Run(Stage stage, ref DoorTransitionEvent networkEvent, EventContext context) { switch(stage) { case Stage.Rejected when context.CancellationReason is DoorTransitionReject __rejection: doorEventsBridge.OnDoorTransitionRejected(in networkEvent, __rejection, context); break; } }
}

/// <summary>
/// Only a cancellation carrying HorseMountReject is forwarded; an accepted mount request does
/// nothing here.
/// </summary>
internal sealed class HorseMountRequestedEventHandlers(HorseEventsBridge horseEventsBridge) : INetworkedEventHandlers<HorseMountRequestedEvent> { // Server
    public string Mod => "OblivionMP.SDK";
    public IReadOnlyList<string> After { get; } = [];
    public void Run(Stage stage, ref HorseMountRequestedEvent networkEvent, EventContext context) { switch(stage) { case Stage.Rejected when context.CancellationReason is HorseMountReject __rejection: horseEventsBridge.OnMountRefused(in networkEvent, __rejection, context); break; } }
}

/// <summary>
/// Only a cancellation carrying LinkedPathPointsChangeReject is forwarded; accepted changes are not
/// replayed here.
/// </summary>
internal sealed class LinkedPathPointsChangeEventHandlers(RefStateEventsBridge refStateEventsBridge) : INetworkedEventHandlers<LinkedPathPointsChangeEvent> { // Server
    public string Mod => "OblivionMP.SDK";
    public IReadOnlyList<string> After { get; } = [];
    public void Run(Stage stage, ref LinkedPathPointsChangeEvent networkEvent, EventContext context) { switch(stage) { case Stage.Cooldown when context.CancellationReason is LinkedPathPointsChangeReject __rejection: refStateEventsBridge.OnLinkedPathPointsChangeRejected(in networkEvent, __rejection, context); break; } }
}

/// <summary>
/// Only a cancellation carrying LockChangeReject is forwarded; accepted lock changes are not
/// replayed here.
/// </summary>
internal sealed class LockChangeEventHandlers(LockEventsBridge lockEventsBridge) : INetworkedEventHandlers<LockChangeEvent> { // Server
    public string Mod => "OblivionMP.SDK";
    public IReadOnlyList<string> After { get; } = [];
    public void Run(Stage stage, ref LockChangeEvent networkEvent, EventContext context) { switch(stage) { case Stage.Cooldown when context.CancellationReason is LockChangeReject __rejection: lockEventsBridge.OnLockChangeRejected(in networkEvent, __rejection, context); break; } }
}

/// <summary>
/// Unlike the replay handlers, the Main branch runs for the raising client as well, because
/// IsRaisingClient is not checked.
/// </summary>
internal sealed class LockpickClaimEventHandlers(LockEventsBridge lockEventsBridge) : INetworkedEventHandlers<LockpickClaimEvent> { // Server
    public string Mod => "OblivionMP.SDK";
    public IReadOnlyList<string> After { get; } = [];
    public void Run(Stage stage, ref LockpickClaimEvent networkEvent, EventContext context) { switch(stage) { case Stage.Main: lockEventsBridge.OnLockpickClaim(in networkEvent); break; case Stage.Cooldown when context.CancellationReason is LockpickReject __rejection: lockEventsBridge.OnLockpickClaimRejected(in networkEvent, __rejection, context); break; } }
}

/// <summary>
/// Only a cancellation carrying PlacementChangeReject is forwarded; accepted placements are not
/// replayed here.
/// </summary>
internal sealed class PlacementChangeEventHandlers(RefStateEventsBridge refStateEventsBridge) : INetworkedEventHandlers<PlacementChangeEvent> { // Server
    public string Mod => "OblivionMP.SDK";
    public IReadOnlyList<string> After { get; } = [];
    public void Run(Stage stage, ref PlacementChangeEvent networkEvent, EventContext context) { switch(stage) { case Stage.Cooldown when context.CancellationReason is PlacementChangeReject __rejection: refStateEventsBridge.OnPlacementChangeRejected(in networkEvent, __rejection, context); break; } }
}

/// <summary>
/// Same rule as docking: replayed at Network for everyone except the client that raised it, and
/// dropped entirely when cancelled.
/// </summary>
internal sealed class PlayerConsumeEventHandlers(CharacterEventsBridge characterEventsBridge) : INetworkedEventHandlers<PlayerConsumeEvent> { // Server
    public string Mod => "OblivionMP.SDK";
    public IReadOnlyList<string> After { get; } = [];
    public void Run(Stage stage, ref PlayerConsumeEvent networkEvent, EventContext context) { if(stage is Stage.Network && !context.IsRaisingClient) { characterEventsBridge.ReplayPlayerConsume(in networkEvent); } }
}

/// <summary>
/// Only a cancellation carrying PresenceChangeReject is forwarded; accepted presence changes are
/// not replayed here.
/// </summary>
internal sealed class PresenceChangeEventHandlers(RefStateEventsBridge refStateEventsBridge) : INetworkedEventHandlers<PresenceChangeEvent> { // Server
    public string Mod => "OblivionMP.SDK";
    public IReadOnlyList<string> After { get; } = [];
    public void Run(Stage stage, ref PresenceChangeEvent networkEvent, EventContext context) { switch(stage) { case Stage.Cooldown when context.CancellationReason is PresenceChangeReject __rejection: refStateEventsBridge.OnPresenceChangeRejected(in networkEvent, __rejection, context); break; } }
}

/// <summary>
/// BeforeApply replays to non-raising clients; AfterApply with ScriptEventReject goes to the rejection
/// path, so one event takes at most one branch.
/// </summary>
internal sealed class ScriptActivationEventHandlers(ScriptEventsBridge scriptEventsBridge) : INetworkedEventHandlers<ScriptActivationEvent> { // Server
    public string Mod => "OblivionMP.SDK";
    public IReadOnlyList<string> After { get; } = [];
    public void Run(Stage stage, ref ScriptActivationEvent networkEvent, EventContext context) { switch(stage) { case Stage.BeforeApply when !context.IsRaisingClient: scriptEventsBridge.ReplayActivation(in networkEvent); break; case Stage.AfterApply when context.CancellationReason is ScriptEventReject __rejection: scriptEventsBridge.OnActivationRejected(in networkEvent, __rejection, context); break; } }
}

/// <summary>
/// Replay at BeforeApply skips the raising client; a cancellation carrying ScriptEventReject is passed on
/// with its context.
/// </summary>
internal sealed class ScriptButtonChosenEventHandlers(ScriptEventsBridge scriptEventsBridge) : INetworkedEventHandlers<ScriptButtonChosenEvent> { // Server
    public string Mod => "OblivionMP.SDK";
    public IReadOnlyList<string> After { get; } = [];
    public void Run(Stage stage, ref ScriptButtonChosenEvent networkEvent, EventContext context) { switch(stage) { case Stage.BeforeApply when !context.IsRaisingClient: scriptEventsBridge.ReplayButtonChosen(in networkEvent); break; case Stage.AfterApply when context.CancellationReason is ScriptEventReject __rejection: scriptEventsBridge.OnButtonChosenRejected(in networkEvent, __rejection, context); break; } }
}

/// <summary>
/// Replay at BeforeApply skips the raising client; a cancellation carrying ScriptEventReject is passed on
/// with its context.
/// </summary>
internal sealed class ScriptDialogueResultEventHandlers(ScriptEventsBridge scriptEventsBridge) : INetworkedEventHandlers<ScriptDialogueResultEvent> { // Server
    public string Mod => "OblivionMP.SDK";
    public IReadOnlyList<string> After { get; } = [];
    public void Run(Stage stage, ref ScriptDialogueResultEvent networkEvent, EventContext context) { switch(stage) { case Stage.BeforeApply when !context.IsRaisingClient: scriptEventsBridge.ReplayDialogueResult(in networkEvent); break; case Stage.AfterApply when context.CancellationReason is ScriptEventReject __rejection: scriptEventsBridge.OnDialogueResultRejected(in networkEvent, __rejection, context); break; } }
}

/// <summary>
/// Replay at BeforeApply skips the raising client; a cancellation carrying ScriptEventReject is passed on
/// with its context.
/// </summary>
internal sealed class ScriptHitEventHandlers(ScriptEventsBridge scriptEventsBridge) : INetworkedEventHandlers<ScriptHitEvent> { // Server
    public string Mod => "OblivionMP.SDK";
    public IReadOnlyList<string> After { get; } = [];
    public void Run(Stage stage, ref ScriptHitEvent networkEvent, EventContext context) { switch(stage) { case Stage.BeforeApply when !context.IsRaisingClient: scriptEventsBridge.ReplayHit(in networkEvent); break; case Stage.AfterApply when context.CancellationReason is ScriptEventReject __rejection: scriptEventsBridge.OnHitRejected(in networkEvent, __rejection, context); break; } }
}

/// <summary>
/// Replay at BeforeApply skips the raising client; a cancellation carrying ScriptEventReject is passed on
/// with its context.
/// </summary>
internal sealed class ScriptHitWithEventHandlers(ScriptEventsBridge scriptEventsBridge) : INetworkedEventHandlers<ScriptHitWithEvent> { // Server
    public string Mod => "OblivionMP.SDK";
    public IReadOnlyList<string> After { get; } = [];
    public void Run(Stage stage, ref ScriptHitWithEvent networkEvent, EventContext context) { switch(stage) { case Stage.BeforeApply when !context.IsRaisingClient: scriptEventsBridge.ReplayHitWith(in networkEvent); break; case Stage.AfterApply when context.CancellationReason is ScriptEventReject __rejection: scriptEventsBridge.OnHitWithRejected(in networkEvent, __rejection, context); break; } }
}
