// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Friflo.Engine.ECS;

namespace BraviLor.SDK.Client.Relay.State;

/// <summary>
/// One component type as the relay carries it: by its full name, as the bytes it holds in memory
/// (components are unmanaged and sequential, so their bytes are their value), with its fields
/// described for the relay's console, which knows no types.
/// </summary>
internal abstract class ComponentCodec(Type type)
{
    public string Name { get; } = type.FullName!;

    public Type Type { get; } = type;

    public abstract int Size { get; }

    /// <summary>The component's bytes in place; false when the entity has none.</summary>
    public abstract bool TryGet(Entity entity, out ReadOnlySpan<byte> bytes);

    public abstract void Set(Entity entity, ReadOnlySpan<byte> bytes);

    /// <summary>Each leaf field by dotted path, with its offset, kind (its TypeCode; 0 = inline UTF-8 text) and length.</summary>
    public abstract List<(string Path, int Offset, byte Kind, int Length)> Fields();
}

internal sealed class ComponentCodec<T>() : ComponentCodec(typeof(T)) where T : struct, IComponent
{
    public override int Size => Unsafe.SizeOf<T>();

    public override bool TryGet(Entity entity, out ReadOnlySpan<byte> bytes)
    {
        var has = entity.HasComponent<T>();
        bytes = has ? MemoryMarshal.AsBytes(new ReadOnlySpan<T>(ref entity.GetComponent<T>())) : default;
        return has;
    }

    public override void Set(Entity entity, ReadOnlySpan<byte> bytes) => entity.Set(MemoryMarshal.Read<T>(bytes));

    public override List<(string Path, int Offset, byte Kind, int Length)> Fields()
    {
        var fields = new List<(string, int, byte, int)>();
        Flatten(typeof(T), "", [], fields);
        return fields;
    }

    /// <summary>
    /// Where a field lies is measured, not computed: the field is set to all ones in a default value
    /// and the bytes that changed are its place. A struct of one field stands for that field, so ids
    /// and inline strings read as the field holding them. Pointers and other fixed buffers are left out.
    /// Inline-array storage lists its first item by the storage's path and each other one by its index,
    /// e.g. Plugins._items[2].
    /// </summary>
    private static void Flatten(Type type, string path, List<FieldInfo> chain, List<(string, int, byte, int)> into)
    {
        var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        var start = into.Count;
        foreach (var field in fields)
        {
            var name = field.Name.StartsWith('<') ? field.Name[1..field.Name.IndexOf('>')] : field.Name;
            name = path == "" ? name : fields.Length == 1 ? path : $"{path}.{name}";
            chain.Add(field);
            if (field.GetCustomAttribute<FixedBufferAttribute>() is { } buffer)
            {
                if (buffer.ElementType == typeof(byte))
                {
                    chain.Add(field.FieldType.GetField("FixedElementField")!);
                    into.Add((name, Measure(chain, (byte)1).Offset, 0, buffer.Length));
                    chain.RemoveAt(chain.Count - 1);
                }
            }
            else if (Ones(field.FieldType) is { } ones)
            {
                var (offset, length) = Measure(chain, ones);
                into.Add((name, offset, (byte)Type.GetTypeCode(field.FieldType), length));
            }
            else if (field.FieldType.IsValueType)
            {
                Flatten(field.FieldType, name, chain, into);
            }
            chain.RemoveAt(chain.Count - 1);
        }

        // The items lie one after another, so each is the first moved along by the item's size.
        if (type.GetCustomAttribute<InlineArrayAttribute>() is { } array)
        {
            var size = (int)typeof(Unsafe).GetMethod(nameof(Unsafe.SizeOf))!.MakeGenericMethod(fields[0].FieldType).Invoke(null, null)!;
            var first = into.GetRange(start, into.Count - start);
            for (var i = 1; i < array.Length; i++)
                into.AddRange(first.Select(f => ($"{path}[{i}]{f.Item1[path.Length..]}", f.Item2 + i * size, f.Item3, f.Item4)));
        }
    }

    private static (int Offset, int Length) Measure(List<FieldInfo> chain, object value)
    {
        object boxed = default(T);
        SetAlong(boxed, chain, 0, value);
        var component = (T)boxed;
        var bytes = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(ref component));
        var first = bytes.IndexOfAnyExcept((byte)0);
        return (first, bytes.LastIndexOfAnyExcept((byte)0) - first + 1);
    }

    private static void SetAlong(object boxed, List<FieldInfo> chain, int index, object value)
    {
        if (index == chain.Count - 1)
        {
            chain[index].SetValue(boxed, value);
            return;
        }
        var inner = chain[index].GetValue(boxed)!;
        SetAlong(inner, chain, index + 1, value);
        chain[index].SetValue(boxed, inner);
    }

    /// <summary>A primitive or enum value with every bit set; null for any other type.</summary>
    private static object? Ones(Type type)
    {
        object? ones = Type.GetTypeCode(type) switch
        {
            TypeCode.Boolean => true,
            TypeCode.Char => char.MaxValue,
            TypeCode.SByte => (sbyte)-1,
            TypeCode.Byte => byte.MaxValue,
            TypeCode.Int16 => (short)-1,
            TypeCode.UInt16 => ushort.MaxValue,
            TypeCode.Int32 => -1,
            TypeCode.UInt32 => uint.MaxValue,
            TypeCode.Int64 => -1L,
            TypeCode.UInt64 => ulong.MaxValue,
            TypeCode.Single => BitConverter.Int32BitsToSingle(-1),
            TypeCode.Double => BitConverter.Int64BitsToDouble(-1),
            _ => null,
        };
        return ones != null && type.IsEnum ? Enum.ToObject(type, ones) : ones;
    }
}
