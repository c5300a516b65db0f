/*
 * Default tuning for the interpolation playback, set by the parameterless constructor.
 */
namespace OblivionMpCSharpMod.Interpolation;

internal struct InterpolationSettings() {
	public double TeleportDistanceThreshold = 1500.0;
	public double MaxDelaySeconds = 0.3;
	public bool InterpolationEnabled = true;
}
