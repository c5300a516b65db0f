/*
 * Forwards Microsoft.Extensions.Logging messages to the native log through
 * NativeImports.LogMessage, prefixing the category name and translating the log level to an
 * integer. Scopes are not supported and every level counts as enabled.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using OblivionMpCSharpMod.Interop;

namespace OblivionMpCSharpMod.Logging;

internal class InteropLogger(string categoryName) : ILogger {
	public IDisposable? BeginScope<TState>(TState state) where TState : notnull {
		return null;
	}

	public bool IsEnabled(LogLevel logLevel) {
		return true;
	}

	public void Log<TState>(
		LogLevel logLevel,
		EventId eventId,
		TState state,
		Exception? exception,
		Func<TState, Exception?, string> formatter
	) {
		if (!IsEnabled(logLevel)) {
			return;
		}

		// The exception's message and stack trace are appended after the formatted text, and a
		// trailing newline is added only if missing.
		string msg = $"[{_categoryName}] " + formatter(state, exception);
		if (exception != null) {
			msg += $"{Environment.NewLine} Exception: {exception.Message}{Environment.NewLine}{exception.StackTrace}";
		}

		msg = msg.EndsWith(Environment.NewLine) ? msg : msg + Environment.NewLine;
		// A level value absent from the table maps to 0.
		NativeImports.LogMessage(LogLevelMapping.GetValueOrDefault(logLevel, 0), msg);
	}

	private readonly string _categoryName = categoryName;

	private static readonly Dictionary<LogLevel, int> LogLevelMapping = new() {
		{ LogLevel.Trace, 2 },
		{ LogLevel.Debug, 2 },
		{ LogLevel.Information, 0 },
		{ LogLevel.Warning, 3 },
		{ LogLevel.Error, 4 },
		{ LogLevel.Critical, 4 },
		{ LogLevel.None, 0 }
	};
}
