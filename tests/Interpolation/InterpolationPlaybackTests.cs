/*
 * Tests the playback that smooths stamped transform samples, and the helper that blends angles.
 * The first test sends a sample that changes every tenth frame. It checks that the positions shown
 * never move backwards, sometimes fall between sample values, and trail the sender. A sample far
 * off then makes Advance return true and show the new position at once.
 */
using System.Numerics;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.Interpolation;

namespace OblivionMpCSharpMod.Tests.Interpolation;

public class InterpolationPlaybackTests
{
    private static TransformComponent At(float x, uint stamp) => new() { Position = new Vector3(x, 0, 0), SampleTime = stamp };

    [Fact]
    public void Stamped_samples_are_played_back_smoothly_behind_the_sender_and_a_jump_snaps()
    {
        var playback = new InterpolationPlayback<TransformComponent>(new InterpolationSettings(), new TransformInterpolation());
        var component = new LocalInterpolationComponent<TransformComponent>();

        // The sender moves 10 units every 0.1 s (1000 stamp units); the receiver updates at 100 Hz.
        var shown = new List<float>();
        var now = 100.0;
        for (var frame = 0; frame < 200; frame++, now += 0.01)
        {
            // Integer division: frames 0–9 send x=0 with stamp 1, and frames 10–19 send x=10 with
            // stamp 1001.
            var sample = frame / 10;
            Assert.False(playback.Advance(ref component, At(sample * 10f, (uint)(1 + sample * 1000)), now));
            shown.Add(component.Current.Position.X);
        }

        Assert.Equal(shown.OrderBy(x => x), shown);
        // A value whose remainder modulo 10 lies between 0.5 and 9.5 shows that playback blended
        // between samples rather than stepping.
        Assert.Contains(shown, x => x % 10f is > 0.5f and < 9.5f);
        // The last sample sent is x=190 (frame 199 gives sample 19), so the range allows the shown
        // position to lag behind it.
        Assert.InRange(shown[^1], 170f, 190f);

        var jumped = playback.Advance(ref component, At(5000f, 1 + 20 * 1000), now);

        Assert.True(jumped);
        Assert.Equal(5000f, component.Current.Position.X);
    }

    [Fact]
    public void Angles_blend_the_short_way_round()
    {
        // From 350 to 10 the short way is +20 degrees; 0.1 of that gives 352. The reverse case
        // gives 8.
        Assert.Equal(352f, OblivionMpCSharpMod.Utils.MathUtils.LerpAngle(350f, 10f, 0.1f), 3);
        Assert.Equal(8f, OblivionMpCSharpMod.Utils.MathUtils.LerpAngle(10f, 350f, 0.1f), 3);
    }
}
