/*
 * Tests how the ALTATEC connection tracks the open patient record and the desktop session. Each
 * test starts its own AltatecHost, registered and with a pipe by default, and logs in before
 * acting, because logging in subscribes to the pipe. The test changes the desktop by setting
 * properties on host.Desktop, or in one case by typing commands into a separate TransactionIM
 * process. It reads the published notifications back through Recorded.Next, which waits up to five
 * seconds by default and returns null on timeout.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Ixtarex.Toolbar.Client.Events;
using Ixtarex.Toolbar.Client.Integration.Events;

namespace Ixtarex.Toolbar.Client.Integration.Altatec.Tests;

public class CurrentPatientTests
{
    private static readonly ThirdPartyContext Acme = new("acme");

    [Fact]
    public async Task The_open_record_is_the_current_subject_and_none_open_is_no_subject()
    {
        await using var host = await AltatecHost.StartAsync();
        var user = await host.LogInAsync();

        // The copied desktop data starts with patient 3001 (Smith) open.
        var subject = await host.Connection.GetCurrentSubjectAsync(user, Acme, CancellationToken.None);
        Assert.True(subject.IsSuccess, subject.Error);
        Assert.Equal("3001", subject.Value.Value.Id.Value);
        Assert.Equal("Smith", subject.Value.Value.LastName.Value.Value);

        // With no open record the call must still succeed, carrying an empty Maybe rather than an
        // error.
        host.Desktop.OpenPatientId = null;
        subject = await host.Connection.GetCurrentSubjectAsync(user, Acme, CancellationToken.None);
        Assert.True(subject.IsSuccess, subject.Error);
        Assert.True(subject.Value.HasNoValue);
    }

    [Fact]
    public async Task A_patient_changed_notification_republishes_the_subject()
    {
        await using var host = await AltatecHost.StartAsync();
        await host.LogInAsync();

        host.Desktop.OpenPatientId = "3002";
        // A null from Next on timeout turns the whole ?. chain into null, so the assertion fails
        // instead of throwing.
        var changed = host.Recorded.Next<SubjectContextChangedEvent>();
        Assert.Equal("3002", changed?.Subject.Value.Id.Value);

        host.Desktop.OpenPatientId = null;
        changed = host.Recorded.Next<SubjectContextChangedEvent>();
        Assert.True(changed?.Subject.HasNoValue);
    }

    [Fact]
    public async Task Commands_typed_into_the_TransactionIM_program_change_the_desktop_EM_PACC_answers_from()
    {
        // The child process gets this host's desktop file and pipe name through its environment,
        // so the host starts no pipe server of its own.
        await using var host = await AltatecHost.StartAsync(pipe: false);
        // TransactionIM's own build output: the test's, with Microsoft.Extensions.* folded into ASP.NET Core, cannot run it.
        var program = AppContext.BaseDirectory.Replace(Path.Combine("tests", "Ixtarex.Toolbar.Client.Integration.Altatec.Tests"), Path.Combine("stubs", "TransactionIM"));
        var start = new ProcessStartInfo("dotnet", [Path.Combine(program, "TransactionIM.dll")]) { RedirectStandardInput = true, RedirectStandardOutput = true };
        (start.Environment["ALTATEC_DESKTOP_FILE"], start.Environment["BrightwaveconneQt__altatec__PipeName"]) = (host.DesktopFile, host.PipeName);
        using var transactionIm = Process.Start(start)!;
        try
        {
            // Waits for the process's first line of output before logging in, so the subscription
            // made at login comes after the process is up.
            await transactionIm.StandardOutput.ReadLineAsync();
            await host.LogInAsync();

            await transactionIm.StandardInput.WriteLineAsync("open 3002");
            Assert.Equal("3002", host.Recorded.Next<SubjectContextChangedEvent>()?.Subject.Value.Id.Value);

            await transactionIm.StandardInput.WriteLineAsync("lock");
            // A fixed pause lets the lock reach the host before the user is looked up again.
            await Task.Delay(500);
            var user = await host.Connection.GetLocalSystemUserAsync(CancellationToken.None);
            Assert.Equal(string.Format(Resources.Resources.AltatecPartnerApiInitializeSessionOutcomeNotAutoLoginSuccess, 1), user.Error);
        }
        finally
        {
            // Killing the process in finally keeps it from outliving a failed assertion.
            transactionIm.Kill();
        }
    }

    [Fact]
    public async Task A_session_status_notification_drops_the_session_so_a_locked_desktop_is_asked_again()
    {
        await using var host = await AltatecHost.StartAsync();
        await host.LogInAsync();

        host.Desktop.SessionLocked = true;
        // The pause gives the session status notification time to drop the cached session. The
        // next lookup then asks the desktop, which reports the lock.
        await Task.Delay(500);

        var user = await host.Connection.GetLocalSystemUserAsync(CancellationToken.None);
        Assert.Equal(string.Format(Resources.Resources.AltatecPartnerApiInitializeSessionOutcomeNotAutoLoginSuccess, 1), user.Error);
    }

    [Fact]
    public async Task Logout_clears_the_session_and_closes_the_pipe()
    {
        await using var host = await AltatecHost.StartAsync();
        await host.LogInAsync();

        await host.Services.GetRequiredService<LoggedInUserStore>().LogoutAsync(CancellationToken.None);

        Assert.NotNull(host.Recorded.Next<LocalSystemUserSessionEnded>());
        host.Desktop.OpenPatientId = "3002";
        // A short 500 ms wait, because after logout no notification is expected to arrive.
        Assert.Null(host.Recorded.Next<SubjectContextChangedEvent>(500));
        host.Desktop.SessionLocked = true;
        Assert.False((await host.Connection.GetLocalSystemUserAsync(CancellationToken.None)).IsSuccess);
    }
}
