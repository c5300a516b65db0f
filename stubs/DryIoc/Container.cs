// Part of a stand-in for the DryIoc container, written from the project's callers (DI.cs,
// DryIocExtensions*.cs, EntryPoint.cs, the SDK Mod classes); not the real library.
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace DryIoc;

/// <summary>
/// A small dependency injection container.
/// <list type="bullet">
/// <item>Every registration is a singleton: its object is made once, on first resolve.</item>
/// <item>A service type may be registered several times. All registrations are kept;
/// <c>Resolve</c> returns the last one, <c>ResolveMany</c> and collection requests
/// (IEnumerable&lt;T&gt;, T[], IReadOnlyList&lt;T&gt;, ...) return all of them in order.</item>
/// <item>Constructor injection uses the public constructor with the most parameters that can all
/// be resolved (a parameter with a default value may stay unresolved).</item>
/// <item>The container resolves itself as IContainer / IResolver / IResolverContext /
/// IRegistrator unless something else is registered for those (the SDK's Mod classes take an
/// IContainer in their constructor).</item>
/// <item>Dispose disposes, newest first, the IDisposable objects the container made itself
/// (by constructor, delegate or Made.Of). Objects given to RegisterInstance are not disposed:
/// DI.Init hands in things it created and still owns (the logger factory, launch parameters, the
/// mod locator, settings), nothing in the callers expects the container to end them, and an
/// instance may well be shared with code that outlives the container.</item>
/// </list>
/// All operations are serialized by one (re-entrant) lock, so resolving is safe from any thread.
/// </summary>
public sealed class Container : IContainer
{
    private readonly object _sync = new();
    private readonly Dictionary<Type, List<Registration>> _registrations = new();
    private readonly Dictionary<Type, List<OpenGenericRegistration>> _openGenerics = new();
    private readonly List<(Type Target, Action<object, IResolverContext> Initializer)> _initializers = new();
    private readonly HashSet<object> _external = new(ReferenceEqualityComparer.Instance);
    private readonly HashSet<object> _initialized = new(ReferenceEqualityComparer.Instance);
    private readonly HashSet<object> _ownedSet = new(ReferenceEqualityComparer.Instance);
    private readonly List<IDisposable> _owned = new();
    private readonly List<Type> _chain = new();
    private int _nextOrder;
    private bool _disposed;

    public void Register(Type serviceType, Type implementationType, IReuse? reuse = null)
    {
        ArgumentNullException.ThrowIfNull(serviceType);
        ArgumentNullException.ThrowIfNull(implementationType);
        // Here a null reuse makes a singleton and any reuse but Reuse.Singleton throws
        // NotSupportedException. In DryIoc a null reuse means the default, Reuse.Transient, which
        // makes a new object on each resolve, and the other reuses are accepted.
        CheckReuse(reuse);
        CheckConstructible(implementationType);

        lock (_sync)
        {
            ThrowIfDisposed();
            if (serviceType.IsGenericTypeDefinition || implementationType.IsGenericTypeDefinition)
            {
                if (!serviceType.IsGenericTypeDefinition || !implementationType.IsGenericTypeDefinition
                    || FindSupertype(implementationType, serviceType) is null)
                {
                    throw new ArgumentException(
                        $"Cannot register {Name(implementationType)} under {Name(serviceType)}: an open generic registration " +
                        "needs two open generic definitions, the implementation deriving from or implementing the service.");
                }
                if (!_openGenerics.TryGetValue(serviceType, out var open))
                {
                    _openGenerics[serviceType] = open = new List<OpenGenericRegistration>();
                }
                open.Add(new OpenGenericRegistration(_nextOrder++, serviceType, implementationType));
                return;
            }

            CheckAssignable(serviceType, implementationType);
            Add(serviceType, new ConstructorProducer(implementationType));
        }
    }

