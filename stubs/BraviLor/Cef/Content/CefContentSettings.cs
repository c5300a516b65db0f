// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Cef.Content;

/// <summary>The folders pages are served from, by name. The set is fixed once the UI configuration is frozen.</summary>
public class CefContentSettings
{
    private readonly Dictionary<string, string> _folders = [];
    private bool _frozen;

    public IReadOnlyDictionary<string, string> Folders => _folders;

    /// <summary>A name registered again now serves the new folder.</summary>
    public void AddFolder(string name, string folder)
    {
        if (_frozen)
            throw new InvalidOperationException($"Folder '{name}' comes after the web-UI configuration was frozen.");
        _folders[name] = folder;
    }

    internal void Freeze() => _frozen = true;
}
