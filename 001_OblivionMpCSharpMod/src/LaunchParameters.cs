/*
 * Reads the key/value handshake file through IpcHelper once, in the constructor, and keeps every
 * entry for GetParameterOrDefault. It then parses the known keys into read-only properties. Each
 * key is handled on its own: a missing or malformed value leaves its property null or default and
 * at most logs an error, so construction does not fail. Valid tells whether the three values
 * needed to connect were all parsed.
 */
using BraviLor.Api;
using BraviLor.Api.Multiplayer.Client;

namespace OblivionMpCSharpMod;

internal sealed class LaunchParameters
{
    private readonly Dictionary<string, string> _allParameters;

    /// <summary>
    /// Ticket != default covers both a missing and an unparseable TICKET, because the constructor
    /// assigns Ticket only when parsing succeeds.
    /// </summary>
    public bool Valid => ServerIp != null && ServerPort.HasValue && Ticket != default;
    public string? ModFolderOverride { get; }
    public string? ServerIp { get; }
    public int? ServerPort { get; }
    public Guid UserGuid { get; }
    
    public string? ApiBaseUrl { get; }
    public string? JwtToken { get; }
    public ConnectionTicket Ticket { get; }
    
    public string? Nickname { get; }
    public bool HasNickname { get; }

    public string GetParameterOrDefault(string key, string defaultValue)
    {
        return _allParameters.GetValueOrDefault(key, defaultValue);
    }

    public LaunchParameters(ILogger logger)
    {
        var allParameters = _allParameters = new IpcHelper(logger).ReadAndDeleteIpcHandshakeFile("oblivion_handshake.env");
        ApiBaseUrl =  allParameters.GetValueOrDefault("API_BASE_URL");
        JwtToken = allParameters.GetValueOrDefault("JWT_TOKEN");

        var playerId = allParameters.GetValueOrDefault("PLAYER_ID");
        if (Guid.TryParse(playerId, out var guid))
        {
            UserGuid = guid;
            logger.LogDebug("User ID: {Guid}", UserGuid);
        }
        else
        {
            logger.LogError("Invalid ID format: {Guid}", playerId);
        }
        
        var ticket = allParameters.GetValueOrDefault("TICKET");
        if (ConnectionTicket.TryParse(ticket, out var parsedTicket))
        {
            Ticket = parsedTicket!.Value;
            logger.LogDebug("Ticket: {Guid}", Ticket);
        }
        else
        {
            logger.LogError("Invalid Ticket format: {Guid}", ticket);
        }

        ServerIp = allParameters.GetValueOrDefault("SERVER_IP");
        // An absent key becomes "", so TryParse fails and ServerPort stays null, which makes Valid
        // false.
        if (int.TryParse(allParameters.GetValueOrDefault("SERVER_PORT", ""), out var port))
        {
            ServerPort = port;
        }

        // HasNickname only reports whether the key exists, while Nickname falls back to "PLAYER"
        // when it is absent, so callers can tell a real name from the placeholder.
        HasNickname = allParameters.ContainsKey("NICKNAME");
        Nickname = allParameters.GetValueOrDefault("NICKNAME") ?? "PLAYER";

        var modFolder = allParameters.GetValueOrDefault("MOD_FOLDER");
        // Blank or whitespace-only values leave ModFolderOverride null, as if the key were
        // missing.
        if (!string.IsNullOrWhiteSpace(modFolder))
        {
            ModFolderOverride = modFolder;
            logger.LogDebug("Mod folder: {Folder}", ModFolderOverride);
        }
    }
}
