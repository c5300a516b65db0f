// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using System.Reflection;
using Microsoft.Extensions.Logging;

namespace BraviLor.Api.Multiplayer.Interop;

/// <summary>
/// Tells whether a type has the same bytes in managed and native memory, so the game can read it
/// through a pointer without marshalling.
/// </summary>
public static class BlittableHelper
{
    /// <summary>When <paramref name="logger"/> is given, the first field that is not blittable is logged.</summary>
    public static bool IsBlittable(Type type, ILogger? logger)
    {
        if (type.IsEnum)
            return IsBlittable(Enum.GetUnderlyingType(type), logger);
        // bool and char change size or encoding when marshalled; pointers of any kind keep theirs.
        if (type == typeof(bool) || type == typeof(char))
            return false;
        if (type.IsPrimitive || type.IsPointer || type.IsFunctionPointer || type.IsUnmanagedFunctionPointer)
            return true;
        // Reference types, and structs whose field order the runtime may choose, are not.
        if (!type.IsValueType || type.IsAutoLayout)
            return false;

        foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (!IsBlittable(field.FieldType, logger))
            {
                logger?.LogWarning("{Type}.{Field} of type {FieldType} is not blittable",
                    type.FullName, field.Name, field.FieldType.FullName);
                return false;
            }
        }

        return true;
    }
}
