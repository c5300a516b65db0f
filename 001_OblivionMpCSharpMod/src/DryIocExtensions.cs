/*
 * Lets a service type resolve through the container's own resolution of its implementation type,
 * cached as a singleton.
 */
using System.Linq.Expressions;
using DryIoc;

namespace OblivionMpCSharpMod;

internal static class DryIocExtensions
{
    public static void RegisterReused<TService, TImpl>(this IContainer container)
        where TImpl : TService =>
        container.Register<TService, TImpl>(Made.Of(() => ReturnThis(Arg.Of<TImpl>())), Reuse.Singleton, ifAlreadyRegistered: null);

    /// <summary>
    /// Identity factory, so the TImpl argument is handed back unchanged.
    /// </summary>
    private static T ReturnThis<T>(T value) => value;
}
