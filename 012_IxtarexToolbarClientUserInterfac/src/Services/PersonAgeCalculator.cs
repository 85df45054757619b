using NodaTime;

namespace Ixtarex.Toolbar.Client.UserInterface.Services;

/// <summary>
/// Calculates age based on given dates. 
/// </summary>
public static class PersonAgeCalculator
{
    /// <summary>
    /// This is null when the time zone database has no London entry; the calculation then skips the
    /// zone step and uses the dates as supplied.
    /// </summary>
    private static readonly DateTimeZone? BritishDateTimeZone = DateTimeZoneProviders.Tzdb.GetZoneOrNull("Europe/London");

    /// <summary>
    /// Calculates the person's age based on the supplied date of birth and the current time.
    /// </summary>
    /// <param name="dateOfBirth">The person's date of birth</param>
    /// <param name="systemClock">The system clock to use to work out the current time</param>
    /// <returns>The age of a person</returns>
    /// <remarks>
    /// This method does not lean on the C# version of time and instead uses NodaTime. When the London timezone
    /// cannot be found the dates are used as supplied, so the calculation may be off slightly.
    /// </remarks>
    public static string CalculateAge(DateTime dateOfBirth, IClock systemClock) => 
        CalculateDifference(dateOfBirth, systemClock.GetCurrentInstant().ToDateTimeUtc());

    /// <summary>
    /// Calculates the person's age based on the supplied date of birth and date of death.
    /// </summary>
    /// <param name="dateOfBirth">The person's date of birth</param>
    /// <param name="dateOfDeath">The person's date of death</param>
    /// <returns>The age of a person</returns>
    public static string CalculateAge(DateTime dateOfBirth, DateTime dateOfDeath) =>
        CalculateDifference(dateOfBirth, dateOfDeath);

    /// <summary>
    /// Calculate the difference between a date of birth and the reference date, expressing the difference
    /// as an age string. 
    /// </summary>
    private static string CalculateDifference(DateTime dateOfBirth, DateTime referenceDate)
    {
        var birthDate = LocalDateTime.FromDateTime(dateOfBirth);
        var currentDate = LocalDateTime.FromDateTime(referenceDate);
        
        if (BritishDateTimeZone is not null)
        {
            // InZoneLeniently maps times that fall in a clock-change gap forward and picks one of
            // the two readings for ambiguous times, so a birth time during a transition never
            // throws.
            birthDate = birthDate.InZoneLeniently(BritishDateTimeZone).LocalDateTime;
            currentDate = referenceDate.Kind == DateTimeKind.Utc
                ? Instant.FromDateTimeUtc(referenceDate).InZone(BritishDateTimeZone).LocalDateTime
                : currentDate.InZoneLeniently(BritishDateTimeZone).LocalDateTime;    
        }

        // Whole years only, so a person one day short of their eighteenth birthday counts as 17
        // and drops into the finer-grained branches below.
        var ageInYears = Period.Between(birthDate, currentDate, PeriodUnits.Years).Years;

        if (ageInYears >= 18)
            return $"{ageInYears}y";

        // The branches run from finest to coarsest and each returns early, so their order matters.
        // For example, a 90 minute old baby shows "90min", 30 hours shows "30hrs" and 10 days
        // shows "10d".
        if (Period.Between(birthDate, currentDate, PeriodUnits.Hours).Hours < 2)
            return $"{Period.Between(birthDate, currentDate, PeriodUnits.Minutes).Minutes}min";

        if (Period.Between(birthDate, currentDate, PeriodUnits.Days).Days < 2)
            return $"{Period.Between(birthDate, currentDate, PeriodUnits.Hours).Hours}hrs";

        // Under four weeks the age is shown in days, so 27 days shows as "27d" rather than "3w
        // 6d".
        if (Period.Between(birthDate, currentDate, PeriodUnits.Weeks).Weeks < 4)
            return $"{Period.Between(birthDate, currentDate, PeriodUnits.Days).Days}d";

        if (ageInYears < 1)
        {
            var ageInWeeks = Period.Between(birthDate, currentDate, PeriodUnits.Weeks | PeriodUnits.Days);
            // The days part is dropped when it is zero, so 6 weeks exactly shows "6w" and 6 weeks
            // 3 days shows "6w 3d".
            return ageInWeeks.Days == 0 ? $"{ageInWeeks.Weeks}w" : $"{ageInWeeks.Weeks}w {ageInWeeks.Days}d";
        }

        if (ageInYears < 2)
        {
            var ageInMonths = Period.Between(birthDate, currentDate, PeriodUnits.Months | PeriodUnits.Days);
            // From the first birthday up to the second, 14 months and 5 days shows as "14m 5d".
            return ageInMonths.Days == 0 ? $"{ageInMonths.Months}m" : $"{ageInMonths.Months}m {ageInMonths.Days}d";
        }

        // This is always true here because ages of 18 and over returned earlier. The fallback
        // below is reached only if that earlier check changes.
        if (ageInYears < 18)
        {
            var ageInYearsWithMonths = Period.Between(birthDate, currentDate, PeriodUnits.Years | PeriodUnits.Months);
            return ageInYearsWithMonths.Months == 0
                ? $"{ageInYearsWithMonths.Years}y" : $"{ageInYearsWithMonths.Years}y {ageInYearsWithMonths.Months}m";
        }
        
        return "Unknown";
    }
}
