/*
 * Checks how AddLocalSystemContracts chooses among the registered ILocalSystemConnection
 * instances. Two fakes, ALTATEC and then TPP SystmOne, are registered in that order. The saved
 * choice lives in an in-memory IUserDataStore over _saved under "LocalSystemConnectionName".
 * MediatR finds ChangeRecorder by scanning this assembly, and it appends each announced name to
 * _changes.
 */
using Ixtarex.Toolbar.Client.Integration.Events;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace Ixtarex.Toolbar.Client.Integration.Tests;

public class LocalSystemSelectionTests
{
    private const string Altatec = "ALTATEC";
    private const string Tpp = "TPP SystmOne";

    private readonly Dictionary<string, string> _saved = [];
    private readonly List<string> _changes = [];

    private ServiceProvider BuildServices() => new ServiceCollection()
        .AddLogging()
        .AddMediatR(x => x.RegisterServicesFromAssemblyContaining<LocalSystemSelectionTests>())
        .AddSingleton(_changes)
        .AddSingleton<IUserDataStore>(new UserDataStore(_saved))
        .AddLocalSystemContracts(_ => { })
        .AddSingleton<ILocalSystemConnection>(new Connection(Altatec))
        .AddSingleton<ILocalSystemConnection>(new Connection(Tpp))
        .BuildServiceProvider();

    [Theory]
    [InlineData(Tpp, Tpp)]
    [InlineData("Uninstalled system", Altatec)]
    public void The_saved_connection_is_used_else_the_first_registered(string saved, string expected)
    {
        // Set before the provider is built, so the selection reads it when first resolved.
        _saved["LocalSystemConnectionName"] = saved;
        using var services = BuildServices();

        Assert.Equal(expected, services.GetRequiredService<ISupportChangingSelectedLocalSystemConnection>().GetLocalSystemConnectionName());
        // The metadata service reports the selected connection's name, so it must agree with the
        // selection.
        Assert.Equal(expected, services.GetRequiredService<IDefineLocalSystemConnectionMetadata>().GetLocalSystemStringName());
    }

    [Fact]
    public async Task Switching_saves_the_name_announces_it_and_refuses_unknown_names()
    {
        using var services = BuildServices();
        var selection = services.GetRequiredService<ISupportChangingSelectedLocalSystemConnection>();

        Assert.True(selection.SupportsLocalSystemSelection);
        await selection.SetLocalSystemConnectionNameAsync(Tpp, default);
        // An unknown name throws ArgumentException, and the asserts below show it changed nothing:
        // the saved value stays Tpp and only one change was announced.
        await Assert.ThrowsAsync<ArgumentException>(() => selection.SetLocalSystemConnectionNameAsync("Unknown", default));

        Assert.Equal(Tpp, _saved["LocalSystemConnectionName"]);
        Assert.Equal([Tpp], _changes);
        Assert.Equal(Tpp, services.GetRequiredService<IDefineLocalSystemConnectionMetadata>().GetLocalSystemStringName());
    }

    private sealed record Connection(string Name) : ILocalSystemConnection
    {
        public string GetLocalSystemStringName() => Name;
    }

    private sealed class UserDataStore(Dictionary<string, string> values) : IUserDataStore
    {
        public bool TryGetValue(string key, out string? value) => values.TryGetValue(key, out value);

        public void SetValue(string key, string value) => values[key] = value;
    }

    public sealed class ChangeRecorder(List<string> changes) : INotificationHandler<LocalSystemConnectionChangedEvent>
    {
        public Task Handle(LocalSystemConnectionChangedEvent notification, CancellationToken cancellationToken)
        {
            changes.Add(notification.LocalSystemConnectionName);
            return Task.CompletedTask;
        }
    }
}
