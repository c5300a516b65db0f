/*
 * Registers interpolation for TransformComponent and AnimationMovementComponent, each with its own
 * interpolation object, in the registry passed to Register.
 */
using OblivionMpCSharpMod.ECS.Managers;
using OblivionMpCSharpMod.Interpolation;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod;

internal class OblivionInterpolationRegistration : IInterpolationRegistration
{
    public void Register(InterpolationSystemRegistry interpSystemRegistry)
    {
        interpSystemRegistry.AddInterpolation<TransformComponent>(new TransformInterpolation());
        interpSystemRegistry.AddInterpolation<AnimationMovementComponent>(new AnimationMovementInterpolation());
    }
}
