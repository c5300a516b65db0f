using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// An actor's health, magicka and fatigue, and whether it is dead.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct VitalsComponent : INetworkedComponent
{
    /// <summary>The mapped fields a mod may set through the API, by their index in this struct.</summary>
    public static class Fields
    {
        public const int Hp = 0;
        public const int HpBase = 1;
        public const int Magicka = 2;
        public const int Fatigue = 3;
    }

    public float Hp;

    /// <summary>Health before effects, the actor's maximum.</summary>
    public float HpBase;
    public float Magicka;
    public float Fatigue;

    /// <summary>A byte rather than a bool so the layout the game reads is one plain byte.</summary>
    private byte _isDead;

    public bool IsDead
    {
        readonly get => _isDead != 0;
        set => _isDead = value ? (byte)1 : (byte)0;
    }
}
