/*
 * Defines a one-member enum; SNOMED, its only value, is zero.
 */
using System.Text.Json.Serialization;

namespace Ixtarex.Toolbar.Client.Web.Models.Tpp;

public enum TppCodingSystem
{
    SNOMED,
}
