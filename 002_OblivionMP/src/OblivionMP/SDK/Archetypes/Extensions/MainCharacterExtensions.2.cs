using OblivionMp.Sdk.Archetypes.Mixins;
using OblivionMp.Sdk.Common.Archetypes;
using OblivionMpCSharpMod;
using OblivionMpCSharpMod.Logging;
using BraviLor.Api.Mapping.Tags;

namespace OblivionMp.Sdk.Archetypes.Extensions;

/// <summary>
/// Extension methods on MainCharacter that act only when the character is the local player's pawn;
/// calls on remote characters log a warning and return.
/// </summary>
public static class MainCharacterExtensions
{
    /// <summary>
    /// Resurrect the local player pawn in-process.
    /// </summary>
    public static void ResurrectLocalPlayer(this MainCharacter main)
    {
        nint localPawn = DI.Instance.EntityActorState.GetLocalPlayerPawn();
        if (main.Pawn != localPawn)
        {
            Logging.LogWarning("ResurrectLocalPlayer is local-player only and was called on a remote character. Ignoring.");
            return;
        }

        // The rebirth event is not raised here but queued on the receive system's scheduler, so it
        // runs on that system's turn rather than on the caller's thread.
        DI.Instance.Resolve<BraviLor.Api.Multiplayer.ECS.Systems.ReceiveSystem>().Scheduler.Schedule(_ =>
        {
            // The pawn is read again inside the scheduled callback instead of reusing localPawn,
            // so the event targets the local pawn at the time the callback runs.
            nint pawn = DI.Instance.EntityActorState.GetLocalPlayerPawn();
            var rebirth = new GameEvents.CharacterRebirthEvent(pawn);
            DI.Instance.MappedEventManager.InvokeInGameIfApplicable(ref rebirth, default(EmptyContext));
        });
    }

    /// <summary>
    /// Shared guard for the menu openers; caller is only used to name the public method in the
    /// warning.
    /// </summary>
    private static void OpenLocalMenu(MainCharacter main, CharacterMenu menu, string caller)
    {
        if (main.Pawn != DI.Instance.EntityActorState.GetLocalPlayerPawn())
        {
            Logging.LogWarning("{Method} is local-player only and was called on a remote character. Ignoring.", caller);
            return;
        }
        DI.Instance.CharacterCreatorControl.Open(menu);
    }

    public static void OpenCharacterCreator(this MainCharacter main) => OpenLocalMenu(main, CharacterMenu.CharacterCreator, nameof(OpenCharacterCreator));
    public static void OpenClassMenu(this MainCharacter main) => OpenLocalMenu(main, CharacterMenu.ClassMenu, nameof(OpenClassMenu));
    public static void OpenBirthSignMenu(this MainCharacter main) => OpenLocalMenu(main, CharacterMenu.BirthSignMenu, nameof(OpenBirthSignMenu));
}
