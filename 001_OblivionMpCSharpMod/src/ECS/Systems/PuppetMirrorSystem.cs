/*
 * Declares a native-backed system with no managed code of its own; its behaviour comes entirely
 * from NativeBaseSystem.
 */
using OblivionMpCSharpMod.Interop.Systems;

namespace OblivionMpCSharpMod.ECS.Systems;

internal class PuppetMirrorSystem : NativeBaseSystem
{
}
