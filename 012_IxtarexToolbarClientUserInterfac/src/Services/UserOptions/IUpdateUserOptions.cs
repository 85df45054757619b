namespace Ixtarex.Toolbar.Client.UserInterface.Services.UserOptions;

/// <summary>
/// Reads and saves the values of the user options.
/// </summary>
public interface IUpdateUserOptions
{
    Dictionary<UserOption, string> GetValues();

    Task UpdateValuesAsync(IDictionary<UserOption, string> values);
}
