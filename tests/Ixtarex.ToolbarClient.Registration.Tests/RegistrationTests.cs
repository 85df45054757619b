/*
 * Tests the registration services against a local HTTP server and a temporary user data folder,
 * both created per test and removed in Dispose. Registration posts the keys, the organisation code
 * and the machine name along with generated key material. The result is stored in a
 * conneqt-toolbar.key file that must not contain the client ID as readable text. Validation runs
 * before anything is written or sent. The key file exists during the server call and is gone again
 * when the call fails.
 */
using System.Net;
using System.Text.Json;
using FluentValidation;
using Ixtarex.Tests.Shared;
using Ixtarex.Toolbar.Client.Registration;
using Ixtarex.Toolbar.Client.Registration.Web;
using Ixtarex.Toolbar.Client.UseCases.Registration;
using Microsoft.Extensions.DependencyInjection;

namespace Ixtarex.ToolbarClient.Registration.Tests;

public sealed class RegistrationTests : IDisposable
{
    private static readonly RegistrationRequest Request = new() { Key1 = "ABCD", Key2 = "EFGH", OrganisationCode = "A12345" };

    private readonly LocalServer _server = new();
    private readonly DirectoryInfo _userData = Directory.CreateTempSubdirectory();
    private readonly ServiceProvider _services;

    public RegistrationTests() => _services = new ServiceCollection()
        .AddRegistrationServices(_userData.FullName, _server.BaseUrl)
        .AddSingleton<RegisterUseCase>()
        .BuildServiceProvider();

    private IRegistrationService Service => _services.GetRequiredService<IRegistrationService>();

    private string KeyFile => Path.Combine(_userData.FullName, "conneqt-toolbar.key");

    [Fact]
    public async Task Registering_posts_the_machine_key_and_keeps_it_encrypted_until_removed()
    {
        // Goes through RegisterUseCase, which returns a result rather than throwing.
        var result = await _services.GetRequiredService<RegisterUseCase>().RegisterAsync(Request, default);

        Assert.True(result.IsSuccess);
        var (method, path, body) = Assert.Single(_server.Requests);
        Assert.Equal(("POST", "/client/registration"), (method, path));
        var posted = JsonDocument.Parse(body).RootElement;
        string Posted(string name) => posted.GetProperty(name).GetString()!;
        // The organisation code is posted as organisationIdentifier, next to the machine name.
        Assert.Equal(("ABCD", "EFGH", "A12345", Environment.MachineName),
            (Posted("key1"), Posted("key2"), Posted("organisationIdentifier"), Posted("machineName")));

        Assert.True(await Service.IsRegisteredAsync(default));
        var stored = (await Service.GetMachineCredentialsAsync(default)).Value;
        Assert.Equal(("A12345", Posted("clientId")), (stored.OrganisationId, stored.ClientId));
        // The stored key pair reproduces the posted localIdentifier and publicKey, so the server
        // and the file hold the same key.
        Assert.Equal(Posted("localIdentifier"), stored.KeyPair.GetThumbprint());
        Assert.Equal(Posted("publicKey"), stored.KeyPair.GetMachineInitiatedAuthenticationToken());
        // The client ID must not appear as readable text in the key file.
        Assert.DoesNotContain(stored.ClientId, File.ReadAllText(KeyFile));

        await Service.RemoveRegistrationAsync(default);

        Assert.False(await Service.IsRegisteredAsync(default));
        Assert.False(File.Exists(KeyFile));
    }

    [Fact]
    public async Task A_refused_or_unreachable_server_clears_the_key_stored_for_the_attempt()
    {
        var keyStoredDuringCall = false;
        // Records whether the key file is already on disk when the server is called, then refuses
        // with 400.
        _server.Respond = _ =>
        {
            keyStoredDuringCall = File.Exists(KeyFile);
            return (HttpStatusCode.BadRequest, []);
        };

        var refused = await Assert.ThrowsAsync<ServerErrorResponseException>(() => Service.RegisterAsync(Request, default));

        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        // The key was stored before sending, and the refusal removed it again.
        Assert.True(keyStoredDuringCall);
        Assert.False(await Service.IsRegisteredAsync(default));

        // Once the server is disposed, it is unreachable. The service throws
        // ServerUnavailableException, while the use case turns the same failure into a failure
        // result.
        _server.Dispose();
        await Assert.ThrowsAsync<ServerUnavailableException>(() => Service.RegisterAsync(Request, default));
        var result = await _services.GetRequiredService<RegisterUseCase>().RegisterAsync(Request, default);

        Assert.True(result.IsFailure);
        Assert.False(await Service.IsRegisteredAsync(default));
    }

    [Fact]
    public async Task Blank_codes_are_refused_before_anything_is_stored_or_sent()
    {
        var blank = new RegistrationRequest { Key1 = "", Key2 = "", OrganisationCode = "" };

        var refused = await Assert.ThrowsAsync<ValidationException>(() => Service.RegisterAsync(blank, default));

        // One error for each blank property, in this order.
        Assert.Equal(["Key1", "Key2", "OrganisationCode"], refused.Errors.Select(x => x.PropertyName));
        Assert.Empty(_server.Requests);
        // Nothing is written to the user data folder when validation fails.
        Assert.Empty(_userData.GetFiles());
    }

    [Fact]
    public async Task A_key_file_that_does_not_decrypt_counts_as_unregistered()
    {
        // A key file whose content does not decrypt must read as unregistered rather than
        // throwing.
        await File.WriteAllTextAsync(KeyFile, Convert.ToBase64String(new byte[64]));

        Assert.False(await Service.IsRegisteredAsync(default));
    }

    public void Dispose()
    {
        _services.Dispose();
        _server.Dispose();
        // Deletes the temporary folder along with any files the test left in it.
        _userData.Delete(true);
    }
}
