// Part of the stand-in for the game (stubs/GameHost): a tiny in-memory game that answers the mod's
// calls. Generic over the component types: values are copied and printed by reflection.
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace GameHost;

internal sealed class Game
{
    private readonly TextWriter _output;
    private readonly Dictionary<string, string> _shown = [];

    /// <summary>The last call per function, target and entity, so a value that stays the same prints once.</summary>
    private readonly Dictionary<string, string> _lastCall = [];

    /// <summary>The frame each call was last made in, so a call repeated each frame prints once.</summary>
    private readonly Dictionary<string, int> _callFrames = [];

    /// <summary>The frames the game has run; the session counts them.</summary>
    public int Frames { get; set; }

    /// <summary>The actors spawned for the mod's entities: entity id to pawn and ref id.</summary>
    private readonly Dictionary<int, (nint Pawn, uint RefId)> _actors = [];

    private nint _nextPawn = 0x2000;

    /// <summary>The actors the game has placed from its plugins: ref id to pawn.</summary>
    private readonly Dictionary<uint, nint> _references = [];

    /// <summary>The game places an actor of its plugins, as loading its cell does.</summary>
    public void Place(uint refId) => _references.TryAdd(refId, _nextPawn += 0x10);

    /// <summary>A new actor of the game's, such as one it gives the player: its pawn.</summary>
    public nint Spawn() => _nextPawn += 0x10;

    /// <summary>The player id of this game's player, as the mod's metadata of the player's entity gives it.</summary>
    private object? _localPlayer;

    /// <summary>A reference the game creates while it runs gets a runtime id, in the last load order index 0xFF.</summary>
    private uint _nextRuntimeRefId = 0xFF000800;

    public Game(TextWriter output)
    {
        _output = output;
        Answers["EntityActorState.GetLocalPlayerPawn"] = _ => PlayerPawn;
        Answers["EntityActorState.GetLocalPlayerRefId"] = _ => PlayerRefId;
        Answers["EntityActorState.StartSpawnEntityActor"] = args =>
        {
            // The actor is a new reference of the game's, with a ref id of its own among those the game makes (0xFF...).
            var pawn = _nextPawn += 0x10;
            _actors[EntityId(args[1])] = (pawn, _nextRuntimeRefId++);
            return null;
        };
        Answers["EntityActorState.SetEntityActor"] = args =>
        {
            _actors[EntityId(args[1])] = ((nint)args[2]!, (uint)args[3]!);
            return null;
        };
        Answers["EntityActorState.GetEntityStatus"] = args => _actors.ContainsKey(EntityId(args[1])) ? 2 : 0;
        Answers["EntityActorState.GetEntityActor"] = args => _actors.GetValueOrDefault(EntityId(args[1])).Pawn;
        Answers["EntityActorState.GetEntityRefId"] = args => _actors.GetValueOrDefault(EntityId(args[1])).RefId;
        Answers["EntityActorState.TryDespawnActorForEntity"] = args => _actors.Remove(EntityId(args[1])) ? 1 : 0;
        Answers["EntityActorState.ClearEntityActor"] = args => _actors.Remove(EntityId(args[1]));
        // An entity's actor goes with the entity, unless the mod asked the game to keep it: then it stays in the
        // world as a reference of the game's, and its ref id is handed out once for the server ref id.
        var keepOnDelete = new Dictionary<int, uint>();
        var kept = new Dictionary<uint, uint>();
        Answers["EntityActorState.KeepActorOnDelete"] = args => keepOnDelete[EntityId(args[1])] = (uint)args[2]!;
        Answers["MappingComponentDeleteImpl.OnDelete"] = args =>
        {
            _actors.Remove(EntityId(args[2]), out var actor);
            if (keepOnDelete.Remove(EntityId(args[2]), out var serverRefId) && actor.Pawn != 0)
                (_references[actor.RefId], kept[serverRefId]) = (actor.Pawn, actor.RefId);
            return null;
        };
        Answers["EntityActorState.TakeKeptRefId"] = args => kept.Remove((uint)args[1]!, out var refId) ? refId : 0;
        Answers["EntityActorState.ForgetKeptActor"] = args => kept.Remove((uint)args[1]!);
        // A ref's actor: one placed from the plugins, or one spawned for the mod.
        Answers["TesUeRegistry.FindOwner"] = args => _references.TryGetValue((uint)args[1]!, out var placed)
            ? placed
            : _actors.Values.FirstOrDefault(a => a.RefId == (uint)args[1]!).Pawn;
        // The game tells whether an actor's mode (1 simulated here, 0 following the network) changed.
        var modes = new Dictionary<nint, int>();
        Answers["NpcSimulation.SetMode"] = args => modes.GetValueOrDefault((nint)args[1]!, -1) != (modes[(nint)args[1]!] = (int)args[2]!) ? 1 : 0;
        Answers["OblivionInputHandler.CanApplyInput"] = _ => 1;
        // The player's level is the game's own value, set as the level component's (set LevelComponent.Level 12).
        Answers["Scaling.GetLocalPlayerLevel"] = _ => PlayerValues.TryGetValue("LevelComponent", out var level) ? level.GetType().GetField("Level")!.GetValue(level) : 1;
        // Each marker the game makes over an actor has an id of its own.
        var markers = 0UL;
        Answers["MarkerControl.CreateMarker"] = _ => ++markers;
    }

