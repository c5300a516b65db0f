/*
 * Hands out a new InteropLogger per requested category; the provider holds nothing to dispose.
 */
using Microsoft.Extensions.Logging;

namespace OblivionMpCSharpMod.Logging;

internal class InteropLoggerProvider : ILoggerProvider {
	public ILogger CreateLogger(string categoryName) {
		return new InteropLogger(categoryName);
	}

	public void Dispose() {
	}
}
