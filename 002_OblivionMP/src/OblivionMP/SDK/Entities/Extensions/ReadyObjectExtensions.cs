/*
 * Adds Location, Rotation and SetLocationRotation to any ready-entity struct convertible to
 * ReadyObject, backed by the entity's TransformComponent. Getters read the component directly.
 * Writes go through the helper from DI.Instance.MappedField.CanSetFromApi. When no helper is
 * given, the write is dropped and an error is logged, rather than an exception being thrown as the
 * vitals setters do. Rotation holds yaw only: the component stores one float, which maps to the
 * vector's Y.
 */
using System.Numerics;
using OblivionMpCSharpMod;
using OblivionMpCSharpMod.Logging;
using BraviLor.Api.Mapping.Data;
using BraviLor.Relay.Common.Oblivion.ECS.Components;
using BraviLor.SDK.Common.Entities;

namespace OblivionMP.SDK.Entities.Extensions;

/// <summary>
/// Entity extensions for the ReadyObject type.
/// </summary>
[Obsolete("Use the archetype instead.")]
public static class ReadyObjectExtensions
{
    extension<TSelf>(TSelf obj) where TSelf : struct, IReadyEntity<TSelf>, IReadyConvertable<TSelf, ReadyObject>
    {
        public Vector3 Location
        {
            get
            {
                obj.Deconstruct(out _, out var entity);
                // Unlike the vitals getters, this uses GetComponent with no presence check.
                return entity.GetComponent<TransformComponent>().Position;
            }
            set
            {
                obj.Deconstruct(out _, out var entity);
                if (DI.Instance.MappedField.CanSetFromApi<TransformComponent>(entity, out var helper))
                {
                    helper.SetFromApi<Vector3>(TransformComponent.Fields.Position, value);
                    return;
                }

                // The caller gets no signal beyond this log entry; the stored position stays as it
                // was.
                Logging.LogError("Attempted to set Location on a non-owned entity. This is not allowed.");
            }
        }

        public Vector3 Rotation
        {
            get
            {
                // Return only the Yaw in the vector.
                obj.Deconstruct(out _, out var entity);
                var rotation = entity.GetComponent<TransformComponent>().Rotation;
                // For example, a stored yaw of 90 reads back as (0, 90, 0), and X and Z always
                // come back as zero.
                return new Vector3(0, rotation, 0);
            }
            set
            {
                obj.Deconstruct(out _, out var entity);
                // Setting (10, 90, 5) stores 90, and the 10 and 5 are discarded.
                if (DI.Instance.MappedField.CanSetFromApi<TransformComponent>(entity, out var helper))
                {
                    // Set only the Yaw from the vector.
                    helper.SetFromApi<float>(TransformComponent.Fields.Rotation, value.Y);
                    return;
                }

                Logging.LogError("Attempted to set Rotation on a non-owned entity. This is not allowed.");
            }
        }

        // Utility methods
        public void SetLocationRotation(Vector3 location, Vector3 rotation)
        {
            obj.Deconstruct(out _, out var entity);
            // A single CanSetFromApi check covers both writes, so either both fields go through
            // the helper or neither does; the position is written before the yaw.
            if (DI.Instance.MappedField.CanSetFromApi<TransformComponent>(entity, out var helper))
            {
                helper.SetFromApi<Vector3>(TransformComponent.Fields.Position, location);
                helper.SetFromApi<float>(TransformComponent.Fields.Rotation, rotation.Y);
                return;
            }

            Logging.LogError("Attempted to set Location and Rotation on a non-owned entity. This is not allowed.");
        }
    }
}
