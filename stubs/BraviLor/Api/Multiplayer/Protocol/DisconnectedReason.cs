// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Multiplayer.Protocol;

/// <summary>Why the connection to the relay ended.</summary>
public enum DisconnectedReason
{
    /// <summary>Client and server speak different protocol versions.</summary>
    ProtocolMismatch,

    /// <summary>Client and server run different mods.</summary>
    ModsMismatch,

    /// <summary>The server stopped answering.</summary>
    Timeout,

    /// <summary>The mod's version is not one the server accepts.</summary>
    IncompatibleVersion,

    RejectedByServer,

    /// <summary>This player is already connected from elsewhere.</summary>
    AlreadyConnected,

    ServerFull,
    Kicked,
    Banned,

    /// <summary>The server itself is banned from the network.</summary>
    ServerBanned,
}
