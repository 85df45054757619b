/*
 * Tracks a code's expiry and exposes it as a numeric range whose tick counts are negated, so
 * Current falls from Maximum at creation to Minimum at expiry; None has no expiry and counts as
 * already expired.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs.PreApprovedMessaging;

public class CodeLifetimeModel
{
    #region Backing fields

    private readonly DateTime? _expires;

    #endregion
    
    #region Public properties

    public double Minimum { get; private set; }
    public double Maximum { get; private set; }
    /// <summary>
    /// Example: a code created at tick 1000 that expires at tick 1600 gives Minimum -1600 and
    /// Maximum -1000; at tick 1300 Current is -1300, halfway. With no expiry, all three values are
    /// 0.
    /// </summary>
    public double Current => _expires.HasValue
        ? DateTime.UtcNow.Ticks * -1
        : 0;

    #endregion

    #region Public methods

    /// <summary>
    /// True once now plus the tolerance reaches the expiry, and always true when there is no
    /// expiry; HasExpired uses a zero tolerance.
    /// </summary>
    public bool IsExpiring(TimeSpan tolerance)
    {
        if (_expires.HasValue)
        {
            var controlDate = DateTime.UtcNow.Add(tolerance);
            return controlDate >= _expires;
        }

        return true;
    }

    public bool HasExpired() => IsExpiring(TimeSpan.Zero);

    #endregion

    #region Initialization

    private CodeLifetimeModel() { }
    
    public CodeLifetimeModel(DateTime expires)
    {
        _expires = expires;

        var now = DateTime.UtcNow.Ticks;
        var expiry = expires.Ticks;

        Minimum = expiry * -1;
        Maximum = now * -1;
    }

    public static CodeLifetimeModel None = new CodeLifetimeModel();

    #endregion
}
