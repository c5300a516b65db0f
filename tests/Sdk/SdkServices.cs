using System.Reflection;
using OblivionMpCSharpMod.Tests.Start;

namespace OblivionMpCSharpMod.Tests.Sdk;

/// <summary>The services the SDK started in a player's game, as the framework keeps them.</summary>
internal static class SdkServices
{
    /// <summary>The running service of that type name, e.g. "RefIdLookup".</summary>
    public static object SdkService(this Player player, string name)
    {
        var registry = player.Mod.Context.Assemblies.Single(a => a.GetName().Name == "BraviLor").GetType("BraviLor.SDK.Services.ServiceRegistry")!;
        var entries = (System.Collections.IEnumerable)registry.GetField("_entries", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        return entries.Cast<object>().Select(e => e.GetType().GetProperty("Instance")!.GetValue(e)).Single(s => s?.GetType().Name == name)!;
    }

    /// <summary>Calls a method of the service; out arguments come back in <paramref name="args"/>.</summary>
    public static object? Call(this object service, string method, params object?[] args) =>
        service.GetType().GetMethod(method)!.Invoke(service, args);
}
