/*
 * Maps between local and server reference ids by scanning every entity that has both a RefIdMixin
 * and a LocalRefId. A lookup matches on one side and requires the other side to be nonzero. When
 * no entity matches, TryGetServerRefId and LocalRefIdOf pass the id through unchanged, unless
 * DynamicFormId.IsDynamic reports it, in which case they yield 0. A module initializer passes the
 * type to ServiceRegistry.Hold.
 */
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Client.Entities;
using BraviLor.SDK.Services;
using OblivionMP.SDK.Common.Archetypes.Mixins;
using OblivionMP.SDK.Archetypes.Mixins;

namespace OblivionMP.SDK.Events;

[Service]
internal sealed class RefIdLookup(IEntities entities) : IService
{
    private readonly IEntities _entities = entities;
    private readonly ServiceSwitch _switch = new();

    /// <summary>
    /// Linear scan that returns the first match. An entity whose server id is 0 never counts, even
    /// when its local id matches. On failure the out value is 0.
    /// </summary>
    public bool TryGetEntityRefId(uint localRefId, out uint serverRefId)
    {
        foreach (var (serverRef, localRef) in _entities.Query<RefIdMixin, LocalRefId>())
        {
            if (localRef.RefId == localRefId && serverRef.RefId != 0)
            {
                serverRefId = serverRef.RefId;
                return true;
            }
        }

        serverRefId = 0;
        return false;
    }

    public bool TryGetServerRefId(uint localRefId, out uint serverRefId)
    {
        if (TryGetEntityRefId(localRefId, out serverRefId))
            return true;

        // A dynamic id is allocated locally and has no server counterpart here; any other id is already the server's.
        serverRefId = OblivionMpCSharpMod.ECS.Values.DynamicFormId.IsDynamic(localRefId) ? 0u : localRefId;
        // True only when the result is nonzero. For example, a non-dynamic id 0x14 with no
        // matching entity comes back unchanged as 0x14 and true.
        return serverRefId != 0;
    }

    /// <summary>
    /// Reverse direction with no Try form, so a return of 0 is the only sign that no local id is
    /// known.
    /// </summary>
    public uint LocalRefIdOf(uint serverRefId)
    {
        foreach (var (serverRef, localRef) in _entities.Query<RefIdMixin, LocalRefId>())
        {
            if (serverRef.RefId == serverRefId && localRef.RefId != 0)
                return localRef.RefId;
        }

        return OblivionMpCSharpMod.ECS.Values.DynamicFormId.IsDynamic(serverRefId) ? 0u : serverRefId;
    }

    public bool Enabled => _switch.On;
    ServiceSwitch IService.Switch => _switch;

    void IService.Switched(bool enabled) { }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal static class Registration
    {
        private static bool _registered;

        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void Register()
        {
            // Guard so that repeated Register calls hand the service over only once.
            if (_registered)
                return;

            _registered = true;
            ServiceRegistry.Hold<RefIdLookup>();
        }
    }
}
