// Part of the stand-in for the game's native side (stubs/GameHost): the order in which the game
// calls the mod, and the typed commands that change the game.
using System.Runtime.InteropServices;

namespace GameHost;

internal sealed unsafe class Session(ModHost mod, Game game, TextWriter output)
{
    private nint _nativeBinding;

    /// <summary>The mod's functions the game calls, as the mod handed them over.</summary>
    public object? Managed { get; private set; }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void LogMessageFunction(int level, nint message);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SetPlayerNicknameFunction(uint player, nint nickname);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void InvokeInGameFunction(int eventIndex, nint @event);

    /// <summary>
    /// The game's exports the mod calls outside its bindings, one pair per session, kept for the
    /// process's life: the mod holds their pointers as long as its load context lives.
    /// </summary>
    private static readonly List<Delegate> Imports = [];

    public void Start()
    {
        // The game's exports the mod calls outside its bindings.
        var log = new LogMessageFunction((_, message) => output.Write($"[mod] {Marshal.PtrToStringUTF8(message)}"));
        var nickname = new SetPlayerNicknameFunction((player, name) =>
            game.OnCall("NativeImports.SetPlayerNickname", [typeof(uint), typeof(string)], [player, Marshal.PtrToStringUTF8(name)]));
        Imports.AddRange([log, nickname]);
        var imports = mod.Type("OblivionMpCSharpMod.Interop.NativeImports");
        const System.Reflection.BindingFlags Static = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
        imports.GetField("LogMessagePtr", Static)!.SetValue(null, Marshal.GetFunctionPointerForDelegate(log));
        imports.GetField("SetPlayerNicknamePtr", Static)!.SetValue(null, Marshal.GetFunctionPointerForDelegate(nickname));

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
        game.ManagedFunction = Function;
        game.ComponentIndex = type => ComponentIndex(type.FullName!);

        var count = 0;
        Check("GetNativeComponentCount", mod.Call("GetNativeComponentCount", ref count));
        output.WriteLine($"[host] the mod has {count} native components");

        // The game takes the events the mod raises in it, and shows them.
        var sink = new InvokeInGameFunction((index, @event) => output.WriteLine($"[game] event {ShowEvent(index, @event)}"));
        Imports.Add(sink);
        ((delegate* unmanaged[Cdecl]<nint, nint, void>)Function("NativeMappedEventManager", "SetInvokeInGame"))(
            Target("NativeMappedEventManager"), Marshal.GetFunctionPointerForDelegate(sink));

        Check("InitUnreal", mod.Call("InitUnreal", 0, 0));
    }

    /// <summary>Where a level reload stands: cleaning up before the unload, then restoring after the load.</summary>
    private string? _reload;
    private ReconnectHandoff _handoff;

