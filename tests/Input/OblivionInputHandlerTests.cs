/*
 * Drives OblivionInputHandler against fake native callbacks: BindKeydown records each key
 * combination the handler hands to the game along with its function pointer, and Press calls that
 * pointer as the game would. The test shows that a handler registered before BindNative still
 * reaches the game, and that two handlers on one combination share one native bind. The press
 * result is 1 while a handler remains and 0 once all are disposed.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using OblivionMpCSharpMod.Input;

namespace OblivionMpCSharpMod.Tests.Input;

public unsafe class OblivionInputHandlerTests
{
    /// <summary>What the game was told: each combination with the function it calls on key down.</summary>
    private static readonly List<(Key Key, ModifierKeys Modifiers, nint Pressed)> Bound = [];

    /// <summary>
    /// The attribute lets the test take this method's address with &amp; and store it in the native
    /// table that the handler calls through.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static void BindKeydown(void* target, Key key, ModifierKeys modifiers, KeySource source,
        delegate* unmanaged[Cdecl]<byte> pressed) => Bound.Add((key, modifiers, (nint)pressed));

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static byte CanApplyInput(void* target) => 1;

    /// <summary>
    /// Single throws if the combination was bound twice, so every press also checks that duplicate
    /// registrations were merged.
    /// </summary>
    private static byte Press(Key key, ModifierKeys modifiers)
        => ((delegate* unmanaged[Cdecl]<byte>)Bound.Single(b => b.Key == key && b.Modifiers == modifiers).Pressed)();

    [Fact]
    public void A_press_reaches_the_binds_of_its_combination_until_they_are_disposed()
    {
        using var input = new OblivionInputHandler();
        var pressed = new List<string>();
        var first = input.RegisterKeydownEvent(Key.R, ModifierKeys.None, KeySource.Polled, _ => pressed.Add("first"));
        // Neither fake callback dereferences Target, so any non-null pointer will do.
        input.BindNative(new() { Target = (void*)1, BindKeydown = &BindKeydown, CanApplyInput = &CanApplyInput });
        var second = input.RegisterKeydownEvent(Key.R, ModifierKeys.None, KeySource.Polled, _ => pressed.Add("second"));
        input.RegisterKeydownEvent(Key.F5, ModifierKeys.Control | ModifierKeys.Shift, KeySource.GameAndUi, _ => pressed.Add("reload"));

        Assert.Equal([(Key.R, ModifierKeys.None), (Key.F5, ModifierKeys.Control | ModifierKeys.Shift)],
            Bound.Select(b => (b.Key, b.Modifiers)));
        Assert.True(input.CanApplyInput());

        Assert.Equal(1, Press(Key.R, ModifierKeys.None));
        Assert.Equal(["first", "second"], pressed);

        first.Dispose();
        pressed.Clear();
        Assert.Equal(1, Press(Key.R, ModifierKeys.None));
        Assert.Equal(["second"], pressed);

        second.Dispose();
        pressed.Clear();
        // The native pointer can still be called after both disposals, and it then reports 0.
        Assert.Equal(0, Press(Key.R, ModifierKeys.None));
        Assert.Empty(pressed);
        Assert.False(second.IsBound);
    }
}
