namespace Ixtarex.Toolbar.Client.Services.Server;

public class PendingMessageResponse
{
    public PendingMessage[] PendingMessages { get; set; } = [];
}

/// <summary>
/// A message waiting to be filed into a patient record.
/// </summary>
public class PendingMessage
{
    public string MessageId { get; set; } = string.Empty;
    public DateTimeOffset EffectiveTime { get; set; }
    public string Topic { get; set; } = string.Empty;
    public Sender Sender { get; set; } = new();
    public Subject? Subject { get; set; }
    public Body? Body { get; set; }
    public Attachment[] Attachments { get; set; } = [];
    public CodedDataItem[]? CodedDataItems { get; set; }
}

/// <summary>
/// The sending third party; its id value is the client id its credentials are kept under.
/// </summary>
public class Sender
{
    public Id Id { get; set; } = new();
    public string? Name { get; set; }
}

public class Subject
{
    public Id? Id { get; set; }
}

/// <summary>
/// An identifier and its type, e.g. "VerifiedNhsNumber".
/// </summary>
public class Id
{
    public string Value { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
}

public class Body
{
    public string? Content { get; set; }
}

public class Attachment
{
    public string Id { get; set; } = string.Empty;
    public string MimeType { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public Links _links { get; set; } = new();
}

public class Links
{
    public Link Self { get; set; } = new();
}

public class Link
{
    public Uri Href { get; set; } = null!;
}

public class CodedDataItem
{
    public string Code { get; set; } = string.Empty;
    public decimal? Value { get; set; }
    public string? Units { get; set; }
    public string? AdditionalText { get; set; }
}
