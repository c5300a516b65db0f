using System.Runtime.InteropServices;
using BraviLor.Api.Multiplayer.ECS.Values;

namespace BraviLor.Relay.Common.Oblivion.ECS.Values;

/// <summary>
/// A form as every client can name it. A form from the load order goes by its form id alone; a form
/// one client created at runtime (a potion, a spell, an enchanted item) has a different id in each
/// game, so it goes by the network id of the form entity that carries its data, and each client
/// looks up its own id for it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct NetworkFormId : IEquatable<NetworkFormId>
{
    /// <summary>Default for a form from the load order.</summary>
    public NetworkId FormEntityNetId;

    /// <summary>The form id, meaningful when <see cref="FormEntityNetId"/> is default.</summary>
    public FormId FormId;

    /// <summary>
    /// Every load-order form is already a network form id: with no form entity, its own id is the
    /// one all clients share.
    /// </summary>
    public static implicit operator NetworkFormId(FormId formId) => new() { FormId = formId };

    public readonly bool Equals(NetworkFormId other) =>
        FormEntityNetId == other.FormEntityNetId && FormId == other.FormId;

    public override readonly bool Equals(object? obj) => obj is NetworkFormId other && Equals(other);

    public override readonly int GetHashCode() => HashCode.Combine(FormEntityNetId, FormId);

    public static bool operator ==(NetworkFormId left, NetworkFormId right) => left.Equals(right);

    public static bool operator !=(NetworkFormId left, NetworkFormId right) => !left.Equals(right);

    /// <summary>
    /// The form id for a load-order form, the form entity otherwise, as the logs name them.
    /// </summary>
    public override readonly string ToString() =>
        FormEntityNetId == default ? FormId.ToString() : $"form entity {FormEntityNetId}";
}
