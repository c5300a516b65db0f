using OblivionMpCSharpMod.Resources;
using OblivionMpCSharpMod.Logging;
using System;
using System.Globalization;
using System.Runtime.InteropServices;

using static OblivionMpCSharpMod.Logging.Logging;

namespace OblivionMpCSharpMod.Resources;

internal static class CultureInterop
{
    public delegate void SetCultureNativeDelegate(nint culturePtr);

    public static void SetCultureNative(nint culturePtr)
    {
        try
        {
            var culture = Marshal.PtrToStringUni(culturePtr);
            if (string.IsNullOrWhiteSpace(culture))
            {
                BuiltinTexts.Culture = null;
                LogInformation("Culture cleared (using default).");
            }
            else
            {
                BuiltinTexts.Culture = new CultureInfo(culture);
                LogInformation("Culture set to {Culture}", culture);
            }
        }
        catch (Exception ex)
        {
            LogException(ex, "Failed to set culture");
        }
    }
}
