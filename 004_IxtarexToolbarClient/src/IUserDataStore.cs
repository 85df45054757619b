/*
 * Key-value string storage for user data, with a try-get read and a setter.
 */
namespace Ixtarex.Toolbar.Client;

public interface IUserDataStore
{
    bool TryGetValue(string key, out string? value);
    void SetValue(string key, string value);
}
