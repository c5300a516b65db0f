using BraviLor.Api.Attributes;
using BraviLor.Api.Detours;
using BraviLor.Api.Misc;
using BraviLor.Api.Oblivion.Structs;
using BraviLor.Api.Util;
using OblivionMpCSharpMod.ECS.Data;
using OblivionMpCSharpMod.Events.Relay.Character;
using OblivionMpCSharpMod.Events.Relay.Session;
using OblivionMpCSharpMod.Events;
using System.Numerics;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.Util;
using BraviLor.Api;
using BraviLor.Api.ECS;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Components.Networked;
using BraviLor.Api.Multiplayer.ECS.Jobs.Implementations;
using BraviLor.Api.Multiplayer.ECS.Jobs.Predefined.Implementations;
using BraviLor.Api.Multiplayer.ECS.Registry;
using BraviLor.Api.Multiplayer.ECS.Systems;
using BraviLor.Api.Multiplayer.Rpc;
using BraviLor.Api.Native;
using BraviLor.Api.Native.Relay;
using BraviLor.Api.Native.Rpc;
using OblivionMpCSharpMod.ECS.Archetypes.Native;
using OblivionMpCSharpMod.ECS.Components.Networked.Graphics;
using OblivionMpCSharpMod.ECS.Components.Networked.Physics;
using OblivionMpCSharpMod.ECS.Systems;
using OblivionMpCSharpMod.Profiler;
using BraviLor.Modloader.Core;
using OblivionMpCSharpMod.ECS.Components.Local;
using BraviLor.Api.Mapping.Events;
using BraviLor.Cef.Sharing.Events.Request;
using BraviLor.SDK.Client.Relay;
using BraviLor.SDK.Client.Relay.Draw;
using BraviLor.SDK.Client.Relay.Events;
using BraviLor.SDK.Client.Relay.State;
using BraviLor.SDK.Client.Relay.State.Synchronizers;
using Log = System.Console;


namespace OblivionMpCSharpMod;

internal partial class NativeCharacterCreatorControl
{
    [DeriveNativeBinding]
    public partial struct NativeBinding
    {
    }
}
