// Stand-in for the TPP desktop system (SystmOne): starts the client-integration socket on 127.0.0.1 at the
// port the program reads (conneQt:tpp:ClientPort, e.g. BrightwaveconneQt__tpp__ClientPort=40700).
using Microsoft.Extensions.Configuration;
using SystmOne;

var configuration = new ConfigurationBuilder()
    .AddEnvironmentVariables("Brightwave")
    .AddCommandLine(args)
    .Build();

var port = configuration.GetValue("conneQt:tpp:ClientPort", 40700);
var data = SystmOneData.Load(configuration["data"]);

await using var server = SystmOneServer.Start(port, data);
Console.WriteLine($"SystmOne stand-in listening on 127.0.0.1:{server.Port}; Ctrl+C stops it.");

var stopped = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    stopped.TrySetResult();
};
await stopped.Task;
