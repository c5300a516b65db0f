// Part of a stand-in for the DryIoc container, written from the project's callers (callers write
// both container.Resolve<T>() and DryIoc.Resolver.Resolve<T>(container)); not the real library.
namespace DryIoc;

/// <summary>The typed resolve forms callers write.</summary>
public static class Resolver
{
    /// <summary>The last registration of <typeparamref name="TService"/>; throws if there is none.</summary>
    public static TService Resolve<TService>(this IResolver resolver)
    {
        ArgumentNullException.ThrowIfNull(resolver);
        var service = resolver.Resolve(typeof(TService));
        return service is null ? default! : (TService)service;
    }

    /// <summary>Every registration of <typeparamref name="TService"/>, in registration order (empty if none).</summary>
    public static IEnumerable<TService> ResolveMany<TService>(this IResolver resolver)
    {
        ArgumentNullException.ThrowIfNull(resolver);
        return resolver.ResolveMany(typeof(TService)).Select(s => s is null ? default! : (TService)s).ToArray();
    }
}
