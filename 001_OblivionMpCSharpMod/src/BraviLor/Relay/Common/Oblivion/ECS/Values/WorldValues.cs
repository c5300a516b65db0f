using System.Runtime.InteropServices;

namespace BraviLor.Relay.Common.Oblivion.ECS.Values;

/// <summary>A quest and the stage it reached.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct QuestStage
{
    public FormId Quest;
    public ushort Stage;
}

/// <summary>A global variable and its value.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct GlobalValue
{
    public FormId Global;
    public float Value;
}
