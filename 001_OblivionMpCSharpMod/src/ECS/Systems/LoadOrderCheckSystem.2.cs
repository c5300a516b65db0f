/*
 * Compares the server's plugin list, taken from the first LoadOrderComponent that has plugins,
 * with the game's Plugins.txt. The check passes when the local list starts with the server's in
 * the same order, ignoring case. On a mismatch it logs both lists and shows a HUD message. It runs
 * at most once per system instance.
 */
using System.IO;
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.ECS.Components;
using OblivionMpCSharpMod.GameEvents;
using OblivionMpCSharpMod.Logging;
using OblivionMpCSharpMod.Resources;
using BraviLor.Api.ECS.Components;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
///     Warns, once, when this game's plugin order does not start with the server's.
/// </summary>
internal class LoadOrderCheckSystem(
    OblivionMpEventBus eventBus,
    NativeHudControl hud,
    ILogger logger)
    : QuerySystem<MetadataComponent, LoadOrderComponent>
{
    private const string PluginsFileName = "Plugins.txt";
    private const char EnabledPluginMark = '*';
    private const char CommentMark = ';';
    private const float MessageSeconds = 12;

    /// <summary>
    /// Folder names below the game root, joined in order to find Plugins.txt.
    /// </summary>
    private static readonly string[] DataFolder = ["Content", "Dev", "ObvData", "Data"];

    /// <summary>
    /// Set before Check runs, so a missing file or a mismatch is not checked again on later frames.
    /// </summary>
    private bool _checked;

    /// <summary>
    /// The plugin list read for the check: the game's own unless set otherwise, as a test does.
    /// </summary>
    internal string PluginsFile { get; init; } = PluginsPath();

    protected override void OnUpdate()
    {
        if (_checked || !eventBus.IsGameplayLevel)
        {
            return;
        }

        Query.ForEachEntity((ref metadata, ref loadOrder, entity) =>
        {
            // Entities with an empty plugin list leave the check pending. Once one entity has been
            // checked, the rest in the same pass are skipped.
            if (_checked || loadOrder.PluginsCount == 0)
            {
                return;
            }

            _checked = true;
            Check(in loadOrder);
        });
    }

    private void Check(in LoadOrderComponent loadOrder)
    {
        var server = new List<string>();
        for (var i = 0; i < loadOrder.PluginsCount; i++)
        {
            server.Add(loadOrder.GetPlugins(i).ToManaged());
        }

        var pluginsPath = PluginsFile;
        if (!File.Exists(pluginsPath))
        {
            logger.LogWarning("No {File} at {Path}, the plugin order cannot be checked against the server's",
                PluginsFileName, pluginsPath);
            return;
        }

        // For example, "*Oblivion.esm" and " Mod.esp" both become bare names. Lines without the
        // '*' mark are kept too. Blank lines and lines starting with ';' are dropped.
        var mine = File.ReadAllLines(pluginsPath)
            .Select(line => line.Trim().TrimStart(EnabledPluginMark))
            .Where(line => line.Length > 0 && line[0] != CommentMark)
            .ToList();

        // A prefix match: a server list [A, B] passes against a local [a, b, C], but fails against
        // [A] or [B, A].
        if (mine.Count >= server.Count &&
            mine.Take(server.Count).SequenceEqual(server, StringComparer.OrdinalIgnoreCase))
        {
            logger.LogInformation("The plugin order starts with the server's: {LoadOrder}",
                string.Join(", ", mine));
            return;
        }

        logger.LogWarning("The plugin order differs from the server's. Here: {Mine}. Server: {Server}",
            string.Join(", ", mine), string.Join(", ", server));
        hud.ShowMessage(BuiltinTexts.PluginOrderDiffers, MessagePosition.TopLeft, MessageSeconds);
    }

    private static string PluginsPath()
    {
        // The game root is two folders above the executable's folder. With no process path, the
        // result is resolved relative to the current directory.
        var gameRoot = Path.GetFullPath(Path.Combine(
            Path.GetDirectoryName(Environment.ProcessPath ?? string.Empty) ?? string.Empty, "..", ".."));
        string[] parts = [gameRoot, ..DataFolder, PluginsFileName];
        return Path.Combine(parts);
    }
}
