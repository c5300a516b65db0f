using System.Numerics;
using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Components;

namespace BraviLor.Relay.Common.Oblivion.ECS.Components;

/// <summary>
/// The inputs of an actor's locomotion animation, sampled on the owning client and blended on the
/// others so a remote actor moves the way its owner saw it. Angles are in degrees.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct AnimationMovementComponent : INetworkedComponent
{
    public float ActorRotation;
    public float ControlRotation;
    public Vector2 DirectionalAxis;
    public float DirectionalAxisLength;
    public Vector3 ControlInputVector;
    public Vector3 LastControlInputVector;
    public float TurnInPlaceAngleThreshold;
    public float ActorForwardPoseOffset;
    public Vector3 LookAtPoint;
    public float YawRotationDelta;
    public float RotationRate;
    public float AnalogInputModifier;
    public Vector3 Velocity;
    public Vector3 Acceleration;
    public float CurrentOrientationAngle;
    public float StartPoseAlpha;
    public float LeanPoseAlpha;
    public float LeanVertical;
    public float LeanHorizontal;
    public float UpperBodyAngle;
    public float HorizontalSpeed;
    public float VerticalSpeed;
    public float StrideScale;
    public float ClampedAxis;
    public float MinMaxForwardAngle;
    public float MinMaxBackwardAngle;
    public float CombatLeanVertical;
    public float CombatLeanHorizontal;
    public Vector3 StrideDirection;
    public float StandingLocomotionPlayRate;
    public float StandingLocomotionSpeed;
    public float SneakingLocomotionPlayRate;
    public float SneakingLocomotionSpeed;

    /// <summary>The sender's clock when the sample was taken; a new stamp marks a new sample.</summary>
    public uint SampleTime;
}
