/*
 * Tests that the culture name the game passes as a native UTF-16 string selects the culture of the
 * built-in texts. An invalid name keeps the previous culture, and a blank name resets it to none.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using OblivionMpCSharpMod.Resources;

namespace OblivionMpCSharpMod.Tests.Resources;

public class CultureInteropTests
{
    private static void SetCulture(string culture)
    {
        // The unmanaged copy is freed in finally, even if the native entry throws.
        var ptr = Marshal.StringToHGlobalUni(culture);
        try
        {
            CultureInterop.SetCultureNative(ptr);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
    }

    [Fact]
    public void The_game_culture_selects_the_texts_and_an_empty_one_restores_the_default()
    {
        SetCulture("de-DE");
        Assert.Equal(new CultureInfo("de-DE"), BuiltinTexts.Culture);
        Assert.Equal("You died", BuiltinTexts.YouDied);
        Assert.Equal("Press R to be reborn.", string.Format(BuiltinTexts.PressToRebirth, "R"));

        SetCulture("not a culture \u0001");
        // The invalid name is ignored, so de-DE stays in effect.
        Assert.Equal(new CultureInfo("de-DE"), BuiltinTexts.Culture);

        // A name of only whitespace counts as empty and clears the culture.
        SetCulture(" ");
        Assert.Null(BuiltinTexts.Culture);
        Assert.Equal("Someone else is picking this lock.", BuiltinTexts.LockpickSomeoneElse);
    }
}
