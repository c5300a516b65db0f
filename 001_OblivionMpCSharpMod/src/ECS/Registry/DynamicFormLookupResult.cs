namespace OblivionMpCSharpMod.ECS.Registry;

/// <summary>
/// What <see cref="DynamicFormRegistry.TryGetLocalFormId"/> found for a networked form. The mod
/// and the SDK name the same three outcomes differently, so each has two names of one value.
/// </summary>
internal enum DynamicFormLookupResult
{
    /// <summary>The local form id is known and can be used.</summary>
    Materialized,
    Found = Materialized,

    /// <summary>The form entity exists but the game has not created the form here yet.</summary>
    Materializing,
    Pending = Materializing,

    /// <summary>No form entity has this network id here.</summary>
    FormEntityNotFound,
    Missing = FormEntityNotFound,
}
