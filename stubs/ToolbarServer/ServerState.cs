// Stand-in for the backend toolbar server: its in-memory state, seeded from toolbar-server.json, and the
// check of the machine-signed bearer tokens against the public keys that registration stored.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ToolbarServer;

public class SeedData
{
    public JwtSeed Jwt { get; set; } = new();
    public EulaSeed Eula { get; set; } = new();
    public TimeSpan AccessCodeLifetime { get; set; } = TimeSpan.FromMinutes(10);
    public List<OrganisationSeed> Organisations { get; set; } = [];
    public List<WidgetSeed> Widgets { get; set; } = [];
    public List<MessageSeed> Messages { get; set; } = [];
    public List<ApplicationSeed> Applications { get; set; } = [];
    public JsonElement Altatec { get; set; }
    public UpdateSeed? Update { get; set; }
}

public class JwtSeed
{
    public string Issuer { get; set; } = "";
    public string Audience { get; set; } = "";
}

public class EulaSeed
{
    public Guid Id { get; set; }
    public string Version { get; set; } = "";
    public string Text { get; set; } = "";
}

public class OrganisationSeed
{
    public string Id { get; set; } = "";
    public string Key1 { get; set; } = "";
    public string Key2 { get; set; } = "";
    public List<CredentialSeed> Credentials { get; set; } = [];
    public List<string> BlockedWidgets { get; set; } = [];
}

public class CredentialSeed
{
    public string ClientId { get; set; } = "";
    public string SystemIdentifier { get; set; } = "";
    public string ApiKey { get; set; } = "";
    public string? CredentialsUniqueIdentifier { get; set; }
}

public class WidgetSeed
{
    public string Id { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string Icon { get; set; } = "";
    public bool RequiresUserData { get; set; }
    public bool RequiresPatientData { get; set; }
    public bool RequiresWebMessaging { get; set; }
    public string[] CallbackRegisteredEvents { get; set; } = [];
    public Uri LaunchUrl { get; set; } = null!;
    public string[] AlertForPatients { get; set; } = [];
    public JsonElement? CustomIcon { get; set; }
}

public class MessageSeed
{
    public string MessageId { get; set; } = "";
    public string OrganisationId { get; set; } = "";
    public bool Instant { get; set; }
    public DateTimeOffset EffectiveTime { get; set; }
    public string Topic { get; set; } = "";
    public JsonElement Sender { get; set; }
    public JsonElement? Subject { get; set; }
    public JsonElement? Body { get; set; }
    public List<AttachmentSeed> Attachments { get; set; } = [];
    public JsonElement? CodedDataItems { get; set; }
    public string Status { get; set; } = "PENDING";
    public string? Comment { get; set; }
    public string? SubStatus { get; set; }
}

public class AttachmentSeed
{
    public string Id { get; set; } = "";
    public string MimeType { get; set; } = "";
    public string FileName { get; set; } = "";
    public string Content { get; set; } = "";
}

public class ApplicationSeed
{
    public string Id { get; set; } = "";
    public string OrganisationId { get; set; } = "";
    public string? SystemName { get; set; }
    public string? ProviderName { get; set; }
    public DateTimeOffset UpdatedTimestamp { get; set; }
    public DateTimeOffset? LatestMessageTimestamp { get; set; }
}

public class UpdateSeed
{
    public Version Version { get; set; } = new();
    public bool Required { get; set; }
    public string FileName { get; set; } = "";
    public string Content { get; set; } = "";
}

/// <summary>A registered machine: its client id, organisation and the public key its tokens are signed with.</summary>
public record Registration(string ClientId, string OrganisationId, string LocalIdentifier, byte[] PublicKey);

/// <summary>The caller of an authenticated route: the machine, and the user named in its token, if any.</summary>
public record Caller(Registration Machine, string OrganisationId, string? UserName);

public class ServerState
{
    private static readonly JsonSerializerOptions ReadOptions = new(JsonSerializerDefaults.Web);

    private readonly ConcurrentDictionary<string, Registration> _registrations = new();
    private readonly ConcurrentDictionary<(string Org, string User), Guid> _acceptedEulas = new();

    public ServerState(SeedData seed)
    {
        Seed = seed;
    }

    public SeedData Seed { get; }

    /// <summary>The server's own key, which signs the tokens handed to widgets in their launch URLs.</summary>
    public RSA SigningKey { get; } = RSA.Create(2048);

    public string SigningKeyId { get; } = Guid.NewGuid().ToString("N");

    public List<string> AuditEvents { get; } = [];

    public static ServerState Load(string path) =>
        new(JsonSerializer.Deserialize<SeedData>(File.ReadAllText(path), ReadOptions)
            ?? throw new InvalidDataException($"No seed data in {path}"));

    public OrganisationSeed? FindOrganisation(string id) =>
        Seed.Organisations.FirstOrDefault(x => string.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase));

