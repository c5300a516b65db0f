using System.Numerics;
using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// Where a reference stands and which way it faces. The game keeps only the yaw for actors and
/// placed items, so the rotation is one angle, in degrees.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct TransformComponent : INetworkedComponent
{
    /// <summary>The mapped fields a mod may set through the API, by their index in this struct.</summary>
    public static class Fields
    {
        public const int Position = 0;
        public const int Rotation = 1;
    }

    public Vector3 Position;
    public float Rotation;

    /// <summary>
    /// The sender's clock when the sample was taken, so interpolation can place it in time; a new
    /// stamp marks a new sample.
    /// </summary>
    public uint SampleTime;

    /// <summary>
    /// Nonzero while a position or rotation set through the API waits to be applied to the game
    /// object, which then moves there instead of reporting its own place.
    /// </summary>
    public byte ApiFlag;

    /// <summary>
    /// The game object's own place counts again, once the API's has been handed to it.
    /// </summary>
    public void ClearApiFlag() => ApiFlag = 0;
}