    public void Frame(float deltaTime)
    {
        game.Frames++;
        Check("Update", mod.Call("Update", ref deltaTime), quiet: true);
        var complete = 0;
        if (_reload is { } step && mod.Call($"Is{step}Complete", ref complete) == 0)
        {
            // The restore polls print each frame, so a run shows when the session is back.
            if (step == "RestoreAfterLoad")
                output.WriteLine($"[host] IsRestoreAfterLoadComplete -> {complete}");
            if (complete == 0)
                return;
            _reload = step == "CleanUpBeforeUnload" ? "RestoreAfterLoad" : null;
            if (_reload is null)
                output.WriteLine("[host] level reloaded");
            else
            {
                // The save loads: the game's session resets, and the game calls back what the mod registered for that.
                foreach (var args in game.Received.GetValueOrDefault("GameFlowControl.RegisterTesSessionReset") ?? [])
                    ((delegate* unmanaged[Cdecl]<void>)(nint)args[1]!)();
                Check("BeginRestoreAfterLoad", mod.Call("BeginRestoreAfterLoad", ref _handoff));
            }
        }
    }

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
                case "set" when words.Length >= 3 && words[1].Split('.', 2) is [var component, var member]:
                    var placed = words[^1].StartsWith('@') ? words[^1][1..] : null;
                    game.SetPlayerValue(ComponentType(component), member, words[2..(placed is null ? words.Length : ^1)], placed);
                    break;
                case "level" when words.Length == 2:
                    var area = new Text256(words[1]);
                    ((delegate* unmanaged[Cdecl]<nint, Text256, void>)Function("Area", "BeginPlay"))(Target("Area"), area);
                    break;
                case "reload":
                    // The game keeps the hand-off while the level goes and comes back, as across a save load.
                    Check("CaptureReconnectState", mod.Call("CaptureReconnectState", ref _handoff));
                    output.WriteLine($"[host] hand-off: connected {_handoff.WasConnected}, area {_handoff.HasArea} {_handoff.Area}");
                    Check("BeginCleanUpBeforeUnload", mod.Call("BeginCleanUpBeforeUnload", 0, 0));
                    _reload = "CleanUpBeforeUnload";
                    break;
                case "pawn":
                    // The game gives the player a new actor; the mod binds the main character to it.
                    game.PlayerPawn = game.Spawn();
                    output.WriteLine($"[game] the player's pawn is 0x{game.PlayerPawn:X}");
                    break;
                case "discover" when words.Length == 4:
                    // The game reports one actor of a cell (ref and base form, hex) at the origin, then the cell as discovered.
                    var cell = ulong.Parse(words[1]);
                    game.Place(Convert.ToUInt32(words[2], 16));
                    var actor = stackalloc uint[6] { Convert.ToUInt32(words[2], 16), Convert.ToUInt32(words[3], 16), 0, 0, 0, 0 };
                    ((delegate* unmanaged[Cdecl]<nint, ulong, uint*, int, void>)Function("CellDiscovery", "CellActorsDiscovered"))(Target("CellDiscovery"), cell, actor, 1);
                    ((delegate* unmanaged[Cdecl]<nint, ulong, void>)Function("CellDiscovery", "CellDiscovered"))(Target("CellDiscovery"), cell);
                    break;
                case "weather" when words.Length == 4:
                    // The game's weather of an area changes (area, weather form hex, transition ratio), as a script or a save load does.
                    var weather = stackalloc byte[264];
                    *(Text256*)weather = new Text256(words[1]);
                    *(uint*)(weather + 256) = Convert.ToUInt32(words[2], 16);
                    *(float*)(weather + 260) = float.Parse(words[3], System.Globalization.CultureInfo.InvariantCulture);
                    ((delegate* unmanaged[Cdecl]<nint, int, void*, int, void>)Function("NativeMappedEventManager", "RaiseFromGame"))(
                        Target("NativeMappedEventManager"), ComponentIndex("OblivionMpCSharpMod.GameEvents.WeatherChangeEvent"), weather, 0);
                    break;
                case "event" when words.Length >= 2:
                    // Any game event of the mod's, by type name, with fields set as Field=value, and as context the
                    // entity bound to the actor @pawn if given, e.g. "event CharacterDiedEvent Actor=4096 @4096".
                    var type = mod.Assembly.GetTypes().First(t => t.Name == words[1] && t.Namespace == "OblivionMpCSharpMod.GameEvents");
                    var value = Game.Build(type, [.. words[2..].Where(w => !w.StartsWith('@'))]);
                    var context = words[2..].Where(w => w.StartsWith('@')).Select(w => game.EntityOf(nint.Parse(w[1..]))).FirstOrDefault();

                    var memory = NativeMemory.AllocZeroed((nuint)Marshal.SizeOf(type));
                    Game.Write((nint)memory, value);
                    ((delegate* unmanaged[Cdecl]<nint, int, void*, int, void>)Function("NativeMappedEventManager", "RaiseFromGame"))(
                        Target("NativeMappedEventManager"), ComponentIndex(type.FullName!), memory, context);
                    NativeMemory.Free(memory);
                    break;
                case "take" when words.Length >= 3:
                    // The game puts a value in the outbox a function of its binding takes from, e.g. "take Summon.TakeEnded 7".
                    game.Queue(words[1], Game.Build(Parameters(words[1])[1].GetElementType()!, words[2..]));
                    break;
                case "add" when words.Length >= 3:
                    // The game holds one more item of the type named, for the function of its binding that lists them.
                    var parameters = Parameters(words[1]);
                    var item = parameters.Select(p => p.GetElementType()).First(t => t is { IsGenericType: true } && t.GetGenericArguments()[0].Name == words[2])!;
                    game.Hold(words[1], parameters, Game.Build(item.GetGenericArguments()[0], words[3..]));
                    break;
                case "endlevel":
                    ((delegate* unmanaged[Cdecl]<nint, void>)Function("Area", "EndPlay"))(Target("Area"));
                    break;
                case "key" when words.Length >= 2:
                    Press(words[1], words.Length > 2 ? words[2] : "None");
                    break;
                case "snippet" when words.Length >= 2:
                    CallSnippet(words[1], words[2..]);
                    break;
                case "snippets":
                    ListSnippets();
                    break;
                case "component" when words.Length == 2 && int.TryParse(words[1], out var index):
                    ShowComponent(index);
                    break;
                case "cef":
                    Check("CefState", mod.Call("CefState", 0, 0));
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

    /// <param name="alongside">Run each frame while waiting, such as a relay in the same process that answers the leave.</param>
    public void Stop(Action? alongside = null)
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