    /// <summary>Answers to calls that return something, by binding path; the rest answer default.</summary>
    public Dictionary<string, Func<object?[], object?>> Answers { get; } = [];

    /// <summary>The game's own values of the local player, by component type name, and of its references, by name@ref; set by commands.</summary>
    public Dictionary<string, object> PlayerValues { get; } = [];

    public nint PlayerPawn { get; set; } = 0x1000;
    public uint PlayerRefId { get; set; } = 0x14;

    /// <summary>A function of the mod's managed binding, by block and name, e.g. ("SpellFormMaterializationSystem", "SetFormId").</summary>
    public Func<string, string, nint>? ManagedFunction { get; set; }

    /// <summary>A component's index in the mod's native component catalogue, by which the game names it to the mod.</summary>
    public Func<Type, int>? ComponentIndex { get; set; }

    private readonly Dictionary<Type, int> _componentIndexes = [];

    /// <summary>The form ids the game gives the forms it makes while it runs, in the runtime range.</summary>
    private uint _nextFormId = 0xFF000800;

    /// <summary>
    /// Puts a value in one of the game's outboxes: the next call of the function at <paramref name="path"/>
    /// (one that "takes the oldest" of them) writes it through its pointer and answers 1; an empty outbox answers 0.
    /// </summary>
    public void Queue(string path, object value)
    {
        if (!_outboxes.TryGetValue(path, out var outbox))
        {
            _outboxes[path] = outbox = new Queue<object>();
            Answers[path] = args =>
            {
                if (!outbox.TryDequeue(out var next))
                    return 0;
                Write((nint)args[1]!, next);
                return 1;
            };
        }

        outbox.Enqueue(value);
    }

    private readonly Dictionary<string, Queue<object>> _outboxes = [];

    /// <summary>
    /// The game holds one more item of a list that the function at <paramref name="path"/> fills: each
    /// call adds the items held to the list argument of their type, as the game reads its own state into them.
    /// </summary>
    public void Hold(string path, Type[] parameters, object item)
    {
        if (!_held.TryGetValue(path, out var items))
        {
            _held[path] = items = [];
            Answers[path] = args =>
            {
                for (var i = 0; i < parameters.Length; i++)
                {
                    if (parameters[i].GetElementType() is { IsGenericType: true } list && list.Name == "NativeList`1")
                    {
                        var boxed = Read((nint)args[i]!, list);
                        foreach (var held in items.Where(h => h.GetType() == list.GetGenericArguments()[0]))
                            list.GetMethod("Add")!.Invoke(boxed, [held]);
                        Write((nint)args[i]!, boxed);
                    }
                }

                return null;
            };
        }

        items.Add(item);
    }

