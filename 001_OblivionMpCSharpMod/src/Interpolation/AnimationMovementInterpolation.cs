/*
 * Blends animation-movement state between two received samples for the interpolation playback.
 * Rotation fields go through LerpAngle, vector fields through LerpVector and the remaining numeric
 * fields through LerpScalar, each with the same alpha narrowed to float. Sample stamps decide what
 * counts as a new sample, and the distance used for the teleport check is taken from a single
 * field.
 */
using System;
using OblivionMpCSharpMod.Utils;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.Interpolation;

internal unsafe class AnimationMovementInterpolation : IValueInterpolation<AnimationMovementComponent> {
	/// <summary>
	/// Distance is only the absolute difference of AnalogInputModifier, and every other field is
	/// ignored. For example, 0.2 against 0.9 gives 0.7. The playback's teleport reset therefore
	/// fires only when that one value jumps past TeleportDistanceThreshold (1500 by default).
	/// </summary>
	public double GetDistance(AnimationMovementComponent a, AnimationMovementComponent b)
		=> MathF.Abs(a.AnalogInputModifier - b.AnalogInputModifier);

	/// <summary>
	/// Moves dst toward to in place. The playback passes a copy of the older snapshot as dst and an
	/// alpha strictly between 0 and 1. SampleTime is not touched, so a blended result keeps the
	/// older sample's stamp.
	/// </summary>
	public void Interpolate(scoped ref AnimationMovementComponent dst, AnimationMovementComponent to, double alpha) {
		var a_alpha = (float)alpha;
		dst.ActorRotation = MathUtils.LerpAngle(dst.ActorRotation, to.ActorRotation, a_alpha);
		dst.ControlRotation = MathUtils.LerpAngle(dst.ControlRotation, to.ControlRotation, a_alpha);
		dst.DirectionalAxis = MathUtils.LerpVector(dst.DirectionalAxis, to.DirectionalAxis, a_alpha);
		dst.DirectionalAxisLength = MathUtils.LerpScalar(dst.DirectionalAxisLength, to.DirectionalAxisLength, a_alpha);
		dst.ControlInputVector = MathUtils.LerpVector(dst.ControlInputVector, to.ControlInputVector, a_alpha);
		dst.LastControlInputVector =
			MathUtils.LerpVector(dst.LastControlInputVector, to.LastControlInputVector, a_alpha);
		dst.TurnInPlaceAngleThreshold =
			MathUtils.LerpScalar(dst.TurnInPlaceAngleThreshold, to.TurnInPlaceAngleThreshold, a_alpha);
		dst.ActorForwardPoseOffset = MathUtils.LerpScalar(dst.ActorForwardPoseOffset, to.ActorForwardPoseOffset, a_alpha);
		dst.LookAtPoint = MathUtils.LerpVector(dst.LookAtPoint, to.LookAtPoint, a_alpha);
		dst.YawRotationDelta = MathUtils.LerpScalar(dst.YawRotationDelta, to.YawRotationDelta, a_alpha);
		dst.RotationRate = MathUtils.LerpScalar(dst.RotationRate, to.RotationRate, a_alpha);
		dst.AnalogInputModifier = MathUtils.LerpScalar(dst.AnalogInputModifier, to.AnalogInputModifier, a_alpha);
		dst.Velocity = MathUtils.LerpVector(dst.Velocity, to.Velocity, a_alpha);
		dst.Acceleration = MathUtils.LerpVector(dst.Acceleration, to.Acceleration, a_alpha);
		dst.CurrentOrientationAngle =
			MathUtils.LerpScalar(dst.CurrentOrientationAngle, to.CurrentOrientationAngle, a_alpha);
		dst.StartPoseAlpha = MathUtils.LerpScalar(dst.StartPoseAlpha, to.StartPoseAlpha, a_alpha);
		dst.LeanPoseAlpha = MathUtils.LerpScalar(dst.LeanPoseAlpha, to.LeanPoseAlpha, a_alpha);
		dst.LeanVertical = MathUtils.LerpScalar(dst.LeanVertical, to.LeanVertical, a_alpha);
		dst.LeanHorizontal = MathUtils.LerpScalar(dst.LeanHorizontal, to.LeanHorizontal, a_alpha);
		dst.UpperBodyAngle = MathUtils.LerpScalar(dst.UpperBodyAngle, to.UpperBodyAngle, a_alpha);
		dst.HorizontalSpeed = MathUtils.LerpScalar(dst.HorizontalSpeed, to.HorizontalSpeed, a_alpha);
		dst.VerticalSpeed = MathUtils.LerpScalar(dst.VerticalSpeed, to.VerticalSpeed, a_alpha);
		dst.StrideScale = MathUtils.LerpScalar(dst.StrideScale, to.StrideScale, a_alpha);
		dst.ClampedAxis = MathUtils.LerpScalar(dst.ClampedAxis, to.ClampedAxis, a_alpha);
		dst.MinMaxForwardAngle = MathUtils.LerpScalar(dst.MinMaxForwardAngle, to.MinMaxForwardAngle, a_alpha);
		dst.MinMaxBackwardAngle = MathUtils.LerpScalar(dst.MinMaxBackwardAngle, to.MinMaxBackwardAngle, a_alpha);
		dst.CombatLeanVertical = MathUtils.LerpScalar(dst.CombatLeanVertical, to.CombatLeanVertical, a_alpha);
		dst.CombatLeanHorizontal = MathUtils.LerpScalar(dst.CombatLeanHorizontal, to.CombatLeanHorizontal, a_alpha);
		dst.StrideDirection = MathUtils.LerpVector(dst.StrideDirection, to.StrideDirection, a_alpha);
		dst.StandingLocomotionPlayRate =
			MathUtils.LerpScalar(dst.StandingLocomotionPlayRate, to.StandingLocomotionPlayRate, a_alpha);
		dst.StandingLocomotionSpeed =
			MathUtils.LerpScalar(dst.StandingLocomotionSpeed, to.StandingLocomotionSpeed, a_alpha);
		dst.SneakingLocomotionPlayRate =
			MathUtils.LerpScalar(dst.SneakingLocomotionPlayRate, to.SneakingLocomotionPlayRate, a_alpha);
		dst.SneakingLocomotionSpeed =
			MathUtils.LerpScalar(dst.SneakingLocomotionSpeed, to.SneakingLocomotionSpeed, a_alpha);
	}

	/// <summary>
	/// Only a change of SampleTime counts as a new sample. A sample with the same stamp is reported
	/// as None even if other fields changed, so this type never reports Unstamped and a repeated
	/// stamp is dropped by the playback.
	/// </summary>
	public SampleArrival DetectSample(in AnimationMovementComponent newest, in AnimationMovementComponent received)
		=> received.SampleTime != newest.SampleTime ? SampleArrival.Stamped : SampleArrival.None;

	/// <summary>
	/// The raw stamp that the playback differences against its last stamp, at 10000 units per
	/// second.
	/// </summary>
	public uint GetSampleTime(in AnimationMovementComponent value) => value.SampleTime;
}
