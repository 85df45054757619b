/*
 * Pairs an access token key with its value as one record.
 */
namespace Ixtarex.Toolbar.Client;

public record ApiAccessToken(ApiAccessTokenKey Key, ApiAccessTokenValue Value);
