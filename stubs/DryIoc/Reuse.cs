// Part of a stand-in for the DryIoc container, written from the project's callers; not the real
// library.
namespace DryIoc;

/// <summary>How long a resolved object is kept.</summary>
public interface IReuse
{
}

/// <summary>
/// The callers only ever name <see cref="Singleton"/>, and they rely on singleton being the
/// default too (DI.cs binds a resolved instance and expects the same one injected elsewhere), so
/// it is the only reuse this stand-in has: every registration yields one object per container.
/// </summary>
public static class Reuse
{
    /// <summary>One object per registration for the container's lifetime (also the default).</summary>
    public static readonly IReuse Singleton = new SingletonReuse();

    private sealed class SingletonReuse : IReuse
    {
        public override string ToString() => "Singleton";
    }
}

/// <summary>
/// What to do when a service type already has a registration. Callers only pass <c>null</c>
/// (meaning the default), and the default keeps every registration.
/// </summary>
public enum IfAlreadyRegistered
{
    /// <summary>Keep the existing registrations and add the new one (plain Resolve returns the last).</summary>
    AppendNotKeyed,
}
