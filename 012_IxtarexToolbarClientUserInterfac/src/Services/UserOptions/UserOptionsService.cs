/*
 * Reads and writes user-editable configuration options. Options come from UserOptionsSettings and
 * are filtered to those that apply to the current local system connection. Their values are read
 * from the application configuration. Updates are written back through the single
 * DelimitedConfigurationProvider found in the configuration root at construction.
 */
using System.Collections.ObjectModel;
using Ardalis.GuardClauses;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Ixtarex.Toolbar.Client.Integration;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.UserOptions
{
  public class UserOptionsService : IQueryUserOptions, IUpdateUserOptions
  {
    private readonly IDefineLocalSystemConnectionMetadata _localSystemConnectionMetadata;
    private readonly IConfiguration _applicationConfiguration;
    private readonly IOptions<UserOptionsSettings> _settings;
    private readonly DelimitedConfigurationProvider _provider;
    public UserOptionsService(IOptions<UserOptionsSettings> settings, IDefineLocalSystemConnectionMetadata localSystemConnectionMetadata, IConfigurationRoot applicationConfiguration)
    {
      _settings = Guard.Against.Null(settings, nameof(settings));
      _localSystemConnectionMetadata = Guard.Against.Null(localSystemConnectionMetadata, nameof(localSystemConnectionMetadata));
      _applicationConfiguration = Guard.Against.Null(applicationConfiguration, nameof(applicationConfiguration));
      // SingleOrDefault throws if more than one such provider is registered; finding none falls
      // through to the exception below.
      var typedProvider = applicationConfiguration.Providers
        .Where(x => x is DelimitedConfigurationProvider)
        .Cast<DelimitedConfigurationProvider>()
        .SingleOrDefault();
      _provider = typedProvider ?? throw new InvalidOperationException("Unable to locate an instance of a DelimitedConfigurationProvider");
    }


    public bool HasOptions()
    {
      return GetOptions().Count > 0;
    }

    public bool IsMissingMandatoryValues()
    {
      // True when any applicable option marked required has a null, empty or whitespace value.
      return GetValues()
        .Any(x => x.Key.IsRequired && string.IsNullOrWhiteSpace(x.Value));
    }

    public Dictionary<UserOption, string> GetValues()
    {
      var keysToReturn = GetOptions();

      var values = new Dictionary<UserOption, string>(keysToReturn.Count);
      foreach (var options in keysToReturn)
      {
        // An option whose key is missing from the configuration gets a null value.
        var currentValue = _applicationConfiguration[options.Key];
        values.Add(options, currentValue);
      }

      return values;
    }

    public async Task UpdateValuesAsync(IDictionary<UserOption, string> values)
    {
      // Throws if two supplied options share the same key.
      var dictionary = values.ToDictionary(x => x.Key.Key, x => x.Value);
      // Every configured option is included, not only those that apply to the current connection,
      // so the write covers all keys. Supplied values win, and current configuration values fill
      // the rest. For example, with configured keys A and B and only A supplied, the write is
      // A=new value and B=current value.
      foreach (var userOption in _settings.Value.Values)
      {
        if (!dictionary.ContainsKey(userOption.Key))
        {
          var currentValue = _applicationConfiguration[userOption.Key];
          dictionary.Add(userOption.Key, currentValue);
        }
      }

      await _provider.WriteAsync(dictionary).ConfigureAwait(false);
    }

    private ReadOnlyCollection<UserOption> GetOptions()
    {
      var currentLocalSystemConnectionName = _localSystemConnectionMetadata.GetLocalSystemStringName();

      // Options with a blank connection apply everywhere; others apply only when they match the
      // current connection name, ignoring case. For example, with options A (blank), B ("X") and C
      // ("Y") and a current name of "x", A and B are returned.
      var options = _settings.Value.Values
        .Where(x => string.IsNullOrWhiteSpace(x.LocalSystemConnection) ||
                    string.Equals(currentLocalSystemConnectionName, x.LocalSystemConnection, StringComparison.CurrentCultureIgnoreCase))
        .ToList();
      return options.AsReadOnly();
    }
  }
}
