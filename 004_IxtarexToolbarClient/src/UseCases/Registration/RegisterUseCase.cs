/*
 * Calls the registration service and passes its Result through unchanged, whether success or
 * failure. Any exception is instead logged and turned into a generic failure Result.
 */
using Ixtarex.Toolbar.Client.Registration;
using Microsoft.Extensions.Logging;

namespace Ixtarex.Toolbar.Client.UseCases.Registration;

public class RegisterUseCase
{
    private readonly IRegistrationService _registrationService;
    private readonly ILogger<RegisterUseCase> _logger;

    public RegisterUseCase(
        IRegistrationService registrationService,
        ILogger<RegisterUseCase> logger
    )
    {
        _registrationService = Guard.Against.Null(registrationService);
        _logger = Guard.Against.Null(logger);
    }

    public virtual async Task<CSharpFunctionalExtensions.Result> RegisterAsync(
        RegistrationRequest registrationRequest,
        CancellationToken cancellationToken        
    )
    {
        try
        {
            var checkResult = await _registrationService.RegisterAsync(
                registrationRequest,
                cancellationToken
            ).ConfigureAwait(false);

            return checkResult;
        }
        catch (Exception ex)
        {
            // This catch handles every exception, including cancellation through the token, so
            // callers only ever get a Result. Exception details reach only the log, while the
            // returned message stays generic.
            _logger.LogError(ex, "Error registering the toolbar with the registration server");

            return CSharpFunctionalExtensions.Result.Failure("There was a problem completing registration, please check the log output for more information.");
        }
    }
}
