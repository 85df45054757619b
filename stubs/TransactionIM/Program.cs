// Stand-in for the ALTATEC desktop system's TransactionIM named-pipe server, as a program: serves the
// pipe named by conneQt:altatec:PipeName (environment with the Brightwave prefix, or the command
// line) over the EM_PACC stand-in's desktop data (the file ALTATEC_DESKTOP_FILE names, else its desktop.xml),
// which the commands read from standard input change.
using EM_PACC;
using Microsoft.Extensions.Configuration;
using TransactionIM;

var configuration = new ConfigurationBuilder().AddEnvironmentVariables("Brightwave").AddCommandLine(args).Build();
var pipeName = configuration["conneQt:altatec:PipeName"] ?? @"\\.\pipe\transactionimclientservice";
var desktop = AltatecDesktop.Shared;
await using var server = new TransactionImServer(pipeName, desktop);
Console.WriteLine($"TransactionIM stand-in on {pipeName}. Commands: open <DBID>, close, lock, unlock, quit");
while (Console.ReadLine() is { } line)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    switch (words.FirstOrDefault())
    {
        case "open" when words.Length == 2 && desktop.Patient(words[1]) is not null: desktop.OpenPatientId = words[1]; break;
        case "close": desktop.OpenPatientId = null; break;
        case "lock": desktop.SessionLocked = true; break;
        case "unlock": desktop.SessionLocked = false; break;
        case "quit": return;
        default: Console.WriteLine("Unknown command or patient"); break;
    }
}
await Task.Delay(Timeout.Infinite);
