using System.Runtime.Loader;
using OblivionMpCSharpMod.Models.Data.Cef;
using BraviLor.Api;
using BraviLor.Api.Multiplayer.Profiler;
using BraviLor.Api.Native.Relay;
using BraviLor.Api.Ogscript.Functions;
using BraviLor.Api.Ogscript.Hooks;
using BraviLor.Cef.Enums;
using BraviLor.Cef.Interfaces;
using BraviLor.Modloader.Core;
using BraviLor.Modloader.Profiles;
using Environment = OblivionMpCSharpMod.Models.Data.Cef.Environment;

namespace OblivionMpCSharpMod;

using NativeUtils = BraviLor.Api.Misc.NativeUtils;
using Detour = BraviLor.Api.Detours.Detour;
using InlineHook = BraviLor.Api.Detours.InlineHook;
using TesObjectREFR = BraviLor.Api.Oblivion.Structs.TESObjectREFR;
using TesObjectCELL = BraviLor.Api.Oblivion.Structs.TESObjectCELL;
using ModLoader = BraviLor.Modloader.Core.ModLoader;
using BraviLor.Api.Attributes;

[DeriveNativeBinding]
internal partial struct NativeBinding;
