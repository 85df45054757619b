/*
 * Turns strings into Maybe values, treating null, empty and whitespace-only input as None; the
 * factory overload calls its factory only for non-blank input, so "  " gives None untouched.
 */
using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client;

public static class StringExtensions
{
    public static Maybe<string> ToMaybe(this string value)
    {
        return string.IsNullOrWhiteSpace(value)
            ? Maybe<string>.None
            : value;
    }

    public static Maybe<T> ToMaybe<T>(this string value, Func<string, T> factory)
    {
        return string.IsNullOrWhiteSpace(value)
            ? Maybe<T>.None
            : factory(value);
    }

    public static bool IsNotNullOrWhiteSpace(this string value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }
}
