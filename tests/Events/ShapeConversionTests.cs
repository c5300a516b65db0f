using BraviLor.Api.ECS.Worlds;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.SDK.Client.Entities;
using BraviLor.SDK.Entities;
using OblivionMP.SDK.Common.Archetypes;
using OblivionMP.SDK.Common.Archetypes.Mixins;

namespace OblivionMpCSharpMod.Tests.Events;

/// <summary>
/// The health bridge's rule: a hit's source counts only when its entity is a character here, and
/// the health it predicts is written to the victim's own vitals.
/// </summary>
public class ShapeConversionTests
{
    [Fact]
    public void An_entity_with_vitals_is_a_character_only_once_it_also_moves()
    {
        var world = new Store([]);
        var entity = world.CreateEntity();
        var vitals = new VitalsComponent { Hp = 10 };
        entity.AddComponent(ref vitals);
        var victim = new Vitals(new EntityHandle(entity));

        Assert.False(victim.TryAs<Character>(out _));

        var movement = new AnimationMovementComponent();
        entity.AddComponent(ref movement);
        Assert.True(victim.TryAs<Character>(out var character));
        Assert.True(character.TryAs<Vitals>(out var seen));

        seen.PredictHp(4);
        Assert.Equal(4, victim.Hp);
    }
}
