/*
 * Checks a widget's JWT against the server's signing keys and ties it to both the widget and the
 * page the request came from. The token must be signed by one of the fetched keys, be within its
 * lifetime, and carry the audience "thirdParty/widgetName". After that, the host of its widgetUri
 * claim must equal the host of the request's source URI. The token must also be a JwtSecurityToken
 * so its expiry can be read. Bad arguments throw, but every other problem, including exceptions
 * from validation, comes back as a failed Result.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Ixtarex.Toolbar.Client.Services.Server;

#endregion

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Authentication;


internal class AccessTokenValidator : IValidateApiAccessTokens {
    private IServerCommunications _server;
    private ILogger<AccessTokenValidator> _logger;

    public AccessTokenValidator(IServerCommunications server, ILogger<AccessTokenValidator> logger) {
        _server = server;
        _logger = logger;
    }

    public async Task<Result<ValidatedTokenResult>> ValidateTokenAsync(string token,
                                                                       Widget widget,
                                                                       Uri requestTokenSource,
                                                                       CancellationToken cancellationToken) {
        ArgumentException.ThrowIfNullOrWhiteSpace(token);
        ArgumentNullException.ThrowIfNull(widget);
        ArgumentNullException.ThrowIfNull(requestTokenSource);

        _logger.LogTrace("Validating token");

        // Keys are requested from the server on every call. If the fetch fails, its error text is
        // returned unchanged and no token check is attempted.
        var publicKeyFetchResult = await _server.GetSigningPublicKeyAsync(cancellationToken).ConfigureAwait(false);

        if (publicKeyFetchResult.IsFailure) {
            _logger.LogError("Failed to retrieve public key to use for token validation, error: `{Error}`",
                             publicKeyFetchResult.Error);
            return Result.Failure<ValidatedTokenResult>(publicKeyFetchResult.Error);
        }

        var tokenHandler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();

        // Example: third party "abc" and widget "notes" give the audience "abc/notes". The token's
        // aud must match this value exactly.
        var expectedAudience = widget.ThirdParty.Value + "/" + widget.Name.Value;

        try {
            // The issuer is not checked, so acceptance rests on the signing key, the audience and
            // the lifetime. ClockSkew lets exp and nbf be off by up to five minutes either way.
            var validationParameters = new TokenValidationParameters {
                ValidateIssuerSigningKey = true,
                IssuerSigningKeys        = publicKeyFetchResult.Value,
                ValidateIssuer           = false,
                ValidateAudience         = true,
                ValidAudience            = expectedAudience,
                ValidateLifetime         = true,
                ClockSkew                = TimeSpan.FromMinutes(5),
            };

            _logger.LogDebug("Starting validation of received token");

            // Throws on a bad signature, wrong audience or expired token. The catch below turns
            // any such exception into a failed Result.
            var principal = tokenHandler.ValidateToken(token, validationParameters, out var validatedToken);

            _logger.LogDebug("Successfully validated received token");

            // Extract the widgetUri claim from the JWT
            var widgetUriClaim = principal.Claims
                                          .FirstOrDefault(c => c.Type == "widgetUri")?.Value;
            // A token that passes the signature and lifetime checks is still rejected if this
            // claim is absent or blank.
            if (string.IsNullOrWhiteSpace(widgetUriClaim)) {
                _logger.LogError("JWT does not contain required 'widgetUri' claim");
                return Result.Failure<ValidatedTokenResult>("JWT missing widgetUri claim");
            }

            // Only absolute URIs parse, so a relative value in the claim is rejected.
            if (!Uri.TryCreate(widgetUriClaim, UriKind.Absolute, out var jwtUri)) {
                _logger.LogError("JWT 'widgetUri' claim is not a valid URI: {WidgetUri}", widgetUriClaim);
                return Result.Failure<ValidatedTokenResult>("JWT widgetUri claim is not a valid URI");
            }
            
            // Ignore the path, just compare the host of both URIs
            if (!string.Equals(requestTokenSource.Host, jwtUri.Host, StringComparison.OrdinalIgnoreCase)) {
                _logger.LogError(
                    "Domain mismatch between connection message widgetUri `{MessageUri}` and JWT claim `{JwtUri}`",
                    requestTokenSource, jwtUri);
                return Result.Failure<ValidatedTokenResult>("Domain of widgetUri does not match JWT claim");
            }

            // The pattern checks the runtime type and binds ValidTo in one step. Any other
            // SecurityToken type fails here.
            if (validatedToken is not System.IdentityModel.Tokens.Jwt.JwtSecurityToken { ValidTo: var validTo }) {
                _logger.LogError("JWT does not contain a valid expiry (exp) claim");
                return Result.Failure<ValidatedTokenResult>("JWT missing expiry");
            }

            // The claims are copied into a read-only list. The expiry is built from the token's
            // ValidTo.
            return Result.Success(new ValidatedTokenResult {
                Expiry = new DateTimeOffset(validTo),
                Claims = principal.Claims.ToList().AsReadOnly(),
            });
        } catch (Exception ex) {
            // Covers anything thrown inside the try, including validation failures. The exception
            // message is appended to "Invalid token: ", and nothing is logged on this path.
            return Result.Failure<ValidatedTokenResult>("Invalid token: " + ex.Message);
        }
    }
}

/// <summary>
/// Result of a successful token check: the token's claims and its expiry.
/// </summary>
public record ValidatedTokenResult {
    public required IReadOnlyCollection<System.Security.Claims.Claim> Claims {
        get;
        init;
    }

    public required DateTimeOffset Expiry {
        get;
        init;
    }
}
