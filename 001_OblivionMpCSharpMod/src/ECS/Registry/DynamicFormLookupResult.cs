namespace OblivionMpCSharpMod.ECS.Registry;

/// <summary>
/// What <see cref="DynamicFormRegistry.TryGetLocalFormId"/> found for a networked form.
/// </summary>
internal enum DynamicFormLookupResult
{
    /// <summary>The local form id is known and can be used.</summary>
    Materialized,

    /// <summary>The form entity exists but the game has not created the form here yet.</summary>
    Materializing,

    /// <summary>No form entity has this network id here.</summary>
    FormEntityNotFound,
}
