using OblivionMpCSharpMod;
using OblivionMpCSharpMod.GameEvents;
using OblivionMpCSharpMod.Logging;
using BraviLor.Api.Mapping.Tags;
using BraviLor.Api.Multiplayer.ECS.Systems;
using OblivionMP.SDK.Archetypes.Mixins;
using OblivionMP.SDK.Common.Archetypes;

namespace OblivionMP.SDK.Archetypes.Extensions;

/// <summary>
/// The local-player guard compares pawn pointers, so a character whose pawn is not mapped yet can
/// fail the check and be refused.
/// </summary>
public static class MainCharacterExtensions
{
    /// <summary>
    /// Resurrects the local player through the game's own rebirth on the
    /// game thread. Refuses when called on a remote character.
    /// </summary>
    /// <param name="main">The <see cref="MainCharacter"/> view of the local player.</param>
    public static void ResurrectLocalPlayer(this MainCharacter main)
    {
        // The pawn is read here on the caller's thread only to gate the call. It is read again
        // later, inside the scheduled action.
        var localPawn = DI.Instance.EntityActorState.GetLocalPlayerPawn();
        if (main.Pawn != localPawn)
        {
            Logging.LogWarning("ResurrectLocalPlayer is local-player only and was called on a remote character. Ignoring.");
            return;
        }

        // The rebirth event runs through the ReceiveSystem scheduler rather than right away, which
        // keeps it on the thread that scheduler runs.
        DI.Instance.Resolve<ReceiveSystem>().Scheduler.Schedule((_) =>
        {
            // Reread when the action runs, not captured from the check above, so the event goes to
            // whatever pawn is local at that time.
            var pawn = DI.Instance.EntityActorState.GetLocalPlayerPawn();
            var rebirth = new CharacterRebirthEvent(pawn);
            DI.Instance.MappedEventManager.InvokeInGameIfApplicable(ref rebirth, default(EmptyContext));
        });
    }

    /// <summary>
    /// Opens the character creator on the <c>Appearance</c> page.
    /// Local-player only; refusing on a remote mirrors
    /// <see cref="ResurrectLocalPlayer(MainCharacter)"/>.
    /// </summary>
    /// <param name="main">The <see cref="MainCharacter"/> view of the local player.</param>
    public static void OpenCharacterCreator(this MainCharacter main)
    {
        OpenLocalMenu(main, CharacterMenu.CharacterCreator, nameof(OpenCharacterCreator));
    }

    /// <summary>
    /// Opens the character creator on the <c>Class</c> page.
    /// Local-player only; refusing on a remote mirrors
    /// <see cref="ResurrectLocalPlayer(MainCharacter)"/>.
    /// </summary>
    /// <param name="main">The <see cref="MainCharacter"/> view of the local player.</param>
    public static void OpenClassMenu(this MainCharacter main)
    {
        OpenLocalMenu(main, CharacterMenu.ClassMenu, nameof(OpenClassMenu));
    }

    /// <summary>
    /// Opens the character creator on the <c>BirthSign</c> page.
    /// Local-player only; refusing on a remote mirrors
    /// <see cref="ResurrectLocalPlayer(MainCharacter)"/>.
    /// </summary>
    /// <param name="main">The <see cref="MainCharacter"/> view of the local player.</param>
    public static void OpenBirthSignMenu(this MainCharacter main)
    {
        OpenLocalMenu(main, CharacterMenu.BirthSignMenu, nameof(OpenBirthSignMenu));
    }

    /// <summary>
    /// Shared guard for the three menu openers. The caller name goes only into the warning, so each
    /// refusal names the public method.
    /// </summary>
    static void OpenLocalMenu(MainCharacter main, CharacterMenu menu, string caller)
    {
        var localPawn = DI.Instance.EntityActorState.GetLocalPlayerPawn();
        if (main.Pawn != localPawn)
        {
            Logging.LogWarning(
                "{Method} is local-player only and was called on a remote character. Ignoring.",
                caller);
            return;
        }

        // Opens the page directly with no scheduling, unlike ResurrectLocalPlayer.
        DI.Instance.CharacterCreatorControl.Open(menu);
    }
}