    public void RegisterMany(Type[] serviceTypes, Type implementationType, IReuse? reuse = null)
    {
        ArgumentNullException.ThrowIfNull(serviceTypes);
        ArgumentNullException.ThrowIfNull(implementationType);
        CheckReuse(reuse);
        CheckConstructible(implementationType);
        if (implementationType.IsGenericTypeDefinition)
        {
            throw new ArgumentException($"RegisterMany does not take open generic {Name(implementationType)}.");
        }
        foreach (var serviceType in serviceTypes)
        {
            CheckAssignable(serviceType, implementationType);
        }

        lock (_sync)
        {
            ThrowIfDisposed();
            var shared = new ConstructorProducer(implementationType);
            foreach (var serviceType in serviceTypes.Distinct())
            {
                Add(serviceType, shared);
            }
        }
    }

    public void RegisterInstance(Type serviceType, object? instance)
    {
        ArgumentNullException.ThrowIfNull(serviceType);
        if (instance is not null && !serviceType.IsInstanceOfType(instance))
        {
            throw new ArgumentException($"The instance of {Name(instance.GetType())} is not a {Name(serviceType)}.");
        }

        lock (_sync)
        {
            ThrowIfDisposed();
            if (instance is not null)
            {
                _external.Add(instance);
            }
            Add(serviceType, new InstanceProducer(instance));
        }
    }

    public void RegisterDelegate(Type serviceType, Func<IResolverContext, object?> factory, IReuse? reuse = null)
    {
        ArgumentNullException.ThrowIfNull(serviceType);
        ArgumentNullException.ThrowIfNull(factory);
        CheckReuse(reuse);

        lock (_sync)
        {
            ThrowIfDisposed();
            Add(serviceType, new DelegateProducer(serviceType, factory));
        }
    }

    public void RegisterInitializer(Type targetType, Action<object, IResolverContext> initializer)
    {
        ArgumentNullException.ThrowIfNull(targetType);
        ArgumentNullException.ThrowIfNull(initializer);

        lock (_sync)
        {
            ThrowIfDisposed();
            _initializers.Add((targetType, initializer));
        }
    }

    public object? Resolve(Type serviceType)
    {
        ArgumentNullException.ThrowIfNull(serviceType);
        lock (_sync)
        {
            ThrowIfDisposed();
            return ResolveCore(serviceType);
        }
    }

    public IEnumerable<object?> ResolveMany(Type serviceType)
    {
        ArgumentNullException.ThrowIfNull(serviceType);
        lock (_sync)
        {
            ThrowIfDisposed();
            _chain.Add(serviceType);
            try
            {
                return GetRegistrations(serviceType).Select(GetValue).ToArray();
            }
            finally
            {
                _chain.RemoveAt(_chain.Count - 1);
            }
        }
    }

    /// <summary>
    /// The service types registered so far, in the order each was first registered (open generic
    /// definitions are not listed). Lets a host find, e.g., every registration of a hosted service.
    /// </summary>
    public IReadOnlyList<Type> GetServiceTypes()
    {
        lock (_sync)
        {
            return _registrations.OrderBy(r => r.Value[0].Order).Select(r => r.Key).ToArray();
        }
    }

    public void Dispose()
    {
        IDisposable[] owned;
        lock (_sync)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            owned = _owned.ToArray();
            _owned.Clear();
            _ownedSet.Clear();
        }

