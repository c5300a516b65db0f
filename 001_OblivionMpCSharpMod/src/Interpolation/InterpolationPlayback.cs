/*
 * Replays received component values with a small delay, so remote state moves smoothly between
 * samples. Advance feeds each read value through TakeIn, which timestamps it, adapts the clock
 * offset and measured delay, and stores it in the snapshot buffer. Advance then steers the
 * playhead toward now plus offset minus a delay margin and writes the value at the playhead
 * through ValueAt. The IValueInterpolation supplies sample detection, stamps, distance and
 * blending for the component type.
 */
using System;
using Friflo.Engine.ECS;
using OblivionMpCSharpMod.ECS.Components;
using BraviLor.Native.LowLevel;

namespace OblivionMpCSharpMod.Interpolation;

internal sealed class InterpolationPlayback<T> where T : unmanaged, IComponent {
	public InterpolationPlayback(InterpolationSettings settings, IValueInterpolation<T> valueInterpolation) {
		_settings = settings;
		_valueInterpolation = valueInterpolation;
	}

	/// <summary>
	/// Returns true only when the received value jumped past the teleport threshold and the buffer
	/// was reset to it.
	/// </summary>
	public bool Advance(scoped ref LocalInterpolationComponent<T> component, in T received, double now) {
		ref InterpolationBuffer<T, Storage32<InterpolationSnapshot<T>>> buffer = ref component.Interpolation;

		// Elapsed time is taken before TakeIn because TakeIn reads PreviousNow, which is only
		// advanced at the end. It is clamped at zero so a backwards clock never moves the playhead
		// back.
		double elapsed = Math.Max(0.0, now - buffer.PreviousNow);
		bool discarded = TakeIn(ref buffer, in received, now, out bool clockChanged);

		// Example: RequiredDelay 0.1 and PreviousRequiredDelay 0.05 give 0.1 × 1.15 + 0.008 =
		// 0.123 s, capped at MaxDelaySeconds (0.3 by default).
		double modelDelayMargin = Math.Min(
			Math.Max(buffer.RequiredDelay, buffer.PreviousRequiredDelay) * DelayMarginFactor + DelayMarginSeconds,
			_settings.MaxDelaySeconds
		);
		double targetPlayhead = now + buffer.ClockOffset - modelDelayMargin;
		double playheadError = targetPlayhead - (buffer.Playhead + elapsed);
		// A clock resync or an error above 0.3 s snaps the playhead. Smaller errors bend the
		// playback rate: an error of 0.02 s advances by 1.04 × elapsed, and the change is clamped
		// to ±10% once the error passes 0.05 s.
		if (clockChanged || Math.Abs(playheadError) > PlayheadSnapSeconds) {
			buffer.Playhead = targetPlayhead;
		} else {
			double rateChange = Math.Clamp(playheadError * PlayheadGain, -PlayheadMaxRateChange, PlayheadMaxRateChange);
			buffer.Playhead += elapsed * (1.0 + rateChange);
		}

		buffer.PreviousNow = now;
		component.Current = ValueAt(ref buffer, buffer.Playhead);
		return discarded;
	}

