/*
 * File to import as an attachment, read through a file-system abstraction, plus its MIME type.
 */
using System.IO.Abstractions;

namespace Ixtarex.Toolbar.Client;

public record ImportAttachment(IFileInfo SourceFile, string MimeType);
