namespace BraviLor.Relay.Common.Oblivion.ECS.Values;

/// <summary>
/// What kind of cell a reference stands in.
/// </summary>
public enum ParentCellKind : byte
{
    /// <summary>No cell known, the reference is in none yet.</summary>
    None = 0,

    /// <summary>A worldspace's exterior cell, named by its grid coordinates.</summary>
    Exterior = 1,

    /// <summary>An interior cell; interiors have no coordinates.</summary>
    Interior = 2,
}
