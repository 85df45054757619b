/*
 * Typed wrapper around an attachment identifier string, compared by value.
 */
namespace Ixtarex.Toolbar.Client;

public record AttachmentId(string Value);
