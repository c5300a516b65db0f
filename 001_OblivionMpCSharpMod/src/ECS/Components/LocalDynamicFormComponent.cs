using System.Runtime.InteropServices;
using Friflo.Engine.ECS;

namespace OblivionMpCSharpMod.ECS.Components;

/// <summary>
/// The form id this client's game gave a networked dynamic form (a potion, spell or enchanted
/// item made at run time). Each game numbers such forms itself; 0 means not materialized here yet.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct LocalDynamicFormComponent(uint formId) : IComponent
{
    public uint FormId = formId;

    /// <summary>
    /// A byte rather than a bool so the layout the game reads is one plain byte.
    /// </summary>
    private byte _isMaterializationInProgress;

    /// <summary>
    /// Set while the game is creating the form, so it is not asked to create it twice.
    /// </summary>
    public bool IsMaterializationInProgress
    {
        readonly get => _isMaterializationInProgress != 0;
        set => _isMaterializationInProgress = value ? (byte)1 : (byte)0;
    }
}
