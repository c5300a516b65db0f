/*
 * Wraps one snippet call that may still be running: either a result known up front, or a task that
 * only moves forward while the caller keeps calling Step. Each Step pumps the snippet's
 * synchronization context, and once the task has finished it converts the outcome into a
 * SnippetCallResult. Callers poll IsComplete and read Result only after it turns true.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using OblivionMpCSharpMod.Logging;
using Microsoft.Extensions.Logging;

namespace OblivionMpCSharpMod.SnippetRuntime;

internal sealed class ManagedSnippetExecution
{
    public static ManagedSnippetExecution Completed(SnippetCallResult result) => new(result);

    readonly string _name;
    readonly BraviLor.Api.Async.PumpedSynchronizationContext? _context;
    readonly Task? _task;
    readonly ReturnKind _kind;
    readonly SnippetType _resultType;
    readonly Microsoft.Extensions.Logging.ILogger? _logger;
    SnippetCallResult? _result;

    /// <summary>
    /// Used by Completed: with no context or task set, Step returns at once and the result is ready
    /// immediately.
    /// </summary>
    private ManagedSnippetExecution(SnippetCallResult result)
    {
        _result = result;
        _name = string.Empty;
    }

    internal ManagedSnippetExecution(
        string name,
        BraviLor.Api.Async.PumpedSynchronizationContext context,
        Task task,
        ReturnKind kind,
        SnippetType resultType,
        Microsoft.Extensions.Logging.ILogger? logger)
    {
        _name = name;
        _context = context;
        _task = task;
        _kind = kind;
        _resultType = resultType;
        _logger = logger;
    }

    public bool IsComplete => _result != null;

    public SnippetCallResult Result =>
        _result ?? throw new InvalidOperationException("snippet execution is not complete yet");

    public void Step()
    {
        // An already finished or pre-completed execution is left untouched, so extra Step calls
        // are harmless.
        if (_result != null || _context == null || _task == null)
        {
            return;
        }

        // Continuations queued on the pumped context run only here. Checking IsCompleted after
        // pumping lets a task that finishes during this pump be resolved in the same Step.
        _context.Pump();
        if (_task.IsCompleted)
        {
            _result = Complete(_task);
        }
    }

    private SnippetCallResult Complete(Task task)
    {
        // Cancellation is checked before faults. A cancelled task fails with a message naming the
        // snippet, while a faulted one logs its innermost exception and reports that exception's
        // message.
        if (task.IsCanceled)
        {
            return SnippetCallResult.Failure($"snippet '{_name}' was cancelled");
        }

        if (task.IsFaulted)
        {
            var exception = task.Exception?.GetBaseException()
                            ?? new InvalidOperationException("snippet faulted");
            _logger?.LogWarning(exception, "Snippet '{Name}' threw", _name);
            return SnippetCallResult.Failure($"snippet threw: {exception.Message}");
        }

        // An async void snippet has no value to read, so it succeeds with null.
        if (_kind == ReturnKind.AsyncVoid)
        {
            return SnippetCallResult.Success(null);
        }

        // The task's static type is the non-generic Task, so Result is read by reflection. For
        // example, a Task<int> holding 3 yields a boxed 3, tagged with the declared result type.
        var value = task.GetType().GetProperty("Result")!.GetValue(task);
        return SnippetCallResult.Success(new SnippetArgValue(_resultType, value!));
    }
}
