using Friflo.Engine.ECS;
using OblivionMpCSharpMod.GameEvents;
using OblivionMpCSharpMod.Input;
using OblivionMpCSharpMod.Resources;
using OblivionMpCSharpMod.State;
using BraviLor.Api.DI;
using BraviLor.Api.Idents;
using BraviLor.Api.Mapping.Events;
using BraviLor.Api.Mapping.Tags;
using BraviLor.Api.Multiplayer.ECS.Systems;
using BraviLor.Api.Multiplayer.Protocol;
using BraviLor.SDK.Client.Relay.State;

namespace OblivionMpCSharpMod.UI;

/// <summary>
/// On death of the local player, shows a death message on the game message widget with a prompt below it
/// to press [R] to rebirth, leaving the third line empty. Pressing R hides the prompt and sends a mapped
/// <see cref="CharacterRebirthEvent"/>. The prompt also hides on entering a gameplay level and on disconnect.
/// </summary>
internal sealed class RebirthPromptCoordinator(
    ClientState clientState,
    OblivionMpEventBus eventBus,
    OblivionMpEntityActorState entityActorState,
    IMappedEventManager eventManager,
    OblivionInputHandler input,
    ReceiveSystem receiveSystem,
    GameMessageWidget gameMessageWidget
) : IHostedService, IDisposable
{
    private const Key RebirthKey = Key.R;

    private KeyBind? _bind;
    private bool _showing;

    public void OnScopeStart()
    {
        clientState.OnDisconnected += OnDisconnected;
        eventBus.OnBeginPlayGameplayLevel += OnBeginPlayGameplayLevel;
        eventManager.RegisterEcsEventHandler<CharacterDiedEvent, RebirthPromptCoordinator>(
            static (@event, self) => self.OnCharacterDied(@event.Actor), this);
        _bind = input.RegisterKeydownEvent(
            RebirthKey,
            ModifierKeys.None,
            KeySource.Polled,
            _ => receiveSystem.Scheduler.Schedule(static (_, self) => self.Rebirth(), this));
    }

    public void Dispose()
    {
        clientState.OnDisconnected -= OnDisconnected;
        eventBus.OnBeginPlayGameplayLevel -= OnBeginPlayGameplayLevel;
        // The key bind may be null if OnScopeStart never ran.
        _bind?.Dispose();
    }

    private void OnCharacterDied(nint actor)
    {
        // Deaths of other actors, or a zero actor, are ignored so the prompt appears only for the
        // local pawn.
        if (actor == nint.Zero || actor != entityActorState.GetLocalPlayerPawn())
        {
            return;
        }

        gameMessageWidget.SetMainText(BuiltinTexts.YouDied);
        // The key name is formatted into the prompt text, so changing RebirthKey updates the
        // message too.
        gameMessageWidget.SetSecondText(string.Format(BuiltinTexts.PressToRebirth, RebirthKey));
        // The third line is cleared so text from an earlier message does not remain under the
        // prompt.
        gameMessageWidget.SetThirdText("");
        gameMessageWidget.SetVisibility(true);
        _showing = true;
    }

    private void Rebirth()
    {
        // A press while no prompt is showing does nothing, so R outside death sends no event.
        if (!_showing)
        {
            return;
        }

        // Hiding first means a second press is ignored.
        Hide();
        // The event carries whichever pawn is local at the moment of the press.
        var rebirthEvent = new CharacterRebirthEvent(entityActorState.GetLocalPlayerPawn());
        eventManager.InvokeInGameIfApplicable(ref rebirthEvent, default(EmptyContext));
    }

    private void OnBeginPlayGameplayLevel(AreaId area)
    {
        Hide();
    }

    private void OnDisconnected(PlayerId playerId, Entity? playerEntity, DisconnectedReason reason)
    {
        Hide();
    }

    private void Hide()
    {
        // Hide is idempotent; the widget is only told to hide while the prompt is showing.
        if (!_showing)
        {
            return;
        }

        _showing = false;
        gameMessageWidget.SetVisibility(false);
    }
}
