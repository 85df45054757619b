/*
 * Turns the machine's registered credentials and the current user's claims into a signed JWT,
 * returned as an Authorization header value of the form "Bearer <token>". CreateAccessTokenAsync
 * loads the credentials and hands a copy of the user's claims to CreateJwt. CreateJwt fills in
 * missing identity claims, signs with RS256 and reports the outcome as a Result. Missing
 * credentials and a failed signing both yield an empty Maybe rather than an exception.
 */
#nullable enable
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using NodaTime;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Registration;
using Ixtarex.Toolbar.Client.Registration.Storage;

namespace Ixtarex.Toolbar.Client.Integration.Authentication;

/// <summary>
/// <see cref="ICreateApiAccessTokens" /> implementation for creating access tokens using the machine's registered credentials.
/// </summary>
public class JwtAccessTokenFactory : ICreateApiAccessTokens
{
    private readonly IClock _clock;
    private readonly JwtAccessTokenSettings _settings;
    private readonly IRegistrationService _registrationService;
    private readonly ILogger<JwtAccessTokenFactory> _logger;

    public JwtAccessTokenFactory(
        IClock clock,
        IOptions<JwtAccessTokenSettings> configuration,
        IRegistrationService registrationService,
        ILogger<JwtAccessTokenFactory>? logger)
    {
        this._clock = Guard.Against.Null(clock);
        this._registrationService = Guard.Against.Null(registrationService);
        // A null logger is replaced, so later logging calls need no null checks.
        this._logger = logger ?? new NullLogger<JwtAccessTokenFactory>();

        var settings = configuration.Value;
        // Throws when Audience is null, empty or whitespace. Issuer and lifetime are not checked
        // here.
        this._settings = Guard.Against.NullOrInvalidInput(settings,
            nameof(settings),
            x => !string.IsNullOrWhiteSpace(x.Audience),
            "Provided settings must contain a populated JWT audience");
    }

    /// <inheritdoc/>
    public virtual async Task<Maybe<ApiAccessToken>> CreateAccessTokenAsync(
        ToolbarUserPrincipal principalUser,
        CancellationToken cancellationToken)
    {
        var credentials = await _registrationService.GetMachineCredentialsAsync(cancellationToken).ConfigureAwait(false);

        if (credentials.HasNoValue)
        {
            this._logger.LogError("Unable to load a public/private key pair to use for authentication, please ensure the local machine has been registered correctly.");
            return Maybe<ApiAccessToken>.None;
        }

        // The collection expression builds a new list, so the claims removed or added in CreateJwt
        // leave the principal unchanged.
        var jwtResult = this.CreateJwt([..principalUser.Claims], credentials.Value);

        if (jwtResult.IsFailure)
        {
            return Maybe<ApiAccessToken>.None;
        }

        var result = new ApiAccessToken(
            new ApiAccessTokenKey("Authorization"),
            new ApiAccessTokenValue($"Bearer {jwtResult.Value}"));

        return result;
    }

    private Result<string> CreateJwt(List<Claim> claims, MachineCredentials credentials)
    {
        try
        {
            var external = new[]
            {
                "jti",
            };

            // Any incoming jti claim is dropped and a fresh GUID-based one is added, so each token
            // gets its own id even when the user's claims already carry one.
            claims = claims.Where(x => !external.Contains(x.Type)).ToList();

            claims.Add(new Claim("jti", Guid.NewGuid().ToString()));

            var orgIdClaim = claims.FirstOrDefault(x => x.Type == "https://dalrirel.io/org_id");
            var orgId = orgIdClaim?.Value ?? credentials.OrganisationId;

            // AddIfMissing keeps claims the user already has, so these values only fill gaps. For
            // example, a user who already has an org id claim keeps it, and the credentials'
            // OrganisationId goes unused.
            claims.AddIfMissing(new Claim("https://dalrirel.io/client_id", credentials.ClientId));
            claims.AddIfMissing(new Claim("https://dalrirel.io/org_id", orgId));
            claims.AddIfMissing(new Claim("https://dalrirel.io/org_id_type", OrganisationIdType.OdsOrganisationId));
            claims.AddIfMissing(new Claim("sub", credentials.ClientId));

            var subject = new ClaimsIdentity(claims);

            var now = _clock.GetCurrentInstant().ToDateTimeUtc();

            var tokenHandler = new JwtSecurityTokenHandler();
            // Clearing the map writes claim types into the token exactly as given, instead of
            // letting the handler rename them.
            tokenHandler.OutboundClaimTypeMap.Clear();

            var signingCredentials = new SigningCredentials(credentials.GetKeyUsedForSigning(),
                SecurityAlgorithms.RsaSha256);

            // Not-before and issued-at are both set to now, and expiry is now plus Lifetime. With
            // the 30-minute default, a token made at 10:00 expires at 10:30.
            var token = tokenHandler.CreateJwtSecurityToken(
                this._settings.IssuerName,
                this._settings.Audience,
                subject,
                now,
                now.Add(this._settings.Lifetime),
                now,
                signingCredentials);

            var tokenString = tokenHandler.WriteToken(token);

            return Result.Success(tokenString);
        }
        catch (SecurityTokenException generalSecurityTokenException)
        {
            // Only SecurityTokenException becomes a failure result; other exceptions propagate to
            // the caller.
            _logger.LogError(generalSecurityTokenException, "Failed to create client JWT access token");
            return Result.Failure<string>("Failed to create client JWT access token");
        }
    }
}
