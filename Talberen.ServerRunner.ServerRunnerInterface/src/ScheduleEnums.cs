namespace Talberen.ServerRunner.ServerRunnerInterface
{
    /// <summary>
    /// Days of the week of a job trigger, as JobInfoXML converts them to and from cron text.
    /// </summary>
    public enum DaysOfWeek
    {
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday
    }

    /// <summary>
    /// Months of the year of a job trigger; month numbers 1 to 12 map directly to values.
    /// </summary>
    public enum MonthsOfTheYear
    {
        January = 1,
        February,
        March,
        April,
        May,
        June,
        July,
        August,
        September,
        October,
        November,
        December
    }
}
