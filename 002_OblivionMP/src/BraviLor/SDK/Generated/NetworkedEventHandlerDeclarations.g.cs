using System.ComponentModel;
using BraviLor.SDK.Events;

#pragma warning disable

// Side-filtered networked-handler declarations generated at mod compile

namespace BraviLor.SDK.Generated;

[EditorBrowsable(EditorBrowsableState.Never)]
public static class NetworkedEventHandlerDeclarations {
    public static void DeclareAll(INetworkedEventRegistry registry) {
        registry.AddHandlers<OblivionMP.SDK.Generated.DockEventHandlers, OblivionMP.SDK.Common.Events.DockEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.DoorTransitionEventHandlers, OblivionMP.SDK.Common.Events.DoorTransitionEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.HorseMountRequestedEventHandlers, OblivionMP.SDK.Common.Events.HorseMountRequestedEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.LinkedPathPointsChangeEventHandlers, OblivionMP.SDK.Common.Events.LinkedPathPointsChangeEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.LockChangeEventHandlers, OblivionMP.SDK.Common.Events.LockChangeEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.LockpickClaimEventHandlers, OblivionMP.SDK.Common.Events.LockpickClaimEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.PlacementChangeEventHandlers, OblivionMP.SDK.Common.Events.PlacementChangeEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.PlayerConsumeEventHandlers, OblivionMP.SDK.Common.Events.PlayerConsumeEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.PresenceChangeEventHandlers, OblivionMP.SDK.Common.Events.PresenceChangeEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.ScriptActivationEventHandlers, OblivionMP.SDK.Common.Events.ScriptActivationEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.ScriptButtonChosenEventHandlers, OblivionMP.SDK.Common.Events.ScriptButtonChosenEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.ScriptDialogueResultEventHandlers, OblivionMP.SDK.Common.Events.ScriptDialogueResultEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.ScriptHitEventHandlers, OblivionMP.SDK.Common.Events.ScriptHitEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.ScriptHitWithEventHandlers, OblivionMP.SDK.Common.Events.ScriptHitWithEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.ScriptTriggerEnteredEventHandlers, OblivionMP.SDK.Common.Events.ScriptTriggerEnteredEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.ScriptTriggerLeftEventHandlers, OblivionMP.SDK.Common.Events.ScriptTriggerLeftEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.ScriptVariablesChangeEventHandlers, OblivionMP.SDK.Common.Events.ScriptVariablesChangeEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.SequenceChangeEventHandlers, OblivionMP.SDK.Common.Events.SequenceChangeEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.ShieldBashEventHandlers, OblivionMP.SDK.Common.Events.ShieldBashEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.SpellCastEventHandlers, OblivionMP.SDK.Common.Events.SpellCastEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.SpellReleaseCastEventHandlers, OblivionMP.SDK.Common.Events.SpellReleaseCastEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
        registry.AddHandlers<OblivionMP.SDK.Generated.UndockEventHandlers, OblivionMP.SDK.Common.Events.UndockEvent>(BraviLor.Api.Multiplayer.RPC.RpcSide.Server); // Server
    }
}
