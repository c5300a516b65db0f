/*
 * Connects the OblivionMp SDK to the mod host. Registration's module initializer declares Mod with
 * ModEntryRegistry. The host then builds Mod with a container and logger and reaches it through
 * IModEntry. Init registers the internal implementations under both the older API interfaces and
 * the newer Sdk interfaces. It then resolves IInput and binds Ctrl+Shift+F5 to reload all CEF
 * pages.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DryIoc;
using Microsoft.Extensions.Logging;
using OblivionMp.Sdk;
using OblivionMp.Sdk.Api;
using OblivionMpCSharpMod;
using BraviLor.Api.Multiplayer.ECS.Archetypes;
using BraviLor.Cef;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Mods;
using BraviLor.Sdk.Common.Api;
using BraviLor.Sdk.Common.Input;

namespace OblivionMp.Sdk;

[ModEntry]
internal sealed class Mod(IContainer container, ILogger logger) : IModEntry
{
    private readonly IContainer _container = container;
    private readonly ILogger _logger = logger;

    public string ModDirectory { get; private set; } = string.Empty;

    void IModEntry.SetModDirectory(string directory) => ModDirectory = directory;

    void IModEntry.Init() => Init();

    private void Init()
    {
        // Input, Markers and UserInterface are each registered here under an older API interface
        // and again below under an Sdk interface.
        _container.Register<IComponentApi, NetworkComponentRegistrar>();
        // RegisterMany maps OblivionSyncApi to the service types it implements instead of to one
        // named interface.
        _container.RegisterMany<OblivionSyncApi>();
        _container.Register<IInputApi, OblivionMp.Sdk.Internal.Input>();
        _container.Register<IMarkerApi, OblivionMp.Sdk.Internal.Markers>();
        _container.Register<IOblivionGameMessageApi, OblivionMp.Sdk.Internal.UserInterface>();

        _container.Register<OblivionMp.Sdk.IInput, OblivionMp.Sdk.Internal.Input>();
        _container.Register<OblivionMp.Sdk.IPlayers, OblivionMp.Sdk.Internal.Players>();
        _container.Register<OblivionMp.Sdk.IItems, OblivionMp.Sdk.Internal.Items>();
        _container.Register<OblivionMp.Sdk.IUserInterface, OblivionMp.Sdk.Internal.UserInterface>();
        _container.Register<OblivionMp.Sdk.IMarkers, OblivionMp.Sdk.Internal.Markers>();

        // This must come after the IInput registration above, because resolving an unregistered
        // service fails.
        var input = _container.Resolve<OblivionMp.Sdk.IInput>();
        input.RegisterKeyBind(ModifierKeys.Control | ModifierKeys.Shift, Key.F5, ReloadPages);

        _logger.LogInformation("Initialized OblivionMp SDK mod. Ctrl+Shift+F5 reloads every web page.");
    }

    private void ReloadPages()
    {
        // CefHost is resolved on each key press rather than in Init. ReloadAll's return value is
        // the page count logged below.
        var reloaded = _container.Resolve<CefHost>().ReloadAll();
        _logger.LogInformation("Reloaded {Count} web page(s) from disk.", reloaded);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class Registration
    {
        /// <summary>
        /// This static flag makes any call after the first a no-op, so Mod is declared with the
        /// registry only once.
        /// </summary>
        private static bool _registered;

        [ModuleInitializer]
        public static void Register()
        {
            if (_registered)
            {
                return;
            }

            _registered = true;
            ModEntryRegistry.Declare<Mod>();
        }
    }
}
