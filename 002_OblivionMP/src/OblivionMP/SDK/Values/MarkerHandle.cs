using System;
using System.Runtime.InteropServices;

namespace OblivionMP.SDK.Values;

/// <summary>
/// Identifies an overhead world marker.
/// <see cref="None"/> is the non-marker sentinel with value <c>0</c>.
/// </summary>
[StructLayout(LayoutKind.Auto)]
public readonly struct MarkerHandle : IEquatable<MarkerHandle>
{
    /// <summary>
    /// Initializes a handle from its raw value.
    /// </summary>
    /// <param name="value">The raw handle value; <c>0</c> representing <see cref="None"/>.</param>
    public MarkerHandle(ulong value)
    {
        // Any ulong is accepted; only 0 is treated specially, as the None sentinel.
        Value = value;
    }

    /// <summary>
    /// The raw handle value.
    /// </summary>
    public ulong Value { get; }

    /// <summary>
    /// The non-marker sentinel.
    /// </summary>
    public static MarkerHandle None => new(0);

    /// <summary>
    /// Whether this is the <see cref="None"/> sentinel.
    /// </summary>
    public bool IsNone => Value == 0;

    /// <summary>
    /// Equality and hashing use only the raw value, so any two handles with value 0 are equal to
    /// None.
    /// </summary>
    public bool Equals(MarkerHandle other) => Value == other.Value;

    public override bool Equals(object? obj) => obj is MarkerHandle other && Equals(other);

    public override int GetHashCode() => Value.GetHashCode();

    /// <summary>
    /// The operators defer to Equals so that == and Equals always agree.
    /// </summary>
    public static bool operator ==(MarkerHandle left, MarkerHandle right) => left.Equals(right);

    public static bool operator !=(MarkerHandle left, MarkerHandle right) => !left.Equals(right);
}
