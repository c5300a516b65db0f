using BraviLor.Api.Idents;

namespace BraviLor.Relay.Common.Oblivion;

/// <summary>
/// How the game's cells are numbered as cell ids within an area. An exterior cell is its grid
/// coordinates, each held in 24 bits; all interiors of an area are one cell id, since the area
/// itself tells interiors apart. The top byte tells the two kinds apart, so neither is ever the
/// default id.
/// </summary>
public static class OblivionCellIds
{
    private const int KindShift = 56;
    private const ulong ExteriorKind = 1UL << KindShift;
    private const ulong InteriorKind = 2UL << KindShift;
    private const ulong CoordinateMask = 0xFFFFFF;

    public static CellId Interior { get; } = new(InteriorKind);

    public static CellId Exterior(int x, int y) =>
        new(ExteriorKind | ((ulong)x & CoordinateMask) << 24 | ((ulong)y & CoordinateMask));
}
