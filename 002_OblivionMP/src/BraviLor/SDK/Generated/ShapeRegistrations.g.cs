using System.ComponentModel;
using System.Runtime.CompilerServices;

#pragma warning disable

// Call registrations for the `[Register]` surface

namespace BraviLor.SDK.Generated;

[EditorBrowsable(EditorBrowsableState.Never)]
internal static class ShapeRegistrations {
    public static void RegisterAll() {
        OblivionMP.SDK.Archetypes.Mixins.LocalRefIdExtends.Register();
        OblivionMP.SDK.Archetypes.Mixins.LocalVisibilityExtends.Register();
        OblivionMP.SDK.Archetypes.Mixins.MappedActorExtends.Register();
        OblivionMP.SDK.Archetypes.Mixins.MappedActorIndex.Register();
        OblivionMP.SDK.Events.Bridges.AreaEventsBridge.Registration.Register();
        OblivionMP.SDK.Events.Bridges.CharacterEventsBridge.Registration.Register();
        OblivionMP.SDK.Events.Bridges.DoorEventsBridge.Registration.Register();
        OblivionMP.SDK.Events.Bridges.HealthChangedEventBridge.Registration.Register();
        OblivionMP.SDK.Events.Bridges.HorseEventsBridge.Registration.Register();
        OblivionMP.SDK.Events.Bridges.ItemTransferEventBridge.Registration.Register();
        OblivionMP.SDK.Events.Bridges.LockEventsBridge.Registration.Register();
        OblivionMP.SDK.Events.Bridges.RefStateEventsBridge.Registration.Register();
        OblivionMP.SDK.Events.Bridges.ScriptEventsBridge.Registration.Register();
        OblivionMP.SDK.Events.RefIdLookup.Registration.Register();
        OblivionMP.SDK.Events.RiderSeatingOnArrival.Registration.Register();
        OblivionMP.SDK.Mod.Registration.Register();
        OblivionMP.SDK.Rpc.GameplayRpcHandlers.Registration.Register();
    }
}
