// Part of a stand-in for the game's relay server, written from the project's callers.
// Start: dotnet run --project stubs/RelayServer -- --port 7777 [--rpc-offset 1024]
// Console: set <netId> <Component>.<Field> <value> | make <Archetype> <area> <refHex> [<cellHex>] | players |
// entities | quit. It also quits when its standard input closes, so a relay started by another
// program ends with it.
using System.Collections.Concurrent;
using RelayServer;

var port = 7777;
// The mod's client-to-server block is the first block of codes it asks for, so it starts at the
// offset provider's first code.
ushort rpcOffset = 1024;
for (var i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port")
        port = int.Parse(args[i + 1]);
    else if (args[i] == "--rpc-offset")
        rpcOffset = ushort.Parse(args[i + 1]);
}

var relay = new Relay(Console.WriteLine, rpcOffset);
relay.Start(port);
var commands = new BlockingCollection<string>();
new Thread(() =>
{
    while (Console.ReadLine() is { } line)
        commands.Add(line);
    commands.Add("quit");
}) { IsBackground = true }.Start();

while (true)
{
    relay.Poll();
    if (commands.TryTake(out var line, 10) && !relay.Command(line))
        break;
}
relay.Stop();
