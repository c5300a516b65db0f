/*
 * Loads the mod into a fresh game folder with no relay and calls its exported entry points
 * directly through ModHost.Call, checking their return codes and the log. Start lays out the
 * folder, builds a Game and a Session that share one StringWriter, and starts the session. Each
 * test ends with Session.Stop. The "Game host" collection turns off parallel runs, so the tests of
 * every class in it run one at a time. This matters because joining a player changes the process's
 * current directory.
 */
using System.Runtime.InteropServices;
using GameHost;

namespace OblivionMpCSharpMod.Tests.Start;

/// <summary>The mod loaded and driven by the game stand-in, each test in a game folder and load context of its own.</summary>
[CollectionDefinition("Game host", DisableParallelization = true)]
public class GameHostCollection;

[Collection("Game host")]
public unsafe class StartTests
{
    /// <summary>
    /// Output collects both the host's "[host]" lines and the game's "[game]" lines, so tests can
    /// assert on both through one writer.
    /// </summary>
    private sealed record Host(ModHost Mod, Game Game, Session Session, StringWriter Output);

    private static Host Start()
    {
        // The four nulls take the places that Player.Join fills with port, client id, launcher
        // player id and ticket. The mod therefore starts with no relay to connect to.
        var dir = Layout.Prepare(new Options(Path.Combine(Path.GetTempPath(), "oblivionmp-test-" + Guid.NewGuid()), null, null, null, null, 30));
        var mod = new ModHost(Path.Combine(dir, "OblivionMpCSharpMod.dll"));
        var output = new StringWriter();
        var game = new Game(output);
        var session = new Session(mod, game, output);
        session.Start();
        return new Host(mod, game, session, output);
    }

    [Fact]
    public void The_game_starts_the_mod_runs_frames_and_shuts_it_down()
    {
        var host = Start();
        var log = host.Output.ToString();
        foreach (var step in new[] { "InitNativeTracker", "Init", "BindNative", "GetManagedBinding", "InitUnreal" })
        {
            // Contains does not check order, only that each listed start step returned 0.
            Assert.Contains($"[host] {step} -> 0", log);
        }

        for (var frame = 0; frame < 3; frame++)
        {
            var deltaTime = 1f / 30;
            // Update reads the frame's delta time through the reference. Three frames of 1/30 s
            // each must all return 0.
            Assert.Equal(0, host.Mod.Call("Update", ref deltaTime));
        }

        // Each frame the game occludes markers over the frame's seconds and mirrors the puppets.
        Assert.Matches(@"\[game\] MarkerOcclusionSystem\.Update\(0x[0-9A-F]+, 0\.0333", host.Output.ToString());
        Assert.Contains("[game] PuppetMirrorSystem.Callback(0x", host.Output.ToString());

        // These three calls with zero or mismatched arguments return 1 rather than throwing. The
        // end of the test checks that no exception reached the log.
        Assert.Equal(1, host.Mod.Call("InitUnreal", 0, 0));
        Assert.Equal(1, host.Mod.Call("Update", 0, 0));
        Assert.Equal(1, host.Mod.Call("BindNative", 0, 1));

        // Stop runs DeInit and then disposes the native tracker, and both must report 0.
        host.Session.Stop();
        log = host.Output.ToString();
        Assert.Contains("[Teardown] DeInit: complete.", log);
        Assert.Contains("[host] DeInit -> 0", log);
        Assert.Contains("[host] DisposeNativeTracker -> 0", log);
        Assert.DoesNotContain("Exception", log);
    }