    public void Register(Registration registration)
    {
        foreach (var old in _registrations.Values.Where(x => x.ClientId == registration.ClientId))
        {
            _registrations.TryRemove(old.LocalIdentifier, out _);
        }

        _registrations[registration.LocalIdentifier] = registration;
    }

    /// <summary>The JWK thumbprint of an RSA public key (RFC 7638), as hex with dashes, as clients name their keys.</summary>
    public static string Thumbprint(RSA key)
    {
        var parameters = key.ExportParameters(false);
        var json = $"{{\"e\":\"{Base64Url.EncodeToString(parameters.Exponent)}\",\"kty\":\"RSA\",\"n\":\"{Base64Url.EncodeToString(parameters.Modulus)}\"}}";
        return BitConverter.ToString(SHA256.HashData(Encoding.UTF8.GetBytes(json)));
    }

    /// <summary>
    /// Finds the registration named by the token's kid, verifies the RS256 signature with its public key
    /// and checks issuer, audience and lifetime. Null for a missing or bad token.
    /// </summary>
    public Caller? Authenticate(string? authorization)
    {
        if (authorization is null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        var parts = authorization[7..].Trim().Split('.');
        if (parts.Length != 3)
        {
            return null;
        }

        try
        {
            using var header = JsonDocument.Parse(Base64Url.DecodeFromChars(parts[0]));
            if (header.RootElement.GetProperty("alg").GetString() != "RS256"
                || !_registrations.TryGetValue(header.RootElement.GetProperty("kid").GetString() ?? "", out var machine))
            {
                return null;
            }

            using var rsa = RSA.Create();
            rsa.ImportRSAPublicKey(machine.PublicKey, out _);
            var signed = Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]);
            if (!rsa.VerifyData(signed, Base64Url.DecodeFromChars(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            {
                return null;
            }

            using var payload = JsonDocument.Parse(Base64Url.DecodeFromChars(parts[1]));
            var claims = payload.RootElement;
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var skew = 60;
            if (claims.GetProperty("exp").GetInt64() + skew < now
                || (claims.TryGetProperty("nbf", out var nbf) && nbf.GetInt64() - skew > now)
                || Claim(claims, "iss") != Seed.Jwt.Issuer
                || !Audiences(claims).Contains(Seed.Jwt.Audience))
            {
                return null;
            }

            return new Caller(machine,
                Claim(claims, "https://dalrirel.io/org_id") ?? machine.OrganisationId,
                Claim(claims, "https://dalrirel.io/username"));
        }
        catch (Exception ex) when (ex is FormatException or JsonException or CryptographicException
                                       or KeyNotFoundException or InvalidOperationException)
        {
            return null;
        }
    }

    public string EulaStatus(string organisationId, string userName)
    {
        if (!_acceptedEulas.TryGetValue((organisationId.ToUpperInvariant(), userName.ToUpperInvariant()), out var accepted))
        {
            return "NeverAccepted";
        }

        return accepted == Seed.Eula.Id ? "Accepted" : "RequiresUpdate";
    }

    public void AcceptEula(string organisationId, string userName, Guid licence) =>
        _acceptedEulas[(organisationId.ToUpperInvariant(), userName.ToUpperInvariant())] = licence;

    /// <summary>Signs a token for a widget: its audience is "{third party}/{display name}" and widgetUri its page.</summary>
    public string CreateWidgetToken(WidgetSeed widget, string? subject, TimeSpan lifetime)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var header = JsonSerializer.SerializeToUtf8Bytes(new { alg = "RS256", typ = "JWT", kid = SigningKeyId });
        var payload = JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object?>
        {
            ["iss"] = Seed.Jwt.Issuer,
            ["aud"] = widget.Id.Split('/')[0] + "/" + widget.DisplayName,
            ["sub"] = subject,
            ["widgetUri"] = widget.LaunchUrl.ToString(),
            ["iat"] = now,
            ["nbf"] = now,
            ["exp"] = now + (long)lifetime.TotalSeconds,
        });
        var unsigned = Base64Url.EncodeToString(header) + "." + Base64Url.EncodeToString(payload);
        var signature = SigningKey.SignData(Encoding.ASCII.GetBytes(unsigned), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return unsigned + "." + Base64Url.EncodeToString(signature);
    }

    public object PublicJwk()
    {
        var parameters = SigningKey.ExportParameters(false);
        return new
        {
            kty = "RSA",
            kid = SigningKeyId,
            use = "sig",
            alg = "RS256",
            n = Base64Url.EncodeToString(parameters.Modulus),
            e = Base64Url.EncodeToString(parameters.Exponent),
        };
    }

    private static string? Claim(JsonElement claims, string name) =>
        claims.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    private static IEnumerable<string?> Audiences(JsonElement claims) =>
        !claims.TryGetProperty("aud", out var aud) ? []
        : aud.ValueKind == JsonValueKind.Array ? aud.EnumerateArray().Select(x => x.GetString())
        : [aud.GetString()];
}
