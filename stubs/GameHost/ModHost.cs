// Part of the stand-in for the game's native side (stubs/GameHost): loads the mod into a load
// context of its own and calls its entry points through native function pointers.
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;

namespace GameHost;

/// <summary>The mod as the game holds it: its assembly, and its host methods as native functions.</summary>
internal sealed unsafe class ModHost
{
    private delegate int EntryPointFunction(nint args, int sizeBytes);

    private readonly Dictionary<string, nint> _entryPoints = [];
    private readonly List<Delegate> _alive = [];

    public ModHost(string modPath)
    {
        Context = new ModLoadContext(modPath);
        Assembly = Context.LoadFromAssemblyPath(modPath);
        EntryPoint = Assembly.GetType("OblivionMpCSharpMod.EntryPoint", throwOnError: true)!;
    }

    public ModLoadContext Context { get; }
    public Assembly Assembly { get; }
    public Type EntryPoint { get; }

    /// <summary>Calls a host method with an argument block of <paramref name="sizeBytes"/> bytes.</summary>
    public int Call(string method, nint args, int sizeBytes)
    {
        if (!_entryPoints.TryGetValue(method, out var function))
        {
            var target = EntryPoint.GetMethod(method, BindingFlags.Public | BindingFlags.Static)
                         ?? throw new MissingMethodException(EntryPoint.FullName, method);
            var made = target.CreateDelegate<EntryPointFunction>();
            _alive.Add(made);
            _entryPoints[method] = function = Marshal.GetFunctionPointerForDelegate(made);
        }

        return ((delegate* unmanaged<nint, int, int>)function)(args, sizeBytes);
    }

    /// <summary>Calls a host method with a copy of <paramref name="block"/> and reads the block back.</summary>
    public int Call(string method, ref object block)
    {
        var size = Marshal.SizeOf(block.GetType());
        var memory = Marshal.AllocHGlobal(size);
        try
        {
            Marshal.StructureToPtr(block, memory, false);
            var result = Call(method, memory, size);
            block = Marshal.PtrToStructure(memory, block.GetType())!;
            return result;
        }
        finally
        {
            Marshal.FreeHGlobal(memory);
        }
    }

    /// <summary>Calls a host method whose argument block is one value of type <typeparamref name="T"/>.</summary>
    public int Call<T>(string method, ref T value) where T : unmanaged
    {
        fixed (T* pointer = &value)
        {
            return Call(method, (nint)pointer, sizeof(T));
        }
    }

    /// <summary>A type of the mod's, by full name (nested types with '+').</summary>
    public Type Type(string fullName) => Assembly.GetType(fullName, throwOnError: true)!;

    /// <summary>Loads the mod and its dependencies from the mod's folder, apart from the host.</summary>
    public sealed class ModLoadContext(string modPath) : AssemblyLoadContext($"Mod:{Path.GetFileName(Path.GetDirectoryName(modPath))}")
    {
        private readonly AssemblyDependencyResolver _resolver = new(modPath);
        private readonly string _folder = Path.GetDirectoryName(modPath)!;

        protected override Assembly? Load(AssemblyName name)
        {
            var path = _resolver.ResolveAssemblyToPath(name);
            if (path is null)
            {
                var local = Path.Combine(_folder, name.Name + ".dll");
                path = File.Exists(local) ? local : null;
            }

            return path is null ? null : LoadFromAssemblyPath(path);
        }
    }
}