    [Fact]
    public void Clean_up_before_unload_completes_one_update_after_the_connection_is_clean()
    {
        var host = Start();
        Assert.Equal(0, host.Mod.Call("BeginCleanUpBeforeUnload", 0, 0));

        // The value starts at -1, so reading 0 afterwards shows that the mod wrote it.
        var complete = -1;
        Assert.Equal(0, host.Mod.Call("IsCleanUpBeforeUnloadComplete", ref complete));
        // Cleanup is not complete directly after BeginCleanUpBeforeUnload; at least one frame must
        // run first.
        Assert.Equal(0, complete);

        // A single frame at 1/30 s is enough here to turn the flag to 1.
        host.Session.Frame(1f / 30);
        Assert.Equal(0, host.Mod.Call("IsCleanUpBeforeUnloadComplete", ref complete));
        Assert.Equal(1, complete);
        // Without an argument to write into, the call returns 1.
        Assert.Equal(1, host.Mod.Call("IsCleanUpBeforeUnloadComplete", 0, 0));
        host.Session.Stop();
    }

    [Fact]
    public void The_native_component_catalogue_lists_and_resolves_the_registered_components()
    {
        var host = Start();
        var count = 0;
        host.Mod.Call("GetNativeComponentCount", ref count);
        // Only a lower bound is checked, so registering more components keeps this passing.
        Assert.True(count > 50);

        var entry = new NativeComponentEntryArgs { Index = 0 };
        // Entry 0 returns 0 and fills a name buffer with a length. The string is cut to
        // NameLength.
        Assert.Equal(0, host.Mod.Call("GetNativeComponentEntry", ref entry));
        Assert.Equal("BraviLor.Api.Multiplayer.ECS.Components.MetadataComponent", new string(entry.Name, 0, entry.NameLength));
        Assert.Equal(1, entry.Blittable);
        entry.Index = count;
        // An index equal to the count is one past the end and returns 1.
        Assert.Equal(1, host.Mod.Call("GetNativeComponentEntry", ref entry));

        // InputName is a fixed buffer of 2048 chars. The short name is copied in, and only
        // InputNameLength of it counts.
        var resolve = new ResolveNativeComponentNameArgs { InputNameLength = "TransformComponent".Length };
        "TransformComponent".AsSpan().CopyTo(new Span<char>(resolve.InputName, 2048));
        Assert.Equal(0, host.Mod.Call("ResolveNativeComponentName", ref resolve));
        Assert.Equal("BraviLor.Relay.Common.Oblivion.ECS.Components.TransformComponent",
            new string(resolve.OutputName, 0, resolve.OutputNameLength));
        resolve.InputNameLength = 3;
        // With the length cut to 3, the input reads "Tra", which does not resolve. A prefix is not
        // enough.
        Assert.Equal(1, host.Mod.Call("ResolveNativeComponentName", ref resolve));
        host.Session.Stop();
    }

    [Fact]
    public void Snippets_run_from_beside_the_mod_sync_async_and_cancelled()
    {
        var host = Start();
        // cs_mul with "6" and "7" gives Ok 1, a return value, and I32 42.
        var mul = host.Session.CallSnippet("cs_mul", ["6", "7"]);
        Assert.Equal((1, 1, 42), (mul.Ok, mul.HasReturn, mul.Return.I32));
        // An unknown snippet name and an argument that does not parse both give Ok 0.
        Assert.Equal(0, host.Session.CallSnippet("nope", []).Ok);
        Assert.Equal(0, host.Session.CallSnippet("cs_mul", ["6", "seven"]).Ok);

        // RunAsync returns the pair (Ok, I32). Two and three added asynchronously give (1, 5).
        // Cancelling the spin gives (0, 0).
        Assert.Equal((1, 5), RunAsync(host, "cs_async_add", [new SnippetValue { Type = 2, I32 = 2 }, new SnippetValue { Type = 2, I32 = 3 }], cancel: false));
        Assert.Equal((0, 0), RunAsync(host, "cs_async_spin", [], cancel: true));
        host.Session.Stop();
    }