    private readonly Dictionary<string, List<object>> _held = [];

    /// <summary>Functions the mod handed the game to call back, by the binding path that received them.</summary>
    public Dictionary<string, List<object?[]>> Received { get; } = [];

    /// <summary>The entity the mod bound to an actor of the game; 0 for none.</summary>
    public int EntityOf(nint pawn) => _actors.FirstOrDefault(a => a.Value.Pawn == pawn).Key;

    private static int EntityId(object? rawEntity) => (int)rawEntity!.GetType().GetField("Id")!.GetValue(rawEntity)!;

    /// <summary>Every call the mod makes into the game comes here.</summary>
    public object? OnCall(string path, Type[] parameters, object?[] args)
    {
        if (IsComponentSync(parameters))
        {
            SyncComponents(path, parameters, args);
            return null;
        }

        var line = $"[game] {path}({string.Join(", ", args.Select((a, i) => Format(parameters[i], a)))})";
        // A call made the frame before (or earlier this frame) does not print again; nor does one whose
        // values are those of the function's last call for its target and entity (or area, or cell). So a
        // value set back prints, and a notice that carries no value, such as a master change, prints each time.
        var subjects = args.Where((_, i) => i == 0 || parameters[i].Name == "RawEntity" || parameters[i].Name.EndsWith("Id")).ToArray();
        var key = $"{path}/{string.Join('/', subjects)}";
        if (!(_callFrames.TryGetValue(line, out var frame) && frame >= Frames - 1) &&
            !(subjects.Length < args.Length && _lastCall.GetValueOrDefault(key) == line))
            _output.WriteLine(line);
        (_callFrames[line], _lastCall[key]) = (Frames, line);

        if (parameters.Any(p => p.IsFunctionPointer))
        {
            (Received.TryGetValue(path, out var calls) ? calls : Received[path] = []).Add(args);
        }

        return Answers.TryGetValue(path, out var answer) ? answer(args) : null;
    }

    /// <summary>A sync callback: the target, then pointers to components, then the entity.</summary>
    private static bool IsComponentSync(Type[] parameters) =>
        parameters.Length > 2 && parameters[^1].Name == "RawEntity" &&
        parameters[1..^1].All(p => p.IsPointer && p.GetElementType()!.Name.Contains("Component"));

