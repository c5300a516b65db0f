/*
 * Small vector and angle helpers; each lerp overload with a default alpha moves 0.1 of the way
 * from a toward b.
 */
namespace OblivionMpCSharpMod.Utils;

using System;
using System.Numerics;

internal static class MathUtils
{
    /// <summary>
    /// Checks each axis with strict less-than, so a difference of exactly epsilon counts as not
    /// equal.
    /// </summary>
    public static bool AlmostEqual(Vector3 a, Vector3 b, float epsilon = 0.1f)
    {
        return MathF.Abs(a.X - b.X) < epsilon &&
               MathF.Abs(a.Y - b.Y) < epsilon &&
               MathF.Abs(a.Z - b.Z) < epsilon;
    }

    public static Vector2 LerpVector(Vector2 a, Vector2 b, float alpha = 0.1f)
    {
        return Vector2.Lerp(a, b, alpha);
    }

    public static Vector3 LerpVector(Vector3 a, Vector3 b, float alpha = 0.1f)
    {
        return Vector3.Lerp(a, b, alpha);
    }

    public static float LerpAngle(float a, float b, float alpha = 0.1f)
    {
        // Wraps delta once so the blend takes the short way round: a=350 and b=10 give delta -340,
        // wrapped to 20, and alpha 0.5 returns 360, not 180. The result is not normalised back
        // into any range.
        var delta = b - a;

        if (delta > 180f)
        {
            delta -= 360f;
        }
        else if (delta < -180f)
        {
            delta += 360f;
        }

        return a + delta * alpha;
    }

    /// <summary>
    /// Blends each axis as an angle in degrees, so each component gets the same short-way wrapping.
    /// </summary>
    public static Vector3 LerpRotator(Vector3 a, Vector3 b, float alpha = 0.1f)
    {
        return new Vector3(
            LerpAngle(a.X, b.X, alpha),
            LerpAngle(a.Y, b.Y, alpha),
            LerpAngle(a.Z, b.Z, alpha)
        );
    }

    public static float LerpScalar(float a, float b, float alpha)
    {
        return a + (b - a) * alpha;
    }

    public static double LerpScalar(double a, double b, double alpha)
    {
        return a + (b - a) * alpha;
    }
}
