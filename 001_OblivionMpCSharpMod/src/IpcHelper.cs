namespace OblivionMpCSharpMod;

/// <summary>
/// Reads the hand-off file the launcher writes into the game's working folder before it starts
/// the game: one <c>KEY=VALUE</c> per line.
/// </summary>
internal sealed class IpcHelper(ILogger logger)
{
    /// <summary>
    /// The file is deleted once read, so a later start without the launcher does not reuse its
    /// identity; without a file the result is empty.
    /// </summary>
    public Dictionary<string, string> ReadAndDeleteIpcHandshakeFile(string fileName)
    {
        var path = Path.Combine(Environment.CurrentDirectory, fileName);
        var parameters = new Dictionary<string, string>();
        if (!File.Exists(path))
        {
            logger.LogInformation("No launcher hand-off file at {Path}", path);
            return parameters;
        }

        foreach (var line in File.ReadAllLines(path))
        {
            var separator = line.IndexOf('=');
            if (separator > 0)
            {
                parameters[line[..separator].Trim()] = line[(separator + 1)..].Trim();
            }
        }

        File.Delete(path);
        return parameters;
    }
}
