/*
 * Immutable wrapper for one comment string; two instances are equal when their strings match.
 */
namespace Ixtarex.Toolbar.Client.Web.Models.Altatec;

public record AltatecConsultationComment(string Value);
