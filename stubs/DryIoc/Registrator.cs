// Part of a stand-in for the DryIoc container, written from the project's callers (DI.cs,
// DryIocExtensions*.cs, the SDK Mod classes); not the real library.
namespace DryIoc;

/// <summary>The typed registration forms callers write, forwarding to <see cref="IRegistrator"/>.</summary>
public static class Registrator
{
    /// <summary>Registers <typeparamref name="TService"/> as its own implementation (constructor injection).</summary>
    public static void Register<TService>(this IRegistrator registrator, IReuse? reuse = null) =>
        registrator.Register(typeof(TService), typeof(TService), reuse);

    /// <summary>Registers <typeparamref name="TImplementation"/> under <typeparamref name="TService"/>; earlier registrations of the service are kept.</summary>
    public static void Register<TService, TImplementation>(this IRegistrator registrator, IReuse? reuse = null)
        where TImplementation : TService =>
        registrator.Register(typeof(TService), typeof(TImplementation), reuse);

    /// <summary>Registers <typeparamref name="TService"/> as made by <paramref name="made"/> (see <see cref="Made.Of{T}"/>).</summary>
    public static void Register<TService>(this IRegistrator registrator, Made.TypedMade<TService> made, IReuse? reuse = null)
    {
        ArgumentNullException.ThrowIfNull(made);
        registrator.RegisterDelegate(typeof(TService), made.Create, reuse);
    }

    /// <summary>
    /// Registers <typeparamref name="TService"/> as made by <paramref name="made"/> (see
    /// <see cref="Made.Of{T}"/>). <paramref name="ifAlreadyRegistered"/> null means the default:
    /// keep earlier registrations.
    /// </summary>
    public static void Register<TService, TMadeResult>(this IRegistrator registrator, Made.TypedMade<TMadeResult> made,
        IReuse? reuse = null, IfAlreadyRegistered? ifAlreadyRegistered = null)
        where TMadeResult : TService
    {
        ArgumentNullException.ThrowIfNull(made);
        registrator.RegisterDelegate(typeof(TService), made.Create, reuse);
    }

    /// <summary>
    /// Registers one shared instance of <typeparamref name="TImplementation"/> under the type
    /// itself, its base classes and its interfaces, keeping only those that pass
    /// <paramref name="serviceTypeCondition"/> (all of them when null). <c>object</c> and
    /// general-purpose BCL contracts (IDisposable, IEquatable&lt;&gt;, the collection interfaces,
    /// ...) are never used as service types: registering under IEnumerable&lt;T&gt; would shadow
    /// the "resolve every T" meaning that collection requests have in this container.
    /// </summary>
    public static void RegisterMany<TImplementation>(this IRegistrator registrator,
        Func<Type, bool>? serviceTypeCondition = null, IReuse? reuse = null)
    {
        var implementation = typeof(TImplementation);
        var candidates = new List<Type>();
        for (var type = implementation; type is not null && type != typeof(object); type = type.BaseType)
        {
            candidates.Add(type);
        }
        candidates.AddRange(implementation.GetInterfaces());

        var serviceTypes = candidates
            .Where(t => !IsGeneralPurpose(t))
            .Where(t => serviceTypeCondition is null || serviceTypeCondition(t))
            .Distinct()
            .ToArray();
        if (serviceTypes.Length == 0)
        {
            throw new ArgumentException(
                $"RegisterMany<{implementation.FullName}>: no base type or interface passes the service type condition.",
                nameof(serviceTypeCondition));
        }
        registrator.RegisterMany(serviceTypes, implementation, reuse);
    }

    /// <summary>Registers a ready-made object under <typeparamref name="TService"/> (the static type of the argument).</summary>
    public static void RegisterInstance<TService>(this IRegistrator registrator, TService instance) =>
        registrator.RegisterInstance(typeof(TService), instance);

    /// <summary>Registers a factory for <typeparamref name="TService"/>, called once on first resolve.</summary>
    public static void RegisterDelegate<TService>(this IRegistrator registrator,
        Func<IResolverContext, TService> factory, IReuse? reuse = null)
    {
        ArgumentNullException.ThrowIfNull(factory);
        registrator.RegisterDelegate(typeof(TService), r => factory(r), reuse);
    }

    /// <summary>
    /// Runs <paramref name="initializer"/> on every object the container creates that is a
    /// <typeparamref name="TTarget"/> (once per object, right after it is made).
    /// </summary>
    public static void RegisterInitializer<TTarget>(this IRegistrator registrator,
        Action<TTarget, IResolverContext> initializer)
    {
        ArgumentNullException.ThrowIfNull(initializer);
        registrator.RegisterInitializer(typeof(TTarget), (obj, r) => initializer((TTarget)obj, r));
    }

    private static readonly HashSet<Type> GeneralPurpose =
    [
        typeof(object), typeof(ValueType), typeof(Enum),
        typeof(IDisposable), typeof(IAsyncDisposable), typeof(ICloneable),
        typeof(IComparable), typeof(IComparable<>), typeof(IEquatable<>),
        typeof(IConvertible), typeof(IFormattable),
        typeof(System.Collections.IEnumerable), typeof(System.Collections.ICollection), typeof(System.Collections.IList),
        typeof(IEnumerable<>), typeof(ICollection<>), typeof(IList<>),
        typeof(IReadOnlyCollection<>), typeof(IReadOnlyList<>),
        typeof(System.Runtime.Serialization.ISerializable), typeof(System.Runtime.Serialization.IDeserializationCallback),
    ];

    private static bool IsGeneralPurpose(Type type) =>
        GeneralPurpose.Contains(type.IsConstructedGenericType ? type.GetGenericTypeDefinition() : type);
}
