using System.Runtime.CompilerServices;
using BraviLor.Api.Assembly;
using BraviLor.Api.Attributes;
using BraviLor.Api.Detours;
using BraviLor.Api.Misc;
using BraviLor.Api.Ogscript.Hooks;
using BraviLor.Api.Ogscript.Nodes.Impl.Literals;
using BraviLor.Api.Ogscript.Nodes.Part;
using BraviLor.Api.Oblivion.Structs;
using BraviLor.Api.Text;
using BraviLor.Api.Text.Hooks;
using BraviLor.Api.Util;
using BraviLor.Api.Util.Math;
using OblivionMpCSharpMod.ECS.Archetypes.Native;
using OblivionMpCSharpMod.ECS.Components.Local;
using OblivionMpCSharpMod.ECS.Components.Networked.Physics;
using OblivionMpCSharpMod.ECS.Data;
using OblivionMpCSharpMod.ECS.Managers;
using OblivionMpCSharpMod.ECS.Systems;
using OblivionMpCSharpMod.Events.Relay.Character;
using OblivionMpCSharpMod.Events.Relay.Lock;
using OblivionMpCSharpMod.Events.Relay.Scripting;
using OblivionMpCSharpMod.Events.Relay.Session;
using OblivionMpCSharpMod.Events.Relay.World;
using OblivionMpCSharpMod.State;
using OblivionMpCSharpMod.Profiler;
using OblivionMpCSharpMod.Util;
using OblivionMpCSharpMod.ECS.Components.Networked.Graphics;
using OblivionMpCSharpMod.ECS.Components.Networked.State;
using System.Numerics;
using Oblivion.Main.UI;
using OblivionMP.SDK.Common.Misc;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging;
using Oblivion.Main.Objects;
using Oblivion.Main.Objects.Character;
using Oblivion.Main.Objects.Dialog;
using OblivionMP.SDK.Common.ECS.Data.Id;
using OblivionMP.SDK.Common.State.Branded;
using RelayOblivionMP.Common.External.Config;
using OblivionMP.SDK.Common.ECS.Data;
using OblivionMP.SDK.Common.State;
using OblivionMP.SDK.Common.ECS.Components.Networked;
using OblivionMP.SDK.Common.ECS.Components.Networked.Entity;
using OblivionMP.SDK.Common.ECS.Data.Enums.Specific.Appearance;
using OblivionMP.SDK.Common.State.Draw.Enums;
using OblivionMP.SDK.Common.State.Draw;
using RelayOblivionMP.Common.External.Config.Network;
using Oblivion.Main.Extensions;
using BraviLor.Api;
using BraviLor.Api.Enums;
using BraviLor.Api.Light;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Api.Tracking;
using BraviLor.Cef.Enums;
using BraviLor.Core.Windows.Window;
using BraviLor.Modloader.Core;
using BraviLor.Modloader.Profiles;
using BraviLor.Native.Windows.Constants;
using BraviLor.Native.Windows.Core;
using BraviLor.Api.Mapping.Data;
using BraviLor.Api.Mapping.Emitters;
using BraviLor.Api.Multiplayer.ECS.Jobs.Implementations;
using BraviLor.Api.Multiplayer.ECS.Jobs.Predefined.Implementations;
using BraviLor.Model.ECS.Fris.Enums;
using BraviLor.Modloader.Configuration;
using BraviLor.Native.Windows.Constants.Windows;
using BraviLor.Oblivion.Structs.Common;
using BraviLor.Oblivion.Structs.Runtime.Internal;
using BraviLor.Oblivion.Structs.Runtime.Internal.Representation.Objects.Statistics;
using BraviLor.Oblivion.Structs.Runtime.Internal.Representation.State.World;
using BraviLor.SDK.Client.Relay;
using BraviLor.SDK.Client.Relay.Events;
using BraviLor.SDK.Client.Relay.State.Synchronizers;
using BraviLor.SDK.Client.Relay.State;
using Log = System.Console;
using System.Diagnostics.CodeAnalysis;
using Math = System.Math;


namespace OblivionMpCSharpMod;

internal partial class NativeHudControl
{
    [DeriveNativeBinding]
    public unsafe partial struct NativeBinding
    {
        /// <summary>
        /// Native function pointer bound through the generated binding. The first argument is a
        /// native handle, and the two ulong arguments are passed through as raw 64-bit values.
        /// Nothing here checks them, so callers must supply values the native side accepts. Calling
        /// it before the binding is filled dereferences a null function pointer.
        /// </summary>
        public delegate*<nint, ulong, ulong, void> ShowMessage;
    }
}
