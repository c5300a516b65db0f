namespace OblivionMpCSharpMod.Interpolation;

/// <summary>
/// What <see cref="InterpolationPlayback{T}"/> needs to know of one value type: how far apart two
/// values are (for the teleport threshold), how to blend them, and whether a received value is a
/// new sample and when the sender took it.
/// </summary>
internal interface IValueInterpolation<T> where T : unmanaged {
	double GetDistance(T a, T b);

	void Interpolate(ref T dst, T to, double alpha);

	SampleArrival DetectSample(in T newest, in T received);

	/// <summary>The sender's stamp, in 1/<see cref="InterpolationPlayback{T}.SampleTimeUnitsPerSecond"/> s.</summary>
	uint GetSampleTime(in T value);
}

/// <summary>
/// How a received value arrives: not a new sample, a new sample without a sender stamp (stamped
/// on arrival), or a new sample carrying the sender's stamp.
/// </summary>
internal enum SampleArrival {
	None,
	Unstamped,
	Stamped
}

/// <summary>
/// Whether the buffer's clock has been rebased onto a stamped sender's clock yet.
/// </summary>
internal enum OwnerClock : byte {
	Unknown,
	Known
}