    /// <summary>
    /// The local player's components take the game's values; another entity's are shown when they
    /// change, as the game would show them on its actor.
    /// </summary>
    private unsafe void SyncComponents(string path, Type[] parameters, object?[] args)
    {
        var entity = args[^1];
        var types = parameters[1..^1].Select(p => p.GetElementType()!).ToArray();
        var pointers = args[1..^1].Cast<nint>().ToArray();
        var isPlayer = false;
        object? owner = null;
        var mapped = false;
        uint? reference = null;
        for (var i = 0; i < types.Length; i++)
        {
            // Who the entity belongs to: its metadata's owner, or an area scope's master.
            if (types[i].Name is "MetadataComponent" or "AreaScopeComponent")
                owner = (types[i].GetField("Owner") ?? types[i].GetField("MasterClient"))!.GetValue(Read(pointers[i], types[i]));
            mapped |= types[i].Name.StartsWith("MappingComponent") || types[i].Name == "LocalRefIdComponent";

            if (types[i].Name.StartsWith("MappingComponent") &&
                Read(pointers[i], types[i]) is { } mapping &&
                types[i].GetField("GameObject")?.GetValue(mapping) is nint pawn)
            {
                isPlayer |= pawn == PlayerPawn;
                reference ??= _references.FirstOrDefault(r => r.Value == pawn && pawn != 0).Key;
            }

            // An entity the mod knows by the player's ref id is the player too, also where no mapping is passed.
            if (types[i].Name == "LocalRefIdComponent" && types[i].GetField("RefId")?.GetValue(Read(pointers[i], types[i])) is uint refId)
            {
                isPlayer |= refId == PlayerRefId;
                reference = refId;
            }
        }

        // The player's own entity tells which player this game is; an unmapped entity of that player's,
        // such as its player entity or the area it is master of, holds the game's world values.
        if (isPlayer)
            _localPlayer = owner ?? _localPlayer;
        else if (!mapped && owner is not null && Equals(owner, _localPlayer))
            isPlayer = true;

        // Before it syncs, the game asks which way each component may go: for the player, the world's value goes
        // to the game only where a mod set it through the API. Then the game takes that sync's values, those of
        // the components it holds for the player included, such as its local copy of the component set.
        var toGame = types.Select(t => isPlayer && MaySyncToGame(t, entity)).ToArray();
        for (var i = 0; i < types.Length; i++)
        {
            var name = types[i].Name;
            object value;
            if (name.StartsWith("LocalInterpolationComponent") && !isPlayer)
            {
                // Where the mod passes an interpolation, the game shows its current value, not the last one received.
                value = types[i].GetField("Current")!.GetValue(Read(pointers[i], types[i]))!;
                name = $"{value.GetType().Name} shown";
            }
            else if (isPlayer && !(toGame[i] || toGame.Contains(true) && PlayerValues.ContainsKey(name)))
            {
                // The game's side of the player, its local components included.
                if (PlayerValues.TryGetValue(name, out var own))
                {
                    Write(pointers[i], own);
                }

                continue;
            }
            else if (PlayerValues.TryGetValue($"{name}@{reference:X}", out var placed))
            {
                // The game's side of one of its own references, where a value was set for it.
                Write(pointers[i], placed);
                continue;
            }
            else if (name.StartsWith("MappingComponent") || name == "LocalRefIdComponent" || name == "MetadataComponent")
            {
                continue;
            }
            else if (name == "LocalDynamicFormComponent" && Read(pointers[i], types[i]) is var form && (uint)types[i].GetField("FormId")!.GetValue(form)! == 0)
            {
                // Another player's form not made here yet: the game makes it and hands its id back.
                var formId = _nextFormId++;
                var block = path[..path.IndexOf('.')];
                ((delegate* unmanaged[Cdecl]<int, uint, void>)ManagedFunction!(block, "SetFormId"))(EntityId(entity), formId);
                _output.WriteLine($"[game] {block}: made form {formId:X8} for entity {entity}");
                continue;
            }
            else
            {
                value = Read(pointers[i], types[i]);
                if (isPlayer)
                    PlayerValues[name] = value;
            }

            var shown = FormatFields(value);
            var key = $"{entity}/{name}";
            if (!_shown.TryGetValue(key, out var last) || last != shown)
            {
                _shown[key] = shown;
                _output.WriteLine($"[game] {path}: entity {entity} {name} {shown}");
            }
        }
    }

    /// <summary>Whether the world's value of an entity's component may be written to the game, as the mod's policies answer the game.</summary>
    private unsafe bool MaySyncToGame(Type component, object? entity)
    {
        if (!_componentIndexes.TryGetValue(component, out var index))
            _componentIndexes[component] = index = ComponentIndex!(component);
        var ask = (delegate* unmanaged[Cdecl]<nint, int, int, byte>)ManagedFunction!("NativeMappingPolicyDirectory", "CanSyncToGame");
        return ask(ManagedFunction("NativeMappingPolicyDirectory", "ManagedTarget"), index, EntityId(entity)) != 0;
    }

    private static readonly System.Reflection.MethodInfo ReadMethod = typeof(Game).GetMethod(nameof(ReadValue), BindingFlags.NonPublic | BindingFlags.Static)!;
    private static readonly System.Reflection.MethodInfo WriteMethod = typeof(Game).GetMethod(nameof(WriteValue), BindingFlags.NonPublic | BindingFlags.Static)!;

    /// <summary>The value of type <paramref name="type"/> at a pointer the mod handed over; generic structs included.</summary>
    public static object Read(nint pointer, Type type) => ReadMethod.MakeGenericMethod(type).Invoke(null, [pointer])!;

