namespace OblivionMpCSharpMod;

/// <summary>
/// The mod's settings, read from <c>Config.json</c> beside the mod at <c>Init</c>: the relay
/// server to connect to and the player's identity when no launcher hands one over.
/// </summary>
internal sealed class AppConfig
{
    public string IpAddress { get; set; } = "127.0.0.1";
    public int Port { get; set; }

    /// <summary>Keeps the relay from dropping the connection of a client that stops answering, for debugging.</summary>
    public bool NoDisconnect { get; set; }

    public Guid ClientId { get; set; }
}
