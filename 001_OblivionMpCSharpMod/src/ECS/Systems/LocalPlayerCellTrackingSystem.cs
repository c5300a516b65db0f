using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.GameEvents;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.Client;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Values;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
///     Tracks the cell of the locally owned main character and requests the cells around it as the active cells:
///     the 3x3 exterior grid centred on it, or the single interior cell.
///     <para>
///         Does nothing outside gameplay or while an active cell request is pending. A request is only sent through
///         <see cref="IRelayClient.RequestSetActiveCells(IEnumerable{CellId})" /> when the computed cells differ from the
///         client's current active cells.
///     </para>
/// </summary>
internal class LocalPlayerCellTrackingSystem(
    OblivionMpEventBus eventBus,
    ClientOwnershipManager clientOwnershipManager,
    IRelayClient relayClient,
    ClientState state,
    ILogger logger
) : QuerySystem<MetadataComponent, ParentCellComponent, MainCharacterComponent>
{
    /// <summary>
    /// All interiors share one cell ID, so any two interiors count as the same active cell.
    /// </summary>
    private readonly CellId _interiorCellId = OblivionCellIds.Interior;
    private ParentCellKind _localKind;
    private int _localX;
    private int _localY;

    // One slot per active exterior cell of the 3x3 grid
    private readonly CellId[] _newExteriorActiveCells = new CellId[9];

    // And one slot for interiors
    private readonly CellId[] _newInteriorActiveCell = new CellId[1];

    /// <summary>
    /// Reflects the last completed scan. Returns false when no owned main character was found, or
    /// when its cell kind is unknown.
    /// </summary>
    public bool TryGetLocalPlayerCharacterCellId(out CellId cellId)
    {
        switch (_localKind)
        {
            case ParentCellKind.Exterior:
                cellId = OblivionCellIds.Exterior(_localX, _localY);
                return true;
            case ParentCellKind.Interior:
                cellId = _interiorCellId;
                return true;
            case ParentCellKind.None:
                cellId = default;
                return false;
            default:
                throw new ArgumentOutOfRangeException(nameof(_localKind), _localKind,
                    "Unhandled parent cell kind.");
        }
    }

    /// <summary>
    ///     True outside gameplay, while an active cell request is pending, or while no local main character is known.
    /// </summary>
    public bool ChangingCells
        => !eventBus.IsGameplayLevel || relayClient.RequestedActiveCells.HasValue || !HasMainCharacter;

    public bool HasMainCharacter { get; private set; }

    protected override void OnUpdate()
    {
        if (!eventBus.IsGameplayLevel)
        {
            return;
        }

        // While a request is pending, the cell and main character state from the last scan are
        // kept unchanged.
        if (relayClient.RequestedActiveCells.HasValue)
        {
            return;
        }

        var mainCharacterCount = 0;

        // Reset before scanning, so if no owned main character is found the kind stays Unknown and
        // no request is made.
        _localKind = ParentCellKind.None;

        Query.ForEachEntity((ref meta, ref parentCell, ref mainCharacter, entity) =>
        {
            if (!clientOwnershipManager.OwnsEntity(meta))
            {
                return;
            }

            mainCharacterCount++;

            _localKind = parentCell.Kind;
            _localX = parentCell.X;
            _localY = parentCell.Y;
        });

        HasMainCharacter = mainCharacterCount > 0;

        if (mainCharacterCount <= 0)
        {
            return;
        }

        // With several owned main characters, the last one visited wins. This is logged but not
        // treated as fatal.
        if (mainCharacterCount > 1)
        {
            logger.LogError($"Found {mainCharacterCount} main character entities, expected one.");
        }

        var activeCells = state.ActiveCells;
        CellId[] newActiveCells;
        switch (_localKind)
        {
            case ParentCellKind.Exterior:
                // Slot index is y*3+x, with offsets of -1, 0 and +1. For example, a player at
                // (5,7) fills slot 0 with (4,6) and slot 8 with (6,8).
                for (var x = 0; x < 3; x++)
                {
                    var worldX = _localX + (x - 1);
                    for (var y = 0; y < 3; y++)
                    {
                        _newExteriorActiveCells[(y * 3) + x] =
                            OblivionCellIds.Exterior(worldX, _localY + (y - 1));
                    }
                }

                newActiveCells = _newExteriorActiveCells;
                break;
            case ParentCellKind.Interior:
                _newInteriorActiveCell[0] = _interiorCellId;
                newActiveCells = _newInteriorActiveCell;
                break;
            case ParentCellKind.None:
                return;
            default:
                throw new ArgumentOutOfRangeException(nameof(_localKind), _localKind,
                    "Unhandled parent cell kind.");
        }

        // A request is sent only if the counts differ or some needed cell is missing, so the same
        // set in a different order sends nothing. The arrays are reused, so the request holds the
        // field array itself.
        var changingActiveCells = activeCells.Count != newActiveCells.Length;
        for (var i = 0; !changingActiveCells && i < newActiveCells.Length; i++)
        {
            changingActiveCells = !activeCells.Contains(newActiveCells[i]);
        }

        if (changingActiveCells)
        {
            relayClient.RequestSetActiveCells(newActiveCells);
        }
    }

    /// <summary>
    ///     Answers whether a reference in the given cell lies within the local character's active cells, as tracked by
    ///     <see cref="_localKind" /> this frame: for exteriors the 3x3 grid around the character, for interiors any interior
    ///     while the character is in one.
    /// </summary>
    public bool IsInActiveCell(ParentCellKind kind, int x, int y)
    {
        switch (kind)
        {
            case ParentCellKind.Exterior:
                // This matches the 3x3 grid built in OnUpdate, computed from offsets so no set
                // lookup is needed.
                return _localKind is ParentCellKind.Exterior && IsCellActive(x, y);
            case ParentCellKind.Interior:
                return _localKind is ParentCellKind.Interior;
            case ParentCellKind.None:
                return false;
            default:
                throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unhandled parent cell kind.");
        }
    }

    private bool IsCellActive(int x, int y)
        => Math.Abs(x - _localX) <= 1 && Math.Abs(y - _localY) <= 1;
}
