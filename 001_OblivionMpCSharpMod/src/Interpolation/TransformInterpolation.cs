/*
 * Blends position and rotation for the interpolation playback and tells it what counts as a new
 * transform sample. The teleport check uses straight-line position distance.
 */
using System.Numerics;
using OblivionMpCSharpMod.Utils;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.Interpolation;

internal class TransformInterpolation : IValueInterpolation<TransformComponent> {
	public double GetDistance(TransformComponent a, TransformComponent b) => Vector3.Distance(a.Position, b.Position);

	public void Interpolate(ref TransformComponent dst, TransformComponent to, double alpha) {
		var a_alpha = (float)alpha;

		dst.Position = MathUtils.LerpVector(dst.Position, to.Position, a_alpha);
		dst.Rotation = MathUtils.LerpAngle(dst.Rotation, to.Rotation, a_alpha);
	}

	/// <summary>
	/// A new stamp is a stamped sample, and the same stamp with a changed position or rotation is
	/// placed by arrival time. An identical transform is ignored.
	/// </summary>
	public SampleArrival DetectSample(in TransformComponent newest, in TransformComponent received) {
		if (received.SampleTime != newest.SampleTime) {
			return SampleArrival.Stamped;
		}

		if (received.Position != newest.Position || received.Rotation != newest.Rotation) {
			return SampleArrival.Unstamped;
		}

		return SampleArrival.None;
	}

	public uint GetSampleTime(in TransformComponent value) => value.SampleTime;
}
