namespace OblivionMpCSharpMod.ECS.Values;

/// <summary>
/// Anything with that value for the 4th byte is a runtime form id, not a normal one.
/// </summary>
internal static class DynamicFormId
{
    /// <summary>
    /// Mask and expected value are the same: the top byte must be all ones, e.g. 0xFF000A12 is
    /// dynamic, 0xFE000A12 is not.
    /// </summary>
    private const uint RuntimeModIndex = 0xFF000000;

    public static bool IsDynamic(uint formId) => (formId & RuntimeModIndex) == RuntimeModIndex;
}
