/*
 * Registers the SDK's service implementations in the DryIoc container when the host calls Init,
 * and binds Ctrl+Shift+F5 to reload every CEF page. The nested Registration declares this entry
 * type once, through a module initializer. ModDirectory stays empty until the host sets it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DryIoc;
using Microsoft.Extensions.Logging;
using OblivionMP.SDK.Api;
using OblivionMP.SDK.Internal;
using OblivionMpCSharpMod.Input;
using BraviLor.Cef;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Mods;
using IContainer = DryIoc.IContainer;

namespace OblivionMP.SDK;

[ModEntry]
internal sealed class Mod : IModEntry {
    private IContainer _container;
    private ILogger _logger;

    public Mod(IContainer container, ILogger logger) {
        _container = container;
        _logger = logger;
        this.ModDirectory = string.Empty;
    }

    private void Init() {
        _container.Register<IInput, Input>();
        _container.Register<IPlayers, Players>();
        _container.Register<IUserInterface, UserInterface>();
        _container.Register<IMarkers, Markers>();
        _container.Register<IItems, Items>();

        // The older contracts map to the same implementation classes, for mods written against them.
        _container.RegisterMany<OblivionSyncApi>();
        _container.Register<IInputApi, Input>();
        _container.Register<IMarkerApi, Markers>();
        _container.Register<IOblivionGameMessageApi, UserInterface>();

        // Resolving IInput only works because it was registered above. Each press of the key bind
        // runs ReloadPages.
        _container.Resolve<IInput>()
            .RegisterKeyBind(ModifierKeys.Control | ModifierKeys.Shift, Key.F5, ReloadPages);

        _logger.LogInformation("Initialized OblivionMp SDK mod. Ctrl+Shift+F5 reloads every web page.");
    }

    /// <summary>Reload every CEF browser from disk.</summary>
    private void ReloadPages() {
        // ReloadAll returns how many browsers it reloaded, and that count is logged.
        var count = _container.Resolve<CefHost>().ReloadAll();
        _logger.LogInformation("Reloaded {Count} web page(s) from disk.", count);
    }

    public string ModDirectory { get; private set; }
    void IModEntry.SetModDirectory(string directory) => ModDirectory = directory;
    void IModEntry.Init() => Init();

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class Registration {
        private static bool _registered;

        [ModuleInitializer]
        public static void Register() {
            // This flag makes Mod be declared only once, whether Register runs from the module
            // initializer or from the generated RegisterAll.
            if(_registered)
                return;

            _registered = true;
            ModEntryRegistry.Declare<Mod>();
        }
    }
}
