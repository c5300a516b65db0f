/*
 * Registers a service type so that it resolves through the container's own implementation-type
 * registration instead of building a separate instance.
 */
using DryIoc;
using static DryIoc.Registrator;

namespace OblivionMpCSharpMod;

static class DryIocExtensions
{
    public static void RegisterReused<TService, TImpl>(this IContainer container)
        where TImpl : TService
    {
        container.Register<TService, TImpl>(
            Made.Of(() => ReturnThis(Arg.Of<TImpl>())), Reuse.Singleton);
    }

    /// <summary>
    /// Identity factory, so Made.Of hands back the TImpl resolved by Arg.Of unchanged.
    /// </summary>
    static T ReturnThis<T>(T value) => value;
}
