/*
 * Drives AppStartup.HandleSwitchesAsync with argument lists against a host, checking both the
 * shut-down flag it returns and the text it prints. Run swaps the process-wide Console.Out, so the
 * class sits in its own collection with parallelization off, which stops another test's output
 * from landing in the captured writer.
 */
using Ixtarex.Toolbar.Client.Registration;

namespace Ixtarex.Toolbar.Client.UserInterface.Tests;

/// <summary>The command-line switches App.OnStartup hands to AppStartup; alone, as they read the console.</summary>
[CollectionDefinition(nameof(SwitchTests), DisableParallelization = true)]
[Collection(nameof(SwitchTests))]
public class SwitchTests
{
    [Fact]
    public async Task Register_reports_each_missing_switch_then_registers_and_unregister_removes_it()
    {
        await using var program = await ProgramHost.StartAsync();
        var registration = program.Get<IRegistrationService>();

        // With only key1 given, each missing switch is printed on its own line, key2 before
        // organisationCode, and the program still shuts down without registering.
        var (shutDown, missing) = await Run(program, "/register", "/key1=RIVER-1111");
        Assert.True(shutDown);
        Assert.Equal(["/key2=<key2> is required", "/organisationCode=<organisationCode> is required"], missing.Split(Environment.NewLine));
        Assert.False(await registration.IsRegisteredAsync(CancellationToken.None));

        // An uppercase switch with a wrong key2 must still print something and leave the machine
        // unregistered.
        Assert.NotEqual("", (await Run(program, "/REGISTER", "/key1=RIVER-1111", "/key2=WRONG", "/organisationCode=A81001")).Output);
        Assert.False(await registration.IsRegisteredAsync(CancellationToken.None));

        Assert.Equal((true, ""), await Run(program, "/register", "/key1=RIVER-1111", "/key2=RIVER-2222", "/organisationCode=A81001"));
        Assert.True(await registration.IsRegisteredAsync(CancellationToken.None));
        // Once registered, /auto neither prints nor shuts down, so the program goes on to start.
        Assert.Equal((false, ""), await Run(program, "/auto"));

        Assert.True((await Run(program, "/unregister")).ShutDown);
        Assert.False(await registration.IsRegisteredAsync(CancellationToken.None));
    }

    [Fact]
    public async Task Auto_run_exits_on_an_unregistered_machine_and_no_switch_starts_the_program()
    {
        await using var program = await ProgramHost.StartAsync();

        Assert.Equal((true, ""), await Run(program, "/auto"));
        // An unrecognised switch ahead of /auto means the program starts normally, even on an
        // unregistered machine, with nothing printed.
        Assert.Equal((false, ""), await Run(program, "/x", "/auto"));
    }

    private static async Task<(bool ShutDown, string Output)> Run(ProgramHost program, params string[] args)
    {
        // Console.Out is restored in finally, so a failing call cannot leave later tests writing
        // into this StringWriter.
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { return (await AppStartup.HandleSwitchesAsync(args, program.Services), output.ToString().Trim()); }
        finally { Console.SetOut(console); }
    }
}
