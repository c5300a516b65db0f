// Part of the stand-in for the game's native side (stubs/GameHost): the order in which the game
// calls the mod, and the typed commands that change the game.
using System.Runtime.InteropServices;

namespace GameHost;

internal sealed unsafe class Session(ModHost mod, Game game, TextWriter output)
{
    private nint _nativeBinding;

    /// <summary>The mod's functions the game calls, as the mod handed them over.</summary>
    public object? Managed { get; private set; }

    public void Start()
    {
        nint tracker = 0;
        Check("InitNativeTracker", mod.Call("InitNativeTracker", ref tracker));
        Check("Init", mod.Call("Init", 0, 0));

        var bindingType = mod.Type("OblivionMpCSharpMod.NativeBinding");
        var binding = NativeThunks.Fill(bindingType, "", game.OnCall);
        var size = Marshal.SizeOf(bindingType);
        _nativeBinding = Marshal.AllocHGlobal(size);
        Marshal.StructureToPtr(binding, _nativeBinding, false);
        Check("BindNative", mod.Call("BindNative", _nativeBinding, size));

        var managed = Activator.CreateInstance(mod.Type("OblivionMpCSharpMod.ManagedBinding"))!;
        Check("GetManagedBinding", mod.Call("GetManagedBinding", ref managed));
        Managed = managed;

        var count = 0;
        Check("GetNativeComponentCount", mod.Call("GetNativeComponentCount", ref count));
        output.WriteLine($"[host] the mod has {count} native components");

        Check("InitUnreal", mod.Call("InitUnreal", 0, 0));
    }

    public void Frame(float deltaTime) => Check("Update", mod.Call("Update", ref deltaTime), quiet: true);

    /// <summary>Runs one typed command; false when the host should stop.</summary>
    public bool Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }

        try
        {
            switch (words[0])
            {
                case "quit":
                    return false;
                case "set" when words.Length == 3 && words[1].Split('.') is [var component, var field]:
                    game.SetPlayerValue(ComponentType(component), field, words[2]);
                    break;
                case "call" when words.Length == 2:
                    Check(words[1], mod.Call(words[1], 0, 0));
                    break;
                default:
                    output.WriteLine($"[host] unknown command: {line}");
                    break;
            }
        }
        catch (Exception e)
        {
            output.WriteLine($"[host] {line}: {e.Message}");
        }

        return true;
    }

    public void Stop()
    {
        Check("BeginCleanUpBeforeUnload", mod.Call("BeginCleanUpBeforeUnload", 0, 0));
        for (var frame = 0; frame < 300; frame++)
        {
            var complete = 0;
            Check("IsCleanUpBeforeUnloadComplete", mod.Call("IsCleanUpBeforeUnloadComplete", ref complete), quiet: true);
            if (complete != 0)
            {
                break;
            }

            Frame(1f / 30);
            Thread.Sleep(10);
        }

        Check("DeInit", mod.Call("DeInit", 0, 0));
        Check("DisposeNativeTracker", mod.Call("DisposeNativeTracker", 0, 0));
    }

    private Type ComponentType(string name) =>
        mod.Assembly.GetTypes().FirstOrDefault(t => t.Name == name || t.Name == name + "Component")
        ?? throw new ArgumentException($"no component {name}");

    private void Check(string method, int result, bool quiet = false)
    {
        if (result != 0 || !quiet)
        {
            output.WriteLine($"[host] {method} -> {result}");
        }
    }
}
