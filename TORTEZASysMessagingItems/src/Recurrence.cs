using System;
using Microsoft.Exchange.WebServices.Data;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// How often an item recurs. The parts name the kinds differently; names that mean the same
    /// kind share one value (0 daily, 1 weekly, 2 monthly, 3 yearly).
    /// </summary>
    public enum RecType
    {
        Daily = 0,
        Day = Daily,
        DAILY = Daily,
        Weekly = 1,
        Week = Weekly,
        WEELKY = Weekly,
        Monthly = 2,
        Month = Monthly,
        MONTHLY = Monthly,
        RegenMonthly = Monthly,
        Yearly = 3,
        Year = Yearly,
        YEARLY = Yearly
    }

    /// <summary>
    /// Whether a monthly or yearly recurrence falls on a day of the month (Absolute) or on a
    /// weekday of a given week (Week_Day).
    /// </summary>
    public enum RecSubType
    {
        Absolute = 0,
        Day = Absolute,
        REL_DOM = Absolute,
        Daily_monthly = Absolute,
        Daily_yearly = Absolute,
        Week_Day = 1,
        REL_WEEK = Week_Day,
        RegenMonthly = Week_Day
    }

    /// <summary>
    /// The state of a task; names that mean the same state share one value.
    /// </summary>
    public enum Status
    {
        NotStarted = 0,
        NotStart = NotStarted,
        NOTSTARTED = NotStarted,
        InProgress = 1,
        INPROGRESS = InProgress,
        Completed = 2,
        COMPLETED = Completed,
        WaitingForOtherPerson = 3,
        WaitingForSomeone = WaitingForOtherPerson,
        WAITINGONOTHERS = WaitingForOtherPerson,
        Deferred = 4,
        DEFERRED = Deferred
    }

    /// <summary>
    /// The months, numbered from 1 like the mail server's.
    /// </summary>
    public enum Months
    {
        January = 1, February, March, April, May, June, July, August, September, October, November, December
    }

    /// <summary>
    /// The recurrence of an appointment or a task: the kind, the range, and the pattern of that
    /// kind.
    /// </summary>
    [Serializable]
    public class Recurrence
    {
        public RecType RecurrencePattern;
        public int Duration;
        public DateTime RecurrenceStartDate, RecurrenceEndDate;
        public Daily DailyRecurrence;
        public Weekly WeeklyRecurrence;
        public Monthly MonthlyRecurrence;
        public Yearly YearlyRecurrence;
    }

    /// <summary>
    /// What every pattern has: the interval and how it ends (after Occurrence times, by the
    /// recurrence's end date, or never).
    /// </summary>
    [Serializable]
    public abstract class RecurrencePatternBase
    {
        public int Interval, Occurrence;
        public bool EndBy, EndAfter, NoEndDate;
    }

    [Serializable]
    public class Daily : RecurrencePatternBase
    {
    }

    /// <summary>
    /// WeekDays lists the days, each followed by ';' ("Monday;Wednesday;").
    /// </summary>
    [Serializable]
    public class Weekly : RecurrencePatternBase
    {
        public string WeekDays;
    }

    [Serializable]
    public class Monthly : RecurrencePatternBase
    {
        public RecSubType RecSubType;
        public string DayOfMonth, Week_Day;
        public int Week;
    }

    /// <summary>
    /// The month, and the weekday and week of a relative pattern, in the mail server's terms.
    /// </summary>
    [Serializable]
    public class Yearly : RecurrencePatternBase
    {
        public RecSubType RecSubType;
        public string DayOfMonth;
        public Month MonthOfYearEnum;
        public DayOfTheWeek WeekDaysEnum;
        public DayOfTheWeekIndex WeekEnum;
    }
}
