/*
 * Registers thirteen component types, each by passing its default value to the native component
 * registry. They are the client-local components plus MappingComponent<nint> and two
 * LocalInterpolationComponent instantiations.
 */
using OblivionMpCSharpMod.ECS.Components;
using BraviLor.Api.ECS.Registry;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.Api.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Registry;

internal class LocalOblivionNativeRegistration : INativeComponentRegistration
{
    public void Register(INativeComponentRegistry registry)
    {
        registry.RegisterComponent(default(LocalAnimationComponent));
        registry.RegisterComponent(default(LocalAppearanceComponent));
        registry.RegisterComponent(default(LocalCharacterIdentityComponent));
        // The instantiations over TransformComponent and AnimationMovementComponent are distinct
        // types, so each needs its own call.
        registry.RegisterComponent(default(LocalInterpolationComponent<TransformComponent>));
        registry.RegisterComponent(default(LocalInterpolationComponent<AnimationMovementComponent>));
        registry.RegisterComponent(default(BraviLor.Api.ECS.Components.MappingComponent<nint>));
        registry.RegisterComponent(default(LocalRefIdComponent));
        registry.RegisterComponent(default(LocalVisibilityComponent));
        registry.RegisterComponent(default(LocalDynamicFormComponent));
        registry.RegisterComponent(default(LocalEquipmentComponent));
        registry.RegisterComponent(default(LocalAiIntentComponent));
        registry.RegisterComponent(default(LocalContainerItemsComponent));
        registry.RegisterComponent(default(LocalDroppedItemExtraDataComponent));
    }
}
