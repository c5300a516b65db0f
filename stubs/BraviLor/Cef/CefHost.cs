// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
using BraviLor.Api.Attributes;
using BraviLor.Cef.Content;
using BraviLor.Cef.Messaging;
using BraviLor.Native.Container;

namespace BraviLor.Cef;

/// <summary>How the browser runtime runs its helper processes.</summary>
public enum CefGlueMode
{
    /// <summary>The game's own executable serves as the helper process.</summary>
    SubprocessSelf,
}

public sealed class CefGlueSettings(CefGlueMode mode)
{
    public CefGlueMode Mode { get; } = mode;
}

/// <summary>
/// The web-UI host. It adopts the browser runtime the game loaded (told through the binding),
/// serves the registered folders to pages, and keeps the viewports and browsers it has. This plain
/// host renders nothing and opens no browser of its own.
/// </summary>
public sealed partial class CefHost : IPageMessageTransport
{
    [DeriveNativeBinding]
    public unsafe partial struct NativeBinding
    {
        public void* Target;

        /// <summary>Writes the path of the browser runtime library the game loaded; an empty path when it loaded none.</summary>
        public delegate* unmanaged[Cdecl]<void*, NativeString256*, void> GetRuntimeLibraryPath;
    }

    private readonly CefContentSettings _content;
    private readonly List<string> _viewports = [];
    private readonly List<string> _browsers = [];

    /// <summary><paramref name="glue"/> and <paramref name="sink"/> serve a browser runtime's processes and pages, which this host does not run.</summary>
    public CefHost(CefContentSettings content, CefGlueSettings glue, PageMessageSink sink)
    {
        _content = content;
    }

    /// <summary>Null until bound, and when the game loaded no runtime.</summary>
    public string? RuntimeLibraryPath { get; private set; }

    public bool IsAdopted => RuntimeLibraryPath != null;

    /// <summary>The page scheme is served once the runtime is adopted and there is a folder to serve.</summary>
    public bool IsSchemeInstalled => IsAdopted && _content.Folders.Count > 0;

    public IReadOnlyList<string> Viewports => _viewports;

    /// <summary>The address of each open browser's page.</summary>
    public IReadOnlyList<string> Browsers => _browsers;

    public unsafe void BindNative(NativeBinding binding)
    {
        binding.EnsureValid();
        NativeString256 path = default;
        binding.GetRuntimeLibraryPath(binding.Target, &path);
        var text = path.ToManaged();
        RuntimeLibraryPath = text.Length > 0 ? text : null;
    }

    /// <summary>Serves <paramref name="folder"/> to pages under <c>bravilor://<paramref name="name"/>/</c>.</summary>
    public void RegisterFolder(string name, string folder) => _content.AddFolder(name, folder);

    /// <summary>Has every browser load its page again from disk; returns how many did.</summary>
    public int ReloadAll() => _browsers.Count;
}
