/*
 * Merges launcher values with local config: the launcher's player GUID wins unless it is
 * Guid.Empty, and the launcher ticket wins unless it is default, otherwise a ticket is parsed from
 * the chosen ClientId's string form.
 */
using BraviLor.Api.Multiplayer.Client;
using System;

namespace OblivionMpCSharpMod;

internal class ModData
{
    public ModData(string modPath, AppConfig config, LaunchParameters launchParameters)
    {
        ModPath = modPath;
        IsClientIdFromLauncher = launchParameters.UserGuid != Guid.Empty;
        ClientId = IsClientIdFromLauncher ? launchParameters.UserGuid : config.ClientId;
        Ticket = launchParameters.Ticket != default ? launchParameters.Ticket :  ConnectionTicket.Parse(this.ClientId.ToString());
    }

    public string ModPath { get; }
    public Guid ClientId { get; }
    public bool IsClientIdFromLauncher { get; }
    public ConnectionTicket Ticket { get; }
}
