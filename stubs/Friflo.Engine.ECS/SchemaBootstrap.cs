// Part of a stand-in for the Friflo.Engine.ECS library, written from the project's callers.
using System.Reflection;

namespace Friflo.Engine.ECS;

public static class SchemaBootstrap
{
    /// <summary>
    /// Registers every non-generic component struct of the loaded assemblies, so they get their
    /// component type index up front. Types met later (for example generic components) are
    /// registered on first use.
    /// </summary>
    public static void InitializeFromLoadedAssemblies()
    {
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type?[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }
            foreach (var type in types)
            {
                if (type is { IsValueType: true, ContainsGenericParameters: false }
                    && typeof(IComponent).IsAssignableFrom(type))
                    ComponentRegistry.IndexOf(type);
            }
        }
    }
}
