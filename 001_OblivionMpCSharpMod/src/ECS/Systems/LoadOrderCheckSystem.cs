/*
 * Compares the server's plugin list, taken from the first LoadOrderComponent that has plugins,
 * with the local Plugins.txt. The comparison runs at most once per session and only during a
 * gameplay level. A mismatch is logged and shown as a HUD message for MessageSeconds. A matching
 * order or a missing file is only logged.
 */
using Friflo.Engine.ECS;
using Friflo.Engine.ECS.Systems;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.Resources;
using BraviLor.Api;
using BraviLor.Api.Multiplayer.ECS.Components;
using BraviLor.Relay.Common.Oblivion.ECS.Components;

namespace OblivionMpCSharpMod.ECS.Systems;

/// <summary>
/// Checks once per session whether the local <c>Plugins.txt</c> starts with the server's load order.
/// </summary>
internal partial class LoadOrderCheckSystem : QuerySystem<MetadataComponent, LoadOrderComponent>
{
    private const string PluginsFileName = "Plugins.txt";
    
    private const char EnabledPluginMark = '*';
    private const char CommentMark = ';';
    
    /// <summary>How long the on-screen warning stays up.</summary>
    private const float MessageSeconds = 12f;
    
    /// <summary>
    /// These folder names are appended in order below the presets folder to reach Plugins.txt.
    /// </summary>
    private static readonly string[] DataFolder = ["Content", "Dev", "ObvData", "Data"];
    
    private readonly OblivionMpEventBus _eventBus;
    private readonly ILogger _logger;
    
    /// <summary>
    /// Once set, this flag is never cleared, so the check runs once per system instance.
    /// </summary>
    private bool _checked;

    public LoadOrderCheckSystem(OblivionMpEventBus eventBus, NativeHudControl hud, ILogger logger)
    {
        _eventBus = eventBus;
        _hud = hud;
        _logger = logger;
    }
    
    protected override void OnUpdate()
    {
        if (_checked || !_eventBus.IsGameplayLevel)
            return;

        Query.ForEachEntity((
            ref MetadataComponent _,
            ref LoadOrderComponent loadOrder,
            Entity _) =>
        {
            // Entities with no plugins are skipped, so the check waits until the server's load
            // order has arrived.
            if (_checked || loadOrder.PluginsCount is 0)
                return;
            
            // The flag is set before Check runs, so a missing file or a thrown exception does not
            // cause a retry on later frames.
            _checked = true;
            Check(in loadOrder);
        });
    }
    
    private void Check(in LoadOrderComponent loadOrder)
    {
        var serverLoadOrder = new List<string>(loadOrder.PluginsCount);
        for (var i = 0; i < loadOrder.PluginsCount; i++)
            serverLoadOrder.Add(loadOrder.GetPlugins(i).ToManaged());
        
        var path = PluginsPath();
        if (!File.Exists(path))
        {
            _logger.LogWarning("No {File} at {Path}, the plugin order cannot be checked against the server's", PluginsFileName, path);
            return;
        }

        // Each line is trimmed, leading '*' enabled marks are removed, and empty lines and ';'
        // comments are dropped. For example, " *Oblivion.esm" becomes "Oblivion.esm".
        var localLoadOrder = File.ReadAllLines(path)
            .Select(line => line.Trim().TrimStart(EnabledPluginMark))
            .Where(line => line.Length > 0 && line[0] != CommentMark)
            .ToList();
        
        // This is a case-insensitive prefix match, so extra local plugins after the server's are
        // allowed. Server [A.esm, B.esp] matches local [a.esm, B.esp, C.esp], but not [B.esp,
        // A.esm] or [A.esm].
        if (localLoadOrder.Count >= serverLoadOrder.Count &&
            localLoadOrder.Take(serverLoadOrder.Count).SequenceEqual(serverLoadOrder, StringComparer.OrdinalIgnoreCase))
        {
            _logger.LogInformation("The plugin order starts with the server's: {LoadOrder}", string.Join(", ", localLoadOrder));
            return;
        }

        _logger.LogWarning("The plugin order differs from the server's. Here: {Mine}. Server: {Server}",
            string.Join(", ", localLoadOrder), string.Join(", ", serverLoadOrder));
        _hud.ShowMessage(BuiltinTexts.PluginOrderDiffers, MessagePosition.TopLeft, MessageSeconds);
    }

    /// <summary>The path of the local <c>Plugins.txt</c>, derived from the folder of the running executable.</summary>
    private static string PluginsPath()
    {
        // The path goes two levels up from the executable's folder. If ProcessPath is null, the
        // empty base makes the path resolve against the current directory.
        var presetsFolder = Path.GetFullPath(Path.Combine(
            Path.GetDirectoryName(Environment.ProcessPath) ?? string.Empty,
            "..",
            ".."));
        return Path.Combine([presetsFolder, ..DataFolder, PluginsFileName]);
    }
}
