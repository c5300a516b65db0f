/*
 * Tests that a disconnect banner coordinator shows a reason text when the client disconnects and
 * hides it when the client connects. It stops reacting once disposed. Two stubs record the
 * widget's last text and visibility, and OnScopeStart must run before the state changes it reacts
 * to.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviLor.Api.Idents;
using BraviLor.Api.Multiplayer.Protocol;
using BraviLor.SDK.Client.Relay.State;
using Friflo.Engine.ECS;
using Microsoft.Extensions.Logging.Abstractions;
using OblivionMpCSharpMod.Resources;
using OblivionMpCSharpMod.UI;

namespace OblivionMpCSharpMod.Tests.UI;

public unsafe class DisconnectBannerCoordinatorTests
{
    private static string? _text;
    private static int _visible;

    /// <summary>Stands for the game's info message: it keeps what it was last told.</summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void SetText(void* target, char* text) => _text = new string(text);

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void SetVisibility(void* target, int visible) => _visible = visible;

    [Fact]
    public void A_disconnect_shows_the_reason_text_and_a_connect_hides_it()
    {
        var clientState = new ClientState();
        var widget = new InfoMessageWidget();
        widget.BindNative(new() { Target = (void*)1, SetText = &SetText, SetVisibility = &SetVisibility });
        var banner = new DisconnectBannerCoordinator(clientState, widget, NullLogger<DisconnectBannerCoordinator>.Instance);
        banner.OnScopeStart();
        var player = new EntityStore().CreateEntity();

        clientState.SetConnected(new PlayerId(1), player);
        // A disconnect shows its reason text and makes the banner visible.
        clientState.SetDisconnected(DisconnectedReason.Kicked);
        Assert.Equal((BuiltinTexts.Kicked, 1), (_text, _visible));

        // Protocol, mods and timeout mismatches share the generic text.
        clientState.SetDisconnected(DisconnectedReason.Timeout);
        Assert.Equal(BuiltinTexts.Disconnected, _text);
        clientState.SetDisconnected(DisconnectedReason.ServerFull);
        Assert.Equal(BuiltinTexts.ServerFull, _text);

        clientState.SetConnected(new PlayerId(1), player);
        Assert.Equal(0, _visible);

        banner.Dispose();
        clientState.SetDisconnected(DisconnectedReason.Banned);
        // Visibility stays 0 from the last connect, which shows the disposed banner no longer
        // reacts.
        Assert.Equal(0, _visible);
    }
}