    public static void Write(nint pointer, object value) => WriteMethod.MakeGenericMethod(value.GetType()).Invoke(null, [pointer, value]);

    private static unsafe object ReadValue<T>(nint pointer) where T : unmanaged => *(T*)pointer;

    private static int SizeOf(Type type) => System.Runtime.CompilerServices.RuntimeHelpers.SizeOf(type.TypeHandle);

    private static unsafe void WriteValue<T>(nint pointer, object value) where T : unmanaged => *(T*)pointer = (T)value;

    /// <summary>
    /// Sets one field of the local player's value of a component, e.g. "VitalsComponent.Hp 50", or of
    /// one of the game's references, by its ref id in hex; or calls the component's own method, e.g.
    /// "SkillAttributesComponent.SetAttribute 0 7", or one of a value it holds in place, e.g. a list's
    /// "LocalEquipmentComponent._items.Add FormId=1 Worn=1", as the game sets what it keeps in private storage.
    /// </summary>
    public void SetPlayerValue(Type component, string member, string[] args, string? reference = null)
    {
        var key = reference is null ? component.Name : $"{component.Name}@{Convert.ToUInt32(reference, 16):X}";
        var value = PlayerValues.TryGetValue(key, out var known) ? known : Activator.CreateInstance(component)!;
        Apply(value, member.Split('.'), args);
        PlayerValues[key] = value;
    }

    private static void Apply(object boxed, string[] path, string[] args)
    {
        var type = boxed.GetType();
        if (path.Length > 1 && type.GetField(path[0], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) is { } holder)
        {
            var inner = holder.GetValue(boxed)!;
            Apply(inner, path[1..], args);
            holder.SetValue(boxed, inner);
        }
        else if (type.GetField(path[0], BindingFlags.Public | BindingFlags.Instance) is { } info)
            info.SetValue(boxed, Parse(info.FieldType, args.Single()));
        else if (type.GetProperty(path[0], BindingFlags.Public | BindingFlags.Instance) is { CanWrite: true } property)
            property.SetValue(boxed, Parse(property.PropertyType, args.Single()));
        else if (type.GetMethods().Where(m => m.Name == path[0]).OrderBy(m => m.GetParameters().Length != args.Length).FirstOrDefault() is { } method)
        {
            // One plain value per parameter, or the one item a list takes built from its Field=value pairs.
            var parameters = method.GetParameters();
            method.Invoke(boxed, parameters.Length == 1 && args.All(a => a.Contains('='))
                ? [Build(parameters[0].ParameterType, args)]
                : [.. parameters.Select((p, i) => Parse(p.ParameterType, args[i]))]);
        }
        else
            throw new ArgumentException($"{type.Name} has no field {path[0]}");
    }

    /// <summary>
    /// A value of <paramref name="type"/> from Field=value pairs, a field of a field as Field.Inner=value,
    /// an inline byte buffer from text; a primitive value from one bare value.
    /// </summary>
    public static object Build(Type type, string[] pairs)
    {
        if (type.IsPrimitive)
            return Parse(type, pairs.Single());
        var value = Activator.CreateInstance(type)!;
        foreach (var pair in pairs.Select(p => p.Split('=', 2)))
            SetField(value, pair[0].Split('.'), pair[1]);
        return value;
    }

