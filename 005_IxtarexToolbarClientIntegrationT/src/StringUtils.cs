/*
 * Masks all but the trailing characters of a string: "123456789" with 4 unmasked gives
 * "*****6789". Null, empty or four-or-fewer-character strings come back unchanged.
 */
namespace Ixtarex.Toolbar.Client.Integration.Tpp;

internal static class StringUtils
{
    internal static string MaskStart(this string source, int numberOfCharactersUnmasked, char mask = '*')
    {
        if (string.IsNullOrEmpty(source) || source.Length <= 4)
            return source;

        var maskString = new string(mask, source.Length - numberOfCharactersUnmasked);
        var unmaskedString = source.Substring(source.Length - numberOfCharactersUnmasked, numberOfCharactersUnmasked);
        var maskedString = maskString + unmaskedString;

        return maskedString;
    }
}