	private bool TakeIn(
		scoped ref InterpolationBuffer<T, Storage32<InterpolationSnapshot<T>>> buffer,
		in T received,
		double now,
		out bool clockChanged
	) {
		clockChanged = false;

		// An empty buffer takes any value as unstamped, so the first sample is placed at now plus
		// the clock offset.
		SampleArrival arrival = buffer.SnapshotCount == 0
			? SampleArrival.Unstamped
			: _valueInterpolation.DetectSample(in buffer.NewestSnapshot().Value, in received);

		double timestamp;
		switch (arrival) {
			case SampleArrival.None:
				return false;
			case SampleArrival.Unstamped:
				timestamp = now + buffer.ClockOffset;
				break;
			case SampleArrival.Stamped: {
				uint sampleTime = _valueInterpolation.GetSampleTime(in received);
				// The unsigned difference cast to int lets the stamp wrap: LastStamp 4294967196
				// and sampleTime 100 give 200 units, which is 0.02 s. An older stamp comes out
				// negative.
				double stampDelta = (int)(sampleTime - buffer.LastStamp) / SampleTimeUnitsPerSecond;
				timestamp = buffer.LastStampTime + stampDelta;

				double clockGap = timestamp - (now + buffer.ClockOffset);
				// An unknown owner clock, or a stamp more than 0.25 s ahead of or 1 s behind the
				// current timeline, resets the offset to zero and anchors this sample at now.
				if (buffer.OwnerClock == OwnerClock.Unknown || clockGap > ClockAheadLimitSeconds ||
				    clockGap < -ClockBehindLimitSeconds) {
					timestamp = now;
					buffer.ClockOffset = 0.0;
					buffer.OwnerClock = OwnerClock.Known;
					clockChanged = true;
				} else if (stampDelta <= 0.0) {
					return false;
				}

				buffer.LastStamp = sampleTime;
				buffer.LastStampTime = timestamp;
				break;
			}
			default:
				throw new ArgumentOutOfRangeException(nameof(arrival), arrival,
					"Unhandled sample arrival");
		}

		if (buffer.SnapshotCount == 0) {
			buffer.PushSnapshot(timestamp, in received);
			return false;
		}

		InterpolationSnapshot<T> newest = buffer.NewestSnapshot();
		// On a teleport the history is dropped so the playhead does not slide across the jump.
		if (_valueInterpolation.GetDistance(newest.Value, received) > _settings.TeleportDistanceThreshold) {
			buffer.ClearSnapshots();
			buffer.PushSnapshot(timestamp, in received);
			return true;
		}

		double timestampGap = timestamp - newest.Timestamp;
		// After a resync the old value is held until 0.05 s before the new sample, then blended to
		// it.
		if (clockChanged) {
			buffer.ClearSnapshots();
			buffer.PushSnapshot(timestamp - HoldLeadInSeconds, in newest.Value);
		} else if (timestampGap <= 0.0) {
			return false;
		} else if (timestampGap > HoldGapSeconds) {
			// A gap over 0.25 s holds the previous value until 0.05 s before the new sample
			// instead of blending across the whole gap.
			buffer.PushSnapshot(timestamp - HoldLeadInSeconds, in newest.Value);
		} else {
			// Measures how far behind the timeline the newest sample already was at the previous
			// update. The largest value in each 10 s window feeds the delay margin, and the prior
			// window is kept so the margin does not drop at once when a window rolls over.
			double requiredDelay = buffer.PreviousNow + buffer.ClockOffset - newest.Timestamp;
			// The offset shrinks by 0.002 s per second of sample spacing, so 0.5 s spacing lowers
			// it by 1 ms. It never drops below timestamp minus now.
			buffer.ClockOffset = Math.Max(buffer.ClockOffset - ClockOffsetDecay * timestampGap,
				timestamp - now);

			if (now - buffer.RequiredDelayPeriodStart > RequiredDelayPeriodSeconds) {
				buffer.PreviousRequiredDelay = buffer.RequiredDelay;
				buffer.RequiredDelay = 0.0;
				buffer.RequiredDelayPeriodStart = now;
			}

			buffer.RequiredDelay = Math.Max(buffer.RequiredDelay, requiredDelay);
		}

		// Raises the offset so the timeline is never behind the newest sample's timestamp.
		buffer.ClockOffset = Math.Max(buffer.ClockOffset, timestamp - now);

		// Keep the playhead's guaranteed lead window inside the buffer when it is already full
		if (buffer.IsFull) {
			buffer.NewestSnapshot() = new InterpolationSnapshot<T>(timestamp, in received);
		} else {
			buffer.PushSnapshot(timestamp, in received);
		}

		return false;
	}

	private T ValueAt(scoped ref InterpolationBuffer<T, Storage32<InterpolationSnapshot<T>>> buffer, double time) {
		// Drops snapshots the playhead has passed while keeping at least two, leaving index 0 as
		// the last one at or before time when the buffer allows it.
		while (buffer.SnapshotCount > 2 && buffer.GetSnapshot(1).Timestamp <= time) {
			buffer.PopOldestSnapshot();
		}

		ref InterpolationSnapshot<T> old = ref buffer.GetSnapshot(0);
		if (buffer.SnapshotCount == 1 || time <= old.Timestamp) {
			return old.Value;
		}

		ref InterpolationSnapshot<T> latest = ref buffer.GetSnapshot(1);
		if (time >= latest.Timestamp) {
			return latest.Value;
		}

		// Example: snapshots at 1.0 and 1.1 with time 1.05 give alpha 0.5. The early returns keep
		// alpha strictly between 0 and 1 and the divisor non-zero.
		double alpha = (time - old.Timestamp) / (latest.Timestamp - old.Timestamp);
		T current = old.Value;
		_valueInterpolation.Interpolate(ref current, latest.Value, alpha);
		return current;
	}

	private InterpolationSettings _settings;
	private IValueInterpolation<T> _valueInterpolation;

	/// <summary>
	/// Stamps count in units of 0.1 ms.
	/// </summary>
	public const double SampleTimeUnitsPerSecond = 10000.0;

	private const double HoldGapSeconds = 0.25;
	private const double HoldLeadInSeconds = 0.05;
	private const double ClockAheadLimitSeconds = 0.25;
	private const double ClockBehindLimitSeconds = 1.0;
	private const double ClockOffsetDecay = 0.002;
	private const double RequiredDelayPeriodSeconds = 10.0;
	private const double DelayMarginFactor = 1.15;
	private const double DelayMarginSeconds = 0.008;
	private const double PlayheadGain = 2.0;
	private const double PlayheadMaxRateChange = 0.1;
	private const double PlayheadSnapSeconds = 0.3;
}
