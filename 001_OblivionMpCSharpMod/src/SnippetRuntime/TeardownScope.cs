using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace OblivionMpCSharpMod.SnippetRuntime;

/// <summary>
/// The snippet API's unapply handle: the undo entries registered against it are run (each guarded)
/// in reverse order on <see cref="Dispose"/>. Entries may carry a key, so re-registering a key
/// undoes the previous entry with that key first.
/// </summary>
internal sealed class TeardownScope(ILogger logger) : IDisposable
{
    private readonly ILogger _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    private readonly List<Entry> _entries = [];
    private readonly Dictionary<string, int> _byKey = new(StringComparer.Ordinal);
    private bool _disposed;

    /// <summary>Registers an undo entry (always appended, never deduplicated).</summary>
    public void Add(Action undo) => AddInternal(key: null, undo);

    /// <summary>
    /// Registers an undo entry under <paramref name="key"/>; a second registration with the same
    /// key first runs the previous entry's undo and then replaces it.
    /// </summary>
    public void Add(string key, Action undo)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);
        AddInternal(key, undo);
    }

    private void AddInternal(string? key, Action undo)
    {
        ArgumentNullException.ThrowIfNull(undo);
        // Registering after Dispose throws, since nothing would ever run that undo.
        ObjectDisposedException.ThrowIf(_disposed, this);
        // A repeated key undoes the old entry and reuses its slot, so reverse-order disposal keeps
        // the first registration's position.
        if (key is not null && _byKey.TryGetValue(key, out int index))
        {
            _logger.LogWarning("Teardown key '{Key}' re-applied; undoing the previous registration first.", key);
            RunUndo(_entries[index]);
            _entries[index] = new Entry(key, undo);
            return;
        }

        _entries.Add(new Entry(key, undo));
        if (key is not null) _byKey[key] = _entries.Count - 1;
    }

    public void Dispose()
    {
        // A second Dispose does nothing, so no undo ever runs twice.
        if (_disposed) return;
        _disposed = true;
        // Later entries are undone before the earlier ones they may build on; a throwing undo is
        // logged and the rest still run.
        for (int i = _entries.Count - 1; i >= 0; i--) RunUndo(_entries[i]);
        _entries.Clear();
        _byKey.Clear();
    }

    private void RunUndo(Entry entry)
    {
        try
        {
            entry.Undo();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Teardown undo{Key} threw", entry.Key is null ? string.Empty : $" for '{entry.Key}'");
        }
    }

    private readonly record struct Entry(string? Key, Action Undo);
}
