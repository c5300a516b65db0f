// Files across the mod log through ILogger without importing its namespace.
global using Microsoft.Extensions.Logging;
global using OblivionMpCSharpMod.RPC;