    /// <summary>
    /// The name goes in as UTF-8 into a 128-byte field, and the arguments go in as a pointer. The
    /// test then steps and polls until Done, at most 20 times.
    /// </summary>
    private static (int Ok, int Value) RunAsync(Host host, string name, SnippetValue[] args, bool cancel)
    {
        var begin = new SnippetBeginArgs { ArgCount = args.Length };
        var utf8 = System.Text.Encoding.UTF8.GetBytes(name);
        utf8.CopyTo(new Span<byte>(begin.Name, 128));
        begin.NameLen = utf8.Length;
        // The array is pinned only for the SnippetBegin call. Whatever the mod needs from ArgsPtr
        // must be read during that call.
        fixed (SnippetValue* pointer = args)
        {
            begin.ArgsPtr = (nint)pointer;
            Assert.Equal(0, host.Mod.Call("SnippetBegin", ref begin));
        }

        var poll = new SnippetPollArgs();
        for (var step = 0; step < 20 && poll.Done == 0; step++)
        {
            // The cancel is sent at step 2, before that step's SnippetStep, so the spin has
            // already run two steps.
            if (cancel && step == 2)
            {
                host.Mod.Call("SnippetCancel", 0, 0);
            }

            host.Mod.Call("SnippetStep", 0, 0);
            Assert.Equal(0, host.Mod.Call("SnippetPoll", ref poll));
        }

        // The snippet must report Done within the 20 steps, whether it finished or was cancelled.
        Assert.Equal(1, poll.Done);
        return (poll.Ok, poll.Return.I32);
    }

    [Fact]
    public void The_game_reads_the_web_ui_state_the_version_and_sets_the_culture()
    {
        var host = Start();
        Assert.Equal(0, host.Mod.Call("CefState", 0, 0));
        Assert.Contains("[CefManaged] adopted=", host.Output.ToString());
        Assert.Matches(@"ModVersionWidget\.SetVersionText\(0x[0-9A-F]+, ""\d+\.\d+", host.Output.ToString());

        var interop = host.Mod.Type("OblivionMpCSharpMod.Resources.CultureInterop");
        // SetCultureNative is turned into its delegate through reflection and called through a
        // function pointer, as the game would call it. The culture name is passed as a UTF-16
        // string in unmanaged memory.
        var set = interop.GetMethod("SetCultureNative")!.CreateDelegate(interop.GetNestedType("SetCultureNativeDelegate")!);
        var culture = Marshal.StringToHGlobalUni("de-DE");
        ((delegate* unmanaged<nint, void>)Marshal.GetFunctionPointerForDelegate(set))(culture);
        // The string is freed only after the call has returned.
        Marshal.FreeHGlobal(culture);
        Assert.Contains("Culture set to de-DE", host.Output.ToString());
        host.Session.Stop();
    }

    [Fact]
    public void A_game_session_reset_forgets_the_materialized_form_ids()
    {
        var host = Start();
        // A form entity the game had materialized, as the form systems leave it.
        var di = host.Mod.Type("OblivionMpCSharpMod.DI");
        // The mod's container is reached through its non-public static Instance, and its World
        // gets a new entity.
        var instance = di.GetProperty("Instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!.GetValue(null)!;
        var world = di.GetProperty("World")!.GetValue(instance)!;
        var entity = world.GetType().GetMethod("CreateEntity", Type.EmptyTypes)!.Invoke(world, null)!;
        var formType = host.Mod.Type("OblivionMpCSharpMod.ECS.Components.LocalDynamicFormComponent");
        // Set has an overload that takes its value by reference. This picks the one whose first
        // parameter is not by-ref.
        entity.GetType().GetMethods().Single(m => m.Name == "Set" && !m.GetParameters()[0].ParameterType.IsByRef)
            .MakeGenericMethod(formType).Invoke(entity, [Activator.CreateInstance(formType, 0xFF000801u)]);

        // The second argument the game received when the mod registered for session resets is the
        // callback pointer. Calling it acts as a session reset.
        var reset = (nint)host.Game.Received["GameFlowControl.RegisterTesSessionReset"].Single()[1]!;
        ((delegate* unmanaged[Cdecl]<void>)reset)();

        // The count is 1 because exactly one dynamic form entity was created above.
        Assert.Contains("TES session reset: forgot the form IDs of 1 dynamic form entities", host.Output.ToString());
        host.Session.Stop();
    }
}
