namespace Ixtarex.Toolbar.Client.Services.Server;

/// <summary>
/// A code the user hands to a third party to approve it for instant messaging.
/// </summary>
public class InstantMessagingAccessCodeResponse
{
    public string Code { get; set; } = string.Empty;
    public DateTime ExpiryTime { get; set; }
}

public class InstantMessagingApprovedApplicationsResponse
{
    public InstantMessagingApprovedApplication[] Applications { get; set; } = [];
}

public class InstantMessagingApprovedApplication
{
    public string Id { get; set; } = string.Empty;
    public string? SystemName { get; set; }
    public string? ProviderName { get; set; }
    public DateTimeOffset UpdatedTimestamp { get; set; }
    public DateTimeOffset? LatestMessageTimestamp { get; set; }
}
