using System.ComponentModel;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.SDK.Archetypes;
using BraviLor.SDK.Entities;

namespace OblivionMP.SDK.Common.Archetypes.Mixins;

/// <summary>
/// The health of anything that can be hurt. The owner's game is the authority; another game only
/// predicts a change until the owner's value comes back.
/// </summary>
public readonly struct Vitals : IArchetypeMixin, IArchetypeQueryable, IEntityShape
{
    private readonly EntityHandle _handle;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public Vitals(EntityHandle handle)
    {
        _handle = handle;
    }

    public static ComponentSet Components { get; } = ComponentSet.Of<VitalsComponent>();

    public float Hp => _handle.GetComponent<VitalsComponent>().Hp;

    /// <summary>
    /// Writes the health a change is expected to leave, before the owner's value arrives; the
    /// owner's next value replaces it.
    /// </summary>
    public void PredictHp(float hp) => _handle.GetComponent<VitalsComponent>().Hp = hp;

    EntityHandle IArchetypeQueryable.Handle
    {
        get => _handle;
        init => _handle = value;
    }

    EntityHandle IEntityShape.Handle => _handle;

    ComponentSet IArchetypeQueryable.Components => Components;
}
