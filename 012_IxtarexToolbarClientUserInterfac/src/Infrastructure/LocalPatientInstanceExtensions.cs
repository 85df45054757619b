using System.Text;

namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

public static class LocalPatientInstanceExtensions
{
    /// <summary>
    /// Generates a string that can be used to describe the patient in a UI control.
    /// <para>
    /// Title text is included where present. No diagnostic details are included
    /// </para>
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string GetDisplayName(this LocalPatientInstance value)
    {
        // A null patient gives an empty string.
        if (null == value)
        {
            return string.Empty;
        }

        // Parts that are missing count as empty and are trimmed, so the separator and brackets
        // appear only when their part has text.
        var lastName = (value.LastName.HasValue ? value.LastName.Value.Value : string.Empty).Trim();
        var firstName = (value.FirstName.HasValue ? value.FirstName.Value.Value : string.Empty).Trim();
        var title = (value.Title.HasValue ? value.Title.Value.Value : string.Empty).Trim();

        var stringBuilder = new StringBuilder();
        stringBuilder.Append(lastName.ToUpperInvariant());
        // The comma is added only when both names are present. For example, "smith", "Anne", "Dr"
        // gives "SMITH, Anne (Dr)", and a first name alone gives "Anne".
        if (stringBuilder.Length > 0 && !string.IsNullOrWhiteSpace(firstName))
        {
            stringBuilder.Append(", ");
        }
        stringBuilder.Append(firstName);
        if (!string.IsNullOrWhiteSpace(title))
        {
            stringBuilder.Append(" (").Append(title).Append(")");
        }

        // The final trim removes the leading space left when only a title is present, so the
        // result is "(Dr)".
        return stringBuilder.ToString().Trim();
    }
}