        // Newest first, so a service is disposed before the dependencies it was built from.
        List<Exception>? errors = null;
        for (var i = owned.Length - 1; i >= 0; i--)
        {
            try
            {
                owned[i].Dispose();
            }
            catch (Exception e)
            {
                (errors ??= new List<Exception>()).Add(e);
            }
        }
        if (errors is { Count: 1 })
        {
            ExceptionDispatchInfo.Capture(errors[0]).Throw();
        }
        if (errors is { Count: > 1 })
        {
            throw new AggregateException("Several services threw while the container disposed them.", errors);
        }
    }

    // ---- resolution -----------------------------------------------------------------------

    private object? ResolveCore(Type serviceType)
    {
        _chain.Add(serviceType);
        try
        {
            var registrations = GetRegistrations(serviceType);
            if (registrations.Count > 0)
            {
                // With several registrations for the type, this stub returns the newest one.
                // DryIoc's Resolve throws in that case, because it expects a single default
                // (unkeyed) registration.
                return GetValue(registrations[^1]);
            }
            if (IsSelf(serviceType))
            {
                return this;
            }
            // The only wrappers this stub knows are single-dimension arrays and the five
            // collection interfaces in TryGetItemType. DryIoc also resolves Func<T> and Lazy<T>
            // without any registration. Here those throw unless they were registered explicitly.
            if (TryGetItemType(serviceType, out var itemType))
            {
                var items = GetRegistrations(itemType).Select(GetValue).ToArray();
                var array = Array.CreateInstance(itemType, items.Length);
                for (var i = 0; i < items.Length; i++)
                {
                    array.SetValue(items[i], i);
                }
                return array;
            }
            throw Failure($"nothing is registered for {Name(serviceType)}.");
        }
        finally
        {
            _chain.RemoveAt(_chain.Count - 1);
        }
    }

    private bool CanResolve(Type serviceType) =>
        GetRegistrations(serviceType).Count > 0 || IsSelf(serviceType) || TryGetItemType(serviceType, out _);

    private bool IsSelf(Type serviceType) =>
        serviceType == typeof(IContainer) || serviceType == typeof(IResolver) || serviceType == typeof(IResolverContext)
        || serviceType == typeof(IRegistrator) || serviceType == typeof(Container);

    private static bool TryGetItemType(Type type, out Type itemType)
    {
        if (type.IsSZArray)
        {
            itemType = type.GetElementType()!;
            return true;
        }
        if (type.IsConstructedGenericType)
        {
            var definition = type.GetGenericTypeDefinition();
            if (definition == typeof(IEnumerable<>) || definition == typeof(IReadOnlyList<>)
                || definition == typeof(IReadOnlyCollection<>) || definition == typeof(IList<>)
                || definition == typeof(ICollection<>))
            {
                itemType = type.GetGenericArguments()[0];
                return true;
            }
        }
        itemType = null!;
        return false;
    }

    /// <summary>Explicit registrations of the type plus matching open generic ones, in registration order.</summary>
    private List<Registration> GetRegistrations(Type serviceType)
    {
        var result = new List<Registration>();
        if (_registrations.TryGetValue(serviceType, out var explicitOnes))
        {
            result.AddRange(explicitOnes);
        }
        if (serviceType.IsConstructedGenericType
            && _openGenerics.TryGetValue(serviceType.GetGenericTypeDefinition(), out var openOnes))
        {
            var before = result.Count;
            foreach (var open in openOnes)
            {
                if (Close(open, serviceType) is { } closed)
                {
                    result.Add(closed);
                }
            }
            if (before > 0 && result.Count > before)
            {
                result.Sort((a, b) => a.Order.CompareTo(b.Order));
            }
        }
        return result;
    }

    private object? GetValue(Registration registration)
    {
        var producer = registration.Producer;
        if (producer.HasValue)
        {
            return producer.Value;
        }
        if (producer.Creating)
        {
            throw Failure($"dependency cycle: {producer.Describe()} is needed while it is being made.");
        }

        producer.Creating = true;
        try
        {
            var value = producer.Create(this);
            if (value is not null && !_external.Contains(value))
            {
                RunInitializers(value);
                if (value is IDisposable disposable && _ownedSet.Add(value))
                {
                    _owned.Add(disposable);
                }
            }
            producer.Value = value;
            producer.HasValue = true;
            return value;
        }
        finally
        {
            producer.Creating = false;
        }
    }

    /// <summary>Once per object: an object reached again (Made.Of forwarding, a delegate returning another service) is not initialized twice.</summary>
    private void RunInitializers(object value)
    {
        if (!_initialized.Add(value))
        {
            return;
        }
        foreach (var (target, initializer) in _initializers.ToArray())
        {
            if (target.IsInstanceOfType(value))
            {
                initializer(value, this);
            }
        }
    }

    private object Construct(Type implementationType)
    {
        var constructors = implementationType.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
            .OrderByDescending(c => c.GetParameters().Length)
            .ToArray();
        if (constructors.Length == 0)
        {
            if (implementationType.IsValueType)
            {
                return Activator.CreateInstance(implementationType)!;
            }
            throw Failure($"{Name(implementationType)} has no public constructor.");
        }

        // This stub takes the widest public constructor whose parameters can all be resolved or
        // have defaults. By default DryIoc does not choose between constructors: it throws unless
        // the implementation has exactly one public constructor.
        var chosen = constructors.FirstOrDefault(c =>
            c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType)));
        if (chosen is null)
        {
            var widest = constructors[0];
            var missing = widest.GetParameters()
                .Where(p => !p.HasDefaultValue && !CanResolve(p.ParameterType))
                .Select(p => $"{Name(p.ParameterType)} {p.Name}");
            throw Failure(
                $"no public constructor of {Name(implementationType)} has all its parameters registered; " +
                $"the widest one lacks: {string.Join(", ", missing)}.");
        }

        var parameters = chosen.GetParameters();
        var arguments = new object?[parameters.Length];
        for (var i = 0; i < parameters.Length; i++)
        {
            var parameter = parameters[i];
            arguments[i] = !parameter.HasDefaultValue || CanResolve(parameter.ParameterType)
                ? ResolveCore(parameter.ParameterType)
                : DefaultValue(parameter);
        }

        try
        {
            return chosen.Invoke(arguments);
        }
        catch (TargetInvocationException e) when (e.InnerException is not null)
        {
            throw new InvalidOperationException(
                $"The constructor of {Name(implementationType)} threw {e.InnerException.GetType().Name} " +
                $"(resolution chain: {ChainText()}): {e.InnerException.Message}",
                e.InnerException);
        }
    }

    private static object? DefaultValue(ParameterInfo parameter)
    {
        var value = parameter.DefaultValue;
        if (value is null or DBNull or Missing)
        {
            return parameter.ParameterType.IsValueType && Nullable.GetUnderlyingType(parameter.ParameterType) is null
                ? Activator.CreateInstance(parameter.ParameterType)
                : null;
        }
        return value;
    }

    // ---- open generics --------------------------------------------------------------------

    private static Registration? Close(OpenGenericRegistration open, Type closedService)
    {
        if (open.Closed.TryGetValue(closedService, out var cached))
        {
            return cached;
        }

        Registration? closed = null;
        var pattern = FindSupertype(open.ImplementationDefinition, open.ServiceDefinition);
        var map = new Dictionary<Type, Type>();
        if (pattern is not null && Unify(pattern, closedService, map))
        {
            var parameters = open.ImplementationDefinition.GetGenericArguments();
            if (parameters.All(map.ContainsKey))
            {
                try
                {
                    var implementation = open.ImplementationDefinition.MakeGenericType(parameters.Select(p => map[p]).ToArray());
                    closed = new Registration(open.Order, new ConstructorProducer(implementation));
                }
                catch (ArgumentException)
                {
                    // The arguments break the implementation's generic constraints: no match.
                }
            }
        }
        open.Closed[closedService] = closed;
        return closed;
    }

    /// <summary>The base type or interface of <paramref name="type"/> built from <paramref name="definition"/>, if any.</summary>
    private static Type? FindSupertype(Type type, Type definition)
    {
        for (var t = type; t is not null; t = t.BaseType)
        {
            if (t.IsGenericType && t.GetGenericTypeDefinition() == definition)
            {
                return t;
            }
        }
        return type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == definition);
    }

    private static bool Unify(Type pattern, Type actual, Dictionary<Type, Type> map)
    {
        if (pattern.IsGenericParameter)
        {
            if (map.TryGetValue(pattern, out var bound))
            {
                return bound == actual;
            }
            map[pattern] = actual;
            return true;
        }
        if (!pattern.ContainsGenericParameters)
        {
            return pattern == actual;
        }
        if (pattern.IsArray)
        {
            return actual.IsArray && pattern.GetArrayRank() == actual.GetArrayRank()
                   && Unify(pattern.GetElementType()!, actual.GetElementType()!, map);
        }
        if (pattern.IsGenericType && actual.IsGenericType
            && pattern.GetGenericTypeDefinition() == actual.GetGenericTypeDefinition())
        {
            var patternArgs = pattern.GetGenericArguments();
            var actualArgs = actual.GetGenericArguments();
            for (var i = 0; i < patternArgs.Length; i++)
            {
                if (!Unify(patternArgs[i], actualArgs[i], map))
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    // ---- helpers --------------------------------------------------------------------------

    private void Add(Type serviceType, Producer producer)
    {
        if (!_registrations.TryGetValue(serviceType, out var list))
        {
            _registrations[serviceType] = list = new List<Registration>();
        }
        list.Add(new Registration(_nextOrder++, producer));
    }

    private static void CheckReuse(IReuse? reuse)
    {
        if (reuse is not null && reuse != Reuse.Singleton)
        {
            throw new NotSupportedException($"Reuse '{reuse}' is not supported; this container only has Reuse.Singleton.");
        }
    }

    private static void CheckConstructible(Type implementationType)
    {
        if (implementationType.IsAbstract || implementationType.IsInterface)
        {
            throw new ArgumentException(
                $"{Name(implementationType)} is abstract or an interface, so the container cannot construct it.");
        }
    }

    private static void CheckAssignable(Type serviceType, Type implementationType)
    {
        if (!serviceType.IsAssignableFrom(implementationType))
        {
            throw new ArgumentException($"{Name(implementationType)} is not a {Name(serviceType)}.");
        }
    }

    private void ThrowIfDisposed() => ObjectDisposedException.ThrowIf(_disposed, this);

    private InvalidOperationException Failure(string reason) =>
        new($"Unable to resolve {Name(_chain.Count > 0 ? _chain[^1] : typeof(object))} " +
            $"(resolution chain: {ChainText()}): {reason}");

    private string ChainText() => string.Join(" -> ", _chain.Select(Name));

    internal static string Name(Type type)
    {
        if (type.IsArray)
        {
            return Name(type.GetElementType()!) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
        }
        if (type.IsGenericParameter)
        {
            return type.Name;
        }
        var name = type.IsNested ? Name(type.DeclaringType!) + "." + type.Name : type.Namespace is null ? type.Name : type.Namespace + "." + type.Name;
        if (!type.IsGenericType)
        {
            return name;
        }
        var tick = name.LastIndexOf('`');
        if (tick >= 0)
        {
            name = name[..tick];
        }
        var arguments = type.GetGenericArguments();
        var own = type.IsNested ? arguments.Skip(type.DeclaringType!.GetGenericArguments().Length) : arguments;
        var list = own.ToArray();
        return list.Length == 0 ? name : name + "<" + string.Join(", ", list.Select(Name)) + ">";
    }

    // ---- registration model ---------------------------------------------------------------

    private sealed class Registration(int order, Producer producer)
    {
        public int Order { get; } = order;
        public Producer Producer { get; } = producer;
    }

    private sealed class OpenGenericRegistration(int order, Type serviceDefinition, Type implementationDefinition)
    {
        public int Order { get; } = order;
        public Type ServiceDefinition { get; } = serviceDefinition;
        public Type ImplementationDefinition { get; } = implementationDefinition;
        public Dictionary<Type, Registration?> Closed { get; } = new();
    }

    /// <summary>Makes (once) the object behind one or more registrations.</summary>
    private abstract class Producer
    {
        public bool HasValue { get; set; }
        public object? Value { get; set; }
        public bool Creating { get; set; }
        public abstract object? Create(Container container);
        public abstract string Describe();
    }

    private sealed class ConstructorProducer(Type implementationType) : Producer
    {
        public override object? Create(Container container) => container.Construct(implementationType);
        public override string Describe() => Name(implementationType);
    }

    private sealed class DelegateProducer(Type serviceType, Func<IResolverContext, object?> factory) : Producer
    {
        public override object? Create(Container container)
        {
            var value = factory(container);
            if (value is not null && !serviceType.IsInstanceOfType(value))
            {
                throw container.Failure($"the registered delegate returned a {Name(value.GetType())}, which is not a {Name(serviceType)}.");
            }
            return value;
        }

        public override string Describe() => $"{Name(serviceType)} (delegate)";
    }

    private sealed class InstanceProducer : Producer
    {
        public InstanceProducer(object? instance)
        {
            Value = instance;
            HasValue = true;
        }

        public override object? Create(Container container) => Value;
        public override string Describe() => "instance";
    }
}
