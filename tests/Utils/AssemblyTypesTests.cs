/*
 * Checks that AssemblyTypes.Loadable, when loading types throws ReflectionTypeLoadException,
 * returns the types that did load and drops the null entries.
 */
using System.Reflection;
using Microsoft.Extensions.Logging.Abstractions;
using OblivionMpCSharpMod.Utils;

namespace OblivionMpCSharpMod.Tests.Utils;

public class AssemblyTypesTests
{
    [Fact]
    public void A_partly_unreadable_assembly_yields_the_types_that_loaded()
    {
        var types = AssemblyTypes.Loadable(
            () => throw new ReflectionTypeLoadException([typeof(int), null, typeof(string)], [new TypeLoadException("stale")]),
            "Stale", NullLogger.Instance);

        Assert.Equal([typeof(int), typeof(string)], types);
    }
}
