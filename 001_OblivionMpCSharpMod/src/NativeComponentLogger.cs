/*
 * Hosted service that, when its scope starts, logs each type the native component registry returns
 * with its full name, computed size and blittability; it keeps no state and its Dispose does
 * nothing.
 */
using BraviLor.Api.DI;
using BraviLor.Api.ECS.Registry;
using BraviLor.Api.Multiplayer.Interop;

namespace OblivionMpCSharpMod;

internal class NativeComponentLogger : IHostedService, IDisposable
{
    private readonly INativeComponentRegistry _registry;
    private readonly ILogger _logger;

    public NativeComponentLogger(INativeComponentRegistry registry, ILogger logger)
    {
        _registry = registry;
        _logger = logger;
    }

    public void OnScopeStart()
    {
        foreach (var type in _registry.GetComponentTypes())
        {
            _logger.LogInformation(
                "[NativeComponent] C# {ComponentName} Size: {Size} Blittable: {Blittable}",
                type.FullName,
                SizeOfHelper.SizeOfType(type),
                BlittableHelper.IsBlittable(type, null)
            );
        }
    }

    public void Dispose() { }
}
