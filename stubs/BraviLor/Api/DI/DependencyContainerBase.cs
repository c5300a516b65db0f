// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Reflection;
using BraviLor.Api.ECS.Registry;
using BraviLor.Api.ECS.Worlds;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.ECS;
using BraviLor.Api.Multiplayer.RPC;
using BraviLor.Modloader;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Client.Entities;
using BraviLor.SDK.Events;
using DryIoc;
using Microsoft.Extensions.Logging;

namespace BraviLor.Api.DI;

/// <summary>
/// The process's container and the steps of the start that work on it. A host derives from it,
/// registers its services through <see cref="Container"/> after <see cref="Init"/>, and hands
/// itself out as the <see cref="IResolver"/> of the start.
/// </summary>
public abstract class DependencyContainerBase : IResolver, IDisposable
{
    private DryIoc.Container? _container;

    /// <summary>Throws before <see cref="Init"/> and after <see cref="Dispose"/>.</summary>
    public IContainer Container => Core;

    private DryIoc.Container Core => _container ?? throw new InvalidOperationException("The container is not initialised.");

    /// <summary>A fresh container, so a host that was disposed can start again.</summary>
    public void Init() => _container = new DryIoc.Container();

    /// <summary>The framework's own services that the code resolves and the host does not register.</summary>
    public void RegisterBraviLorSdk()
    {
        // Constructors ask for ILogger<T>; each is made from the host's logger factory.
        Container.Register(typeof(ILogger<>), typeof(Logger<>));
        Container.Register<IEntities, Entities>();
        Container.Register<RpcEntities>();
        Container.Register<PredictionDeltaHooks>();
        Container.RegisterMany<NetworkedEvents>();
    }

    /// <summary>
    /// Registers what the loaded mods declared at module load: the client RPC handlers, the
    /// [Service] classes and the networked-event handler classes, then has each mod's generated
    /// NetworkedEventHandlerDeclarations.DeclareAll name its handlers to the event registry. A type
    /// the host registered itself is kept as it is, so it stays one object.
    /// </summary>
    public void RegisterModDeclarations()
    {
        var registered = Core.GetServiceTypes().ToHashSet();
        var assemblies = Container.Resolve<ModLoader>().Assemblies.ToList();
        var services = assemblies
            .SelectMany(assembly => assembly.GetTypes())
            .Where(type => type.IsDefined(typeof(ServiceAttribute)) || IsEventHandlers(type));
        foreach (var type in RpcHandlerRegistry.Declared(RpcSide.Client).Concat(services))
        {
            if (registered.Add(type))
                Container.Register(type, type);
        }

        var registry = Container.Resolve<INetworkedEventRegistry>();
        foreach (var assembly in assemblies)
            assembly.GetType("BraviLor.SDK.Generated.NetworkedEventHandlerDeclarations")?.GetMethod("DeclareAll")?.Invoke(null, [registry]);
    }

    private static bool IsEventHandlers(Type type) => type is { IsClass: true, IsAbstract: false } &&
        type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(INetworkedEventHandlers<>));

    /// <summary>
    /// Binds each typed shape to the archetype registered for it. The world is made first: making it
    /// registers the archetypes the bindings name.
    /// </summary>
    public void ApplyShapeMappings()
    {
        Container.Resolve<Store>();
        foreach (var shapes in Container.ResolveMany<IArchetypeShapeBindings>())
        {
            foreach (var (fullName, id) in shapes.Bindings)
                ShapeArchetypes.Bind(fullName, id);
        }
    }

    /// <summary>
    /// Gives the archetypes of each extended shape the components its mixins add. A shape bound to
    /// no archetype (one that all characters share, say) extends every archetype carrying its components.
    /// </summary>
    public void ApplyArchetypeExtensions()
    {
        var world = Container.Resolve<Store>();
        foreach (var (shape, components) in ArchetypeRegistry.Extensions)
        {
            foreach (var archetype in ArchetypesOf(world, shape))
                world.ExtendArchetype(archetype, components.Types);
        }
    }

    /// <summary>
    /// Archetypes carry components only (<see cref="ArchetypeBuilder"/>), and no shape or mixin
    /// declares a tag, so there is no tag to apply; the step keeps its place in the start.
    /// </summary>
    public void ApplyArchetypeTags()
    {
    }

    /// <summary>
    /// Starts every registered <see cref="IHostedService"/> in registration order; an object
    /// registered under several types is started once.
    /// </summary>
    public void StartHostedServices()
    {
        var started = new HashSet<object>(ReferenceEqualityComparer.Instance);
        foreach (var type in Core.GetServiceTypes().Where(typeof(IHostedService).IsAssignableFrom))
        {
            foreach (var service in Container.ResolveMany(type))
            {
                if (service is IHostedService hosted && started.Add(hosted))
                    hosted.OnScopeStart();
            }
        }
    }

    public T Resolve<T>() => Container.Resolve<T>();

    object? IResolver.Resolve(Type serviceType) => Container.Resolve(serviceType);

    IEnumerable<object?> IResolver.ResolveMany(Type serviceType) => Container.ResolveMany(serviceType);

    /// <summary>Disposes the container and, through it, the services it made.</summary>
    public void Dispose()
    {
        _container?.Dispose();
        _container = null;
    }

    private static IEnumerable<ArchetypeId> ArchetypesOf(Store world, Type shape)
    {
        if (ShapeArchetypes.TryGet(shape, out var bound))
            return [bound];
        var components = shape.GetProperty("Components", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as ComponentSet;
        return components is null
            ? []
            : world.Archetypes.Where(a => world.TryGetArchetype(a, out var types) && components.Types.All(types.Contains)).ToArray();
    }
}
