/*
 * Adds Hp, Magicka, Fatigue and IsDead to any ready-entity struct convertible to ReadyCharacter,
 * backed by the entity's VitalsComponent. Each accessor first deconstructs the struct to its
 * entity and ignores the API object. Getters read the component when it is present and otherwise
 * throw InvalidOperationException. Setters write through the helper that
 * DI.Instance.MappedField.CanSetFromApi returns for VitalsComponent, naming the field by its
 * VitalsComponent.Fields entry, and throw InvalidOperationException when no helper is given.
 */
using OblivionMpCSharpMod;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.SDK.Common.Entities;

namespace OblivionMP.SDK.Entities.Extensions;

/// <summary>
/// Entity extensions related to the ReadyCharacter type.
/// </summary>
[Obsolete("Use the archetype instead.")]
public static class ReadyCharacterExtensions
{
    /// <summary>
    /// Calling Deconstruct on the constrained struct type parameter reaches even an explicit
    /// interface implementation without boxing the struct.
    /// </summary>
    extension<TSelf>(TSelf obj) where TSelf : struct, IReadyEntity<TSelf>, IReadyConvertable<TSelf, ReadyCharacter>
    {
         //Vitals
        public float Hp
        {
            get
            {
                obj.Deconstruct(out _, out var entity);
                if (!entity.TryGetComponent<VitalsComponent>(out var vitals))
                {
                    // The exception has no message, so callers cannot tell from it which member
                    // failed.
                    throw new InvalidOperationException();
                }
                return vitals.Hp;
            }
            set
            {
                obj.Deconstruct(out _, out var entity);
                // The component is never written directly here. If CanSetFromApi yields no helper,
                // nothing is written and the setter throws.
                if (DI.Instance.MappedField.CanSetFromApi<VitalsComponent>(entity, out var helper))
                {
                    helper.SetFromApi<float>(VitalsComponent.Fields.Hp, value);
                    return;
                }
                throw new InvalidOperationException();
            }
        }

        public float Magicka
        {
            get
            {
                obj.Deconstruct(out _, out var entity);
                if (!entity.TryGetComponent<VitalsComponent>(out var vitals))
                {
                    throw new InvalidOperationException();
                }
                return vitals.Magicka;
            }
            set
            {
                obj.Deconstruct(out _, out var entity);
                if (DI.Instance.MappedField.CanSetFromApi<VitalsComponent>(entity, out var helper))
                {
                    helper.SetFromApi<float>(VitalsComponent.Fields.Magicka, value);
                    return;
                }
                throw new InvalidOperationException();
            }
        }

        public float Fatigue
        {
            get
            {
                obj.Deconstruct(out _, out var entity);
                if (!entity.TryGetComponent<VitalsComponent>(out var vitals))
                {
                    throw new InvalidOperationException();
                }
                return vitals.Fatigue;
            }
            set
            {
                obj.Deconstruct(out _, out var entity);
                if (DI.Instance.MappedField.CanSetFromApi<VitalsComponent>(entity, out var helper))
                {
                    helper.SetFromApi<float>(VitalsComponent.Fields.Fatigue, value);
                    return;
                }
                throw new InvalidOperationException();
            }
        }

        // Read-only, because unlike the three vitals above it has no setter that goes through the
        // helper.
        public bool IsDead
        {
            get
            {
                obj.Deconstruct(out _, out var entity);
                if (!entity.TryGetComponent<VitalsComponent>(out var vitals))
                {
                    throw new InvalidOperationException();
                }
                return vitals.IsDead;
            }
        }
    }
}
