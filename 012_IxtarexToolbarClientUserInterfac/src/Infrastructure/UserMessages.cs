using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Concurrent;
using System.Text;




namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

/// <summary>
/// Resolves UI control internal message strings by looking them up from the application resource file
/// </summary>
/// 
public class UserMessages
{
    private readonly ILogger<UserMessages> _logger;


    /// <summary>
    /// Initialise this UserMessages class
    /// </summary>
    /// 
    public UserMessages(ILogger<UserMessages> logger)
    {
        _logger = logger ?? new NullLogger<UserMessages>();
    }


    #region Methods



    /// <summary>
    /// Returns the resolved text string for this enumerated value
    /// </summary>
    /// <typeparam name="T">The enumerated type</typeparam>
    /// <param name="value">The enumerated value corresponding to a specific message</param>
    /// 
    public string GetMessage<T>(T value) where T : struct, Enum
    {
        _logger.LogDebug("Locating user message for enum {EnumValue} from resource file", value);
        var type = value.GetType();
        var name = type.Name;
        // A value with no named member yields a null name, producing a key like "UserMessageType."
        // that falls back.
        var field = Enum.GetName(value);
        var cultureInfo = System.Threading.Thread.CurrentThread.CurrentUICulture;
        var resourceKey = name + "." + field;

        _logger.LogDebug("Calculated message lookup key as {EnumMessageKey}", resourceKey);
        _logger.LogDebug("Current culture to use for lookup is {Culture}", cultureInfo);

        // A missing key returns FallbackMessage instead of null, so callers always get text.
        var localisedMessage = Properties.Resources.ResourceManager.GetString(resourceKey, cultureInfo)
                               ?? Properties.Resources.FallbackMessage;

        _logger.LogDebug("Returning message {Message}", localisedMessage);
        return localisedMessage;
    }

    #endregion // Methods
}
