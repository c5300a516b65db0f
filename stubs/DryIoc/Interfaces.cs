// Part of a stand-in for the DryIoc container, written from the project's callers (DI.cs,
// DryIocExtensions*.cs, EntryPoint.cs, the SDK Mod classes); not the real library.
namespace DryIoc;

/// <summary>Looks services up. The generic forms are extension methods on <see cref="Resolver"/>.</summary>
public interface IResolver
{
    /// <summary>
    /// Returns the service registered last for <paramref name="serviceType"/>; collection types
    /// (IEnumerable&lt;T&gt;, T[], ...) that are not registered themselves yield every registration
    /// of T. Throws InvalidOperationException naming the service and the resolution chain when
    /// nothing can be produced.
    /// </summary>
    object? Resolve(Type serviceType);

    /// <summary>Every registration of <paramref name="serviceType"/>, in registration order (empty if none).</summary>
    IEnumerable<object?> ResolveMany(Type serviceType);
}

/// <summary>What registered delegates and initializers receive to resolve further services.</summary>
public interface IResolverContext : IResolver
{
}

/// <summary>
/// Registration side of the container. The generic forms callers use are extension methods on
/// <see cref="Registrator"/>; these untyped members are what those forms forward to.
/// </summary>
public interface IRegistrator
{
    /// <summary>
    /// Registers <paramref name="implementationType"/> (built by constructor injection) under
    /// <paramref name="serviceType"/>. Both may be open generic definitions (IFoo&lt;&gt;, Foo&lt;&gt;).
    /// </summary>
    void Register(Type serviceType, Type implementationType, IReuse? reuse = null);

    /// <summary>Registers one shared instance of <paramref name="implementationType"/> under every listed service type.</summary>
    void RegisterMany(Type[] serviceTypes, Type implementationType, IReuse? reuse = null);

    /// <summary>Registers a ready-made object. The container does not dispose it.</summary>
    void RegisterInstance(Type serviceType, object? instance);

    /// <summary>Registers a factory delegate, called once (singleton) on first resolve.</summary>
    void RegisterDelegate(Type serviceType, Func<IResolverContext, object?> factory, IReuse? reuse = null);

    /// <summary>Runs <paramref name="initializer"/> on each object the container creates that is a <paramref name="targetType"/>.</summary>
    void RegisterInitializer(Type targetType, Action<object, IResolverContext> initializer);
}

/// <summary>The container as callers hold it: register, resolve, dispose.</summary>
public interface IContainer : IRegistrator, IResolverContext, IDisposable
{
}
