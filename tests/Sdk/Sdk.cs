using OblivionMpCSharpMod.Tests.Start;

namespace OblivionMpCSharpMod.Tests.Sdk;

/// <summary>
/// A value of the SDK as a mod's code holds it: the object, and the type it is seen through (an
/// interface, a static class, a wrapper), whose members a mod's code calls.
/// </summary>
internal sealed record SdkValue(object? Target, Type Via)
{
    private IEnumerable<Type> Types => Via.GetInterfaces().Prepend(Via);

    /// <summary>A property of the type or of the interfaces it extends; static where there is no target.</summary>
    public object? Get(string property) => Types.Select(t => t.GetProperty(property)).First(p => p is not null)!.GetValue(Target);

    public void Set(string property, object? value) => Types.Select(t => t.GetProperty(property)).First(p => p is not null)!.SetValue(Target, value);

    /// <summary>The method of that name whose parameters take these arguments.</summary>
    public object? Call(string method, params object?[] args) => Types.SelectMany(t => t.GetMethods())
        .First(m => m.Name == method && m.GetParameters().Length == args.Length &&
                    m.GetParameters().Zip(args).All(p => p.Second is null || p.First.ParameterType.IsInstanceOfType(p.Second)))
        .Invoke(Target, args);
}

internal static class Sdk
{
    /// <summary>
    /// A type as the mod's load context holds it: of the SDK the mod loader loaded beside the mod, of
    /// the mod or of the framework, e.g. "OblivionMP.SDK.IInput".
    /// </summary>
    public static Type TypeOf(this Player player, string name) => player.Mod.Context.Assemblies.Select(a => a.GetType(name)).First(t => t is not null)!;

    /// <summary>What a mod's class is given by the container for <paramref name="type"/>.</summary>
    public static SdkValue Resolve(this Player player, Type type)
    {
        var container = player.Service("Container");
        return new(container.GetType().GetInterface("DryIoc.IResolver")!.GetMethod("Resolve")!.Invoke(container, [type]), type);
    }

    /// <summary>An SDK service, e.g. "IInput".</summary>
    public static SdkValue Api(this Player player, string service) => player.Resolve(player.TypeOf("OblivionMP.SDK." + service));

    /// <summary>A value seen through its own type, such as a shape or a wrapper.</summary>
    public static SdkValue Of(object value) => new(value, value.GetType());

    /// <summary>A static class of the SDK, e.g. the obsolete facade "OblivionMP.SDK.SDK".</summary>
    public static SdkValue Static(this Player player, string type) => new(null, player.TypeOf(type));

    /// <summary>A value of one of the mod's enums, e.g. ("Input.Key", "K").</summary>
    public static object Enum(this Player player, string type, string value) =>
        System.Enum.Parse(player.TypeOf("OblivionMpCSharpMod." + type), value);

    /// <summary>A value of the SDK made as a mod makes one: its default, then its init properties, e.g. ("Values.MarkerStyle", ("FontSize", 0)).</summary>
    public static object Value(this Player player, string type, params (string Property, object Value)[] set)
    {
        var value = Activator.CreateInstance(player.TypeOf("OblivionMP.SDK." + type))!;
        foreach (var (property, item) in set)
            value.GetType().GetProperty(property)!.SetValue(value, item);
        return value;
    }

    public static object Color(this Player player, float r, float g, float b, float a) =>
        Activator.CreateInstance(player.TypeOf("OblivionMP.SDK.Values.MarkerColor"), r, g, b, a)!;

    /// <summary>What a query or a sequence of the SDK yields.</summary>
    public static List<object> Items(object query)
    {
        if (query is System.Collections.IEnumerable sequence)
            return sequence.Cast<object>().ToList();
        // The framework's queries enumerate without being sequences.
        var items = (System.Collections.IEnumerator)query.GetType().GetMethod("GetEnumerator")!.Invoke(query, null)!;
        var list = new List<object>();
        while (items.MoveNext())
            list.Add(items.Current!);
        return list;
    }
}