            alongside?.Invoke();
            Frame(1f / 30);
            Thread.Sleep(10);
        }

        Check("DeInit", mod.Call("DeInit", 0, 0));
        Check("DisposeNativeTracker", mod.Call("DisposeNativeTracker", 0, 0));
    }

    /// <summary>Calls a snippet synchronously, e.g. "cs_mul 6 7".</summary>
    public SnippetCallArgs CallSnippet(string name, string[] args)
    {
        var keep = new List<nint>();
        var values = args.Select(a => SnippetValue.Parse(a, keep)).ToArray();
        var call = new SnippetCallArgs { ArgCount = values.Length };
        fixed (SnippetValue* pointer = values)
        {
            call.ArgsPtr = (nint)pointer;
            call.NameLen = Utf8(name, call.Name, 128);
            Check("SnippetCall", mod.Call("SnippetCall", ref call));
        }

        keep.ForEach(Marshal.FreeCoTaskMem);
        output.WriteLine(call.Ok != 0
            ? $"[host] snippet {name} -> {(call.HasReturn != 0 ? call.Return.Show(Encoding(call.ReturnStr, call.ReturnStrLen)) : "(no value)")}"
            : $"[host] snippet {name} failed: {Encoding(call.Error, call.ErrorLen)}");
        return call;
    }

    private void ListSnippets()
    {
        var count = 0;
        Check("SnippetCount", mod.Call("SnippetCount", ref count));
        for (var i = 0; i < count; i++)
        {
            var entry = new SnippetEntryArgs { Index = i };
            Check("SnippetEntry", mod.Call("SnippetEntry", ref entry), quiet: true);
            output.WriteLine($"[host] snippet {i}: {Encoding(entry.Name, entry.NameLen)} ({entry.ParamCount} parameters)");
        }
    }

    private void ShowComponent(int index)
    {
        var entry = new NativeComponentEntryArgs { Index = index };
        var result = mod.Call("GetNativeComponentEntry", ref entry);
        output.WriteLine(result == 0
            ? $"[host] component {index}: {new string(entry.Name, 0, entry.NameLength)} size {entry.Size} blittable {entry.Blittable}"
            : $"[host] component {index}: none ({result})");
    }

    private int ComponentIndex(string fullName)
    {
        var count = 0;
        Check("GetNativeComponentCount", mod.Call("GetNativeComponentCount", ref count), quiet: true);
        for (var i = 0; i < count; i++)
        {
            var entry = new NativeComponentEntryArgs { Index = i };
            if (mod.Call("GetNativeComponentEntry", ref entry) == 0 && new string(entry.Name, 0, entry.NameLength) == fullName)
                return i;
        }

        throw new InvalidOperationException($"{fullName} is not a native component of the mod");
    }

    /// <summary>An event the mod raised in the game: its type and fields.</summary>
    private string ShowEvent(int index, nint @event)
    {
        var entry = new NativeComponentEntryArgs { Index = index };
        mod.Call("GetNativeComponentEntry", ref entry);
        var type = mod.Assembly.GetType(new string(entry.Name, 0, entry.NameLength))!;
        return $"{type.Name} {Game.FormatFields(Game.Read(@event, type))}";
    }

    private static int Utf8(string text, byte* buffer, int capacity)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(text);
        var count = Math.Min(bytes.Length, capacity);
        bytes.AsSpan(0, count).CopyTo(new Span<byte>(buffer, capacity));
        return count;
    }

    private static string Encoding(byte* buffer, int length) => System.Text.Encoding.UTF8.GetString(buffer, length);

    /// <summary>Presses a key the mod bound, e.g. "R" or "F5 Control,Shift"; the mod says whether it handled it.</summary>
    private void Press(string key, string modifiers)
    {
        var wanted = modifiers.Replace('+', ',');
        foreach (var args in game.Received.GetValueOrDefault("OblivionInputHandler.BindKeydown") ?? [])
        {
            if (args[1]!.ToString() == key && Enum.Parse(args[2]!.GetType(), wanted).Equals(args[2]))
            {
                var handled = ((delegate* unmanaged[Cdecl]<byte>)(nint)args[4]!)();
                output.WriteLine($"[host] key {key} {modifiers} -> handled {handled}");
                return;
            }
        }

        output.WriteLine($"[host] key {key} {modifiers} is not bound");
    }

    /// <summary>A function of the mod's managed binding, e.g. ("Area", "BeginPlay").</summary>
    private nint Function(string member, string function)
    {
        var block = Managed!.GetType().GetField(member)!.GetValue(Managed)!;
        return (nint)block.GetType().GetField(function)!.GetValue(block)!;
    }

    private nint Target(string member) => Function(member, "ManagedTarget");

    /// <summary>The parameter types of the game's function at a path of the mod's native binding, e.g. "Summon.TakeRequest".</summary>
    private Type[] Parameters(string path)
    {
        var type = mod.Type("OblivionMpCSharpMod.NativeBinding");
        System.Reflection.FieldInfo field = null!;
        foreach (var name in path.Split('.'))
        {
            field = type.GetField(name) ?? throw new ArgumentException($"no binding {path}");
            type = field.FieldType;
        }

        return field.GetModifiedFieldType().GetFunctionPointerParameterTypes().Select(p => p.UnderlyingSystemType).ToArray();
    }

    /// <summary>A 256-byte inline UTF-8 string, laid out as the mod's own.</summary>
    private struct Text256
    {
        private fixed byte _bytes[256];

        public Text256(string text)
        {
            var utf8 = System.Text.Encoding.UTF8.GetBytes(text);
            for (var i = 0; i < Math.Min(utf8.Length, 255); i++)
            {
                _bytes[i] = utf8[i];
            }
        }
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