    private static unsafe void SetField(object boxed, string[] path, string text)
    {
        // An item of inline-array storage is named by its index, e.g. Variables[1].Value=2.5.
        var name = path[0].Split('[', ']');
        var field = boxed.GetType().GetField(name[0]) ?? throw new ArgumentException($"{boxed.GetType().Name} has no field {path[0]}");
        if (name.Length > 1)
        {
            var array = field.GetValue(boxed)!;
            var item = array.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)[0].FieldType;
            fixed (byte* buffer = new byte[SizeOf(array.GetType())])
            {
                Write((nint)buffer, array);
                var at = (nint)buffer + int.Parse(name[1]) * SizeOf(item);
                var value = Read(at, item);
                if (path.Length > 1)
                    SetField(value, path[1..], text);
                Write(at, path.Length > 1 ? value : Parse(item, text));
                field.SetValue(boxed, Read((nint)buffer, array.GetType()));
            }
        }
        else if (path.Length > 1)
        {
            var inner = field.GetValue(boxed)!;
            SetField(inner, path[1..], text);
            field.SetValue(boxed, inner);
        }
        else if (field.GetCustomAttribute<System.Runtime.CompilerServices.FixedBufferAttribute>() is not null)
        {
            var bytes = new byte[Marshal.SizeOf(field.FieldType)];
            Encoding.UTF8.GetBytes(text).CopyTo(bytes, 0);
            fixed (byte* buffer = bytes)
                field.SetValue(boxed, Read((nint)buffer, field.FieldType));
        }
        else
        {
            field.SetValue(boxed, Parse(field.FieldType, text));
        }
    }

    public static object Parse(Type type, string text)
    {
        if (type == typeof(System.Numerics.Vector3))
        {
            var parts = text.Split(',').Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            return new System.Numerics.Vector3(parts[0], parts[1], parts[2]);
        }

        if (type == typeof(bool))
        {
            return bool.Parse(text);
        }

        // The text itself, for a struct that wraps it, such as an inline string or an area's id.
        if (type == typeof(string))
        {
            return text;
        }

        if (type.IsEnum)
        {
            return Enum.Parse(type, text);
        }

        var parse = type.GetMethod("Parse", [typeof(string), typeof(IFormatProvider)]);
        if (parse is not null)
        {
            return parse.Invoke(null, [text, CultureInfo.InvariantCulture])!;
        }

        // A struct wrapping one value, such as an id or an inline string, is built from that value.
        var constructor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 1)
                          ?? throw new ArgumentException($"cannot set a {type.Name}");
        return constructor.Invoke([Parse(constructor.GetParameters()[0].ParameterType, text)]);
    }

    private static string Format(Type type, object? value) =>
        value is nint text && text != 0 && type == typeof(char*) ? $"\"{Marshal.PtrToStringUni(text)}\"" :
        value is nint pointer && pointer != 0 && type.IsPointer && type.GetElementType() is { IsValueType: true } element &&
        element != typeof(void) && element != typeof(byte) && element != typeof(char)
            ? $"&{FormatFields(Read(pointer, element))}"
            : value is nint address ? $"0x{address:X}" : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "null";

    /// <summary>A struct's public fields, e.g. "{ Hp=50, Magicka=10 }"; other values as themselves.</summary>
    public static string FormatFields(object value)
    {
        var type = value.GetType();
        // A struct that keeps its fields private shows its public properties instead; one with public fields
        // shows those properties too that are set as fields are, whose values it keeps privately, such as IsDead.
        var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => (f.Name, Value: f.GetValue(value))).ToArray();
        if (!type.IsPrimitive)
            fields = [.. fields, .. type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && (fields.Length == 0 || p.CanWrite)).Select(p => (p.Name, Value: p.GetValue(value)))];
        // A list held in place shows its items.
        if (type.GetProperty("Count")?.GetValue(value) is int count && type.GetProperty("Item", [typeof(int)]) is { PropertyType.IsByRef: false } item)
            return $"[{string.Join(", ", Enumerable.Range(0, count).Select(i => FormatFields(item.GetValue(value, [i])!)))}]";
        // One that shows nothing public shows its own fields.
        if (fields.Length == 0 && !type.IsPrimitive && !type.IsEnum)
            fields = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Select(f => (f.Name, Value: f.GetValue(value))).ToArray();
        if (type.IsPrimitive || type.IsEnum || fields.Length == 0 || type.GetMethod("ToString", Type.EmptyTypes)!.DeclaringType == type)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }

        var text = new StringBuilder("{ ");
        text.AppendJoin(", ", fields.Select(f => $"{f.Name}={FormatFields(f.Value!)}"));
        return text.Append(" }").ToString();
    }
}
