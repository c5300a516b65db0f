/*
 * Holds per-entity interpolation state inside a component: a ring buffer of timestamped snapshots
 * plus the clock and playhead values that InterpolationPlayback reads and updates each frame. The
 * playback treats index 0 as the oldest snapshot and ^1 as the newest, and checks SnapshotCount
 * before reading either.
 */
using System.Runtime.InteropServices;
using BraviLor.Native.Container;
using BraviLor.Native.LowLevel;

namespace OblivionMpCSharpMod.Interpolation;

[StructLayout(LayoutKind.Sequential)]
internal struct InterpolationBuffer<T, TSnapshotStorage>
	where T : unmanaged
	where TSnapshotStorage : unmanaged, IStorage<InterpolationSnapshot<T>> {
	private NativeRingBuffer<InterpolationSnapshot<T>, TSnapshotStorage> _snapshots;

	/// <summary>
	/// Seconds added to local time to reach the sender's timeline. Unstamped samples and the target
	/// playhead are both placed on that timeline.
	/// </summary>
	public double ClockOffset;
	public double Playhead;
	public double RequiredDelay;
	public double PreviousRequiredDelay;
	public double RequiredDelayPeriodStart;
	public double PreviousNow;
	public double LastStampTime;

	public uint LastStamp;
	public OwnerClock OwnerClock;

	public int SnapshotCount => _snapshots.Count;
	public bool IsFull => _snapshots.Count == _snapshots.Capacity;

	public ref InterpolationSnapshot<T> GetSnapshot(int index)
		=> ref _snapshots[index];

	public ref InterpolationSnapshot<T> NewestSnapshot()
		=> ref _snapshots[^1];

	public void ClearSnapshots()
		=> _snapshots.Clear();

	public void PushSnapshot(double timestamp, in T value)
		=> _snapshots.Push(new InterpolationSnapshot<T>(timestamp, in value));

	public void PopOldestSnapshot()
		=> _snapshots.Pop();
}
