/*
 * Checks that the rebirth prompt appears only for the local player's death, and that pressing R
 * sends exactly one rebirth event to the game. Native game calls are replaced by unmanaged static
 * functions that record widget text, visibility and the R key callback in static fields. A
 * hand-made event manager raises death events and records what is sent to the game. The test wires
 * the receive system, actor state, widget and input handler into the coordinator, then drives it
 * by raising events, calling the captured key callback and updating the system root.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.Mapping.Events;
using BraviLor.Api.Multiplayer.ECS.Systems;
using BraviLor.SDK.Client.Relay.State;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging.Abstractions;
using OblivionMpCSharpMod.GameEvents;
using OblivionMpCSharpMod.Input;
using OblivionMpCSharpMod.Resources;
using OblivionMpCSharpMod.State;
using OblivionMpCSharpMod.UI;

namespace OblivionMpCSharpMod.Tests.UI;

public unsafe class RebirthPromptCoordinatorTests
{
    /// <summary>
    /// Pawn address that the stub reports as the local player, so only a death event carrying this
    /// value counts as the local player's.
    /// </summary>
    private const nint LocalPawn = 0x1000;

    /// <summary>
    /// Static because methods marked UnmanagedCallersOnly must be static and cannot reach instance
    /// state; these hold the widget's main, second and third lines in that order.
    /// </summary>
    private static readonly string[] Lines = ["", "", ""];
    private static int _visible;
    /// <summary>
    /// Address of the callback the input handler registers for R, as captured by BindKeydown.
    /// </summary>
    private static nint _pressR;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static nint GetLocalPlayerPawn(void* target) => LocalPawn;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void Unused() { }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void SetMainText(void* target, char* text) => Lines[0] = new string(text);

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void SetSecondText(void* target, char* text) => Lines[1] = new string(text);

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void SetThirdText(void* target, char* text) => Lines[2] = new string(text);

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void SetVisibility(void* target, int visible) => _visible = visible;

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void BindKeydown(void* target, Key key, ModifierKeys modifiers, KeySource source,
        delegate* unmanaged[Cdecl]<byte> pressed)
    {
        // Only R's callback is kept, and bindings for any other key are ignored.
        if (key == Key.R)
            _pressR = (nint)pressed;
    }

    /// <summary>
    /// Answers 1 to every check, so the handler is never told that input is blocked.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static byte CanApplyInput(void* target) => 1;

    /// <summary>Events between the game and the world: raised here by hand, and recorded when sent to the game.</summary>
    private sealed class Events : IMappedEventManager
    {
        /// <summary>
        /// Handlers are stored as Delegate, and Raise selects those of type Action&lt;TEvent&gt;,
        /// so each handler sees only events of the type it registered for.
        /// </summary>
        private readonly List<Delegate> _handlers = [];
        public readonly List<object> SentToGame = [];

        public void Raise<TEvent>(TEvent @event) where TEvent : unmanaged
        {
            foreach (var handler in _handlers.OfType<Action<TEvent>>())
                handler(@event);
        }

        public void RegisterEcsEventHandler<TEvent>(Action<TEvent> handler) where TEvent : unmanaged
            => _handlers.Add(handler);

        public void RegisterEcsEventHandler<TEvent, TState>(Action<TEvent, TState> handler, TState state) where TEvent : unmanaged
            => _handlers.Add((Action<TEvent>)(@event => handler(@event, state)));

        /// <summary>
        /// Sending to the game only records the event, boxed, so the test can assert on what would
        /// have reached the game.
        /// </summary>
        public void InvokeInGameIfApplicable<TEvent, TContext>(ref TEvent @event, TContext context) where TEvent : unmanaged
            => SentToGame.Add(@event);

        public void InvokeInGameIfApplicable<TEvent>(TEvent @event) where TEvent : unmanaged
            => SentToGame.Add(@event);
    }

    [Fact]
    public void The_local_players_death_shows_the_prompt_and_R_rebirths_once()
    {
        // The receive system is added to the root so that root.Update runs it, which is where the
        // R press takes effect.
        var root = new SystemRoot(new EntityStore());
        var receive = new ReceiveSystem(NullLogger.Instance);
        root.Add(receive);
        var events = new Events();
        using var input = new OblivionInputHandler();

        var actorState = new OblivionMpEntityActorState(NullLogger.Instance);
        var actorBinding = new OblivionMpEntityActorState.NativeBinding();
        // Only the local pawn is asked for here; the other functions only have to be present.
        MemoryMarshal.Cast<OblivionMpEntityActorState.NativeBinding, nint>(new Span<OblivionMpEntityActorState.NativeBinding>(ref actorBinding))
            .Fill((nint)(delegate* unmanaged[Cdecl]<void>)&Unused);
        // Set after the fill so it replaces the no-op in this one slot.
        actorBinding.GetLocalPlayerPawn = &GetLocalPlayerPawn;
        actorState.BindNative(actorBinding);

        var widget = new GameMessageWidget();
        widget.BindNative(new()
        {
            Target = (void*)1, SetMainText = &SetMainText, SetSecondText = &SetSecondText,
            SetThirdText = &SetThirdText, SetVisibility = &SetVisibility,
        });

        var prompt = new RebirthPromptCoordinator(new ClientState(), new OblivionMpEventBus(), actorState, events,
            input, receive, widget);
        // _pressR is read only after both OnScopeStart and input.BindNative have run, once
        // BindKeydown has had the chance to record R's callback.
        prompt.OnScopeStart();
        input.BindNative(new() { Target = (void*)1, BindKeydown = &BindKeydown, CanApplyInput = &CanApplyInput });
        var pressR = (delegate* unmanaged[Cdecl]<byte>)_pressR;

        // Another actor's death, and R without a prompt, change nothing.
        events.Raise(new CharacterDiedEvent(0x2000));
        // R is pressed while no prompt is showing.
        pressR();
        root.Update(new UpdateTick(0.016f));
        Assert.Equal(0, _visible);
        Assert.Empty(events.SentToGame);

        events.Raise(new CharacterDiedEvent(LocalPawn));
        // The whole array is compared, so the third line must also have been set to empty.
        Assert.Equal([BuiltinTexts.YouDied, string.Format(BuiltinTexts.PressToRebirth, Key.R), ""], Lines);
        Assert.Equal(1, _visible);

        // The press is handled in the world's update: the prompt hides and the rebirth goes to the game.
        pressR();
        // Two presses before a single update; Assert.Single below shows that they yield only one
        // rebirth.
        pressR();
        root.Update(new UpdateTick(0.016f));
        Assert.Equal(0, _visible);
        Assert.Equal(LocalPawn, Assert.IsType<CharacterRebirthEvent>(Assert.Single(events.SentToGame)).Actor);

        prompt.Dispose();
    }
}
