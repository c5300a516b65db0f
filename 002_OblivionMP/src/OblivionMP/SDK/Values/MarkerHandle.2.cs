namespace OblivionMp.Sdk.Values;

/// <summary>
/// Identifies a marker created by <see cref="IMarkers.CreateMarker(Common.Archetypes.MainCharacter, string, MarkerColor)"/>
/// or its overloads. Obtain one from that method, then pass it to
/// <see cref="IMarkers.SetMarkerText(MarkerHandle, string, MarkerColor)"/> to update the marker or
/// <see cref="IMarkers.DestroyMarker(MarkerHandle)"/> to remove it. <see cref="None"/> and destroyed
/// handles are ignored.
/// </summary>
public readonly struct MarkerHandle : IEquatable<MarkerHandle>
{
    /// <summary>
    /// Zero is reserved for None. A native marker id is wrapped without any change.
    /// </summary>
    public MarkerHandle(ulong value) => Value = value;

    /// <summary>
    /// The unique id of the marker, unique within this process.
    /// </summary>
    public ulong Value { get; }

    /// <summary>
    /// A handle that refers to nothing; every marker method ignores it.
    /// </summary>
    public static MarkerHandle None => new(0);

    /// <summary>
    /// Whether this handle refers to nothing.
    /// </summary>
    public bool IsNone => Value == 0;

    /// <summary>
    /// Equality and hashing depend only on Value, so two handles with the same id are equal and can
    /// be used as dictionary or set keys.
    /// </summary>
    public bool Equals(MarkerHandle other) => Value == other.Value;

    public override bool Equals(object? obj) => obj is MarkerHandle handle && Equals(handle);

    public override int GetHashCode() => Value.GetHashCode();

    public static bool operator ==(MarkerHandle left, MarkerHandle right) => left.Equals(right);

    public static bool operator !=(MarkerHandle left, MarkerHandle right) => !left.Equals(right);
}
