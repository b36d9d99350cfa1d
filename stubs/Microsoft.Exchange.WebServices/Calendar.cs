// Stand-in for the EWS Managed API's Appointment, Task, attendees and recurrence patterns
// (Microsoft.Exchange.WebServices.Data), kept in the mailboxes of MailStore.cs; not the published
// library. Written from this project's callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Appointments and tasks keep their fields in the item's property bag under property names,
    /// and their constructors create the attendee and company lists. OnSaving stamps the item class
    /// and, when none is set, makes the mailbox the organizer or owner. Time zones are stored by id
    /// and looked up again on each read. Recurrence holds at most one of an end date and an
    /// occurrence count, because setting either one clears the other.
    /// </summary>
    public enum LegacyFreeBusyStatus
    {
        Free,
        Tentative,
        Busy,
        OOF,
        WorkingElsewhere,
        NoData
    }

    public enum TaskStatus
    {
        NotStarted,
        InProgress,
        Completed,
        WaitingOnOthers,
        Deferred
    }

    public enum DayOfTheWeek
    {
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday
    }

    public enum DayOfTheWeekIndex
    {
        First,
        Second,
        Third,
        Fourth,
        Last
    }

    public enum Month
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

    /// <summary>
    /// The library also offers modes that send invitations, such as SendOnlyToAll and
    /// SendToAllAndSaveCopy, but this stub has only SendToNone, so no invitation is ever sent.
    /// </summary>
    public enum SendInvitationsMode
    {
        SendToNone
    }

    public enum SendInvitationsOrCancellationsMode
    {
        SendToNone
    }

    /// <summary>An attendee of a meeting.</summary>
    [Serializable]
    public sealed class Attendee : EmailAddress
    {
        internal Attendee(string p_address) : base(null, p_address)
        {
        }
    }

    /// <summary>The required or optional attendees of a meeting.</summary>
    [Serializable]
    public sealed class AttendeeCollection : PropertyList<Attendee>
    {
        public Attendee Add(string smtpAddress)
        {
            Attendee l_attendee = new Attendee(smtpAddress);
            m_items.Add(l_attendee);
            return l_attendee;
        }
    }

    /// <summary>The days of the week of a weekly pattern.</summary>
    [Serializable]
    public sealed class DayOfTheWeekCollection : PropertyList<DayOfTheWeek>
    {
        internal DayOfTheWeekCollection(IEnumerable<DayOfTheWeek> p_days)
        {
            m_items.AddRange(p_days.Distinct());
        }
    }

    /// <summary>
    /// How an appointment or a task repeats: from a start date, either without end, until an end
    /// date, or for a number of occurrences.
    /// </summary>
    [Serializable]
    public abstract class Recurrence
    {
        private DateTime? m_endDate;
        private int? m_numberOfOccurrences;

        internal Recurrence(DateTime p_startDate)
        {
            StartDate = p_startDate;
        }

        public DateTime StartDate { get; set; }

        public DateTime? EndDate
        {
            get { return m_endDate; }
            set
            {
                m_endDate = value;
                m_numberOfOccurrences = null;
            }
        }

        public int? NumberOfOccurrences
        {
            get { return m_numberOfOccurrences; }
            set
            {
                // The library throws ArgumentException for a count below one, but this stub keeps
                // any value, including zero and negative numbers.
                m_numberOfOccurrences = value;
                m_endDate = null;
            }
        }

        public bool HasEnd
        {
            get { return m_endDate.HasValue || m_numberOfOccurrences.HasValue; }
        }

        public void NeverEnds()
        {
            m_endDate = null;
            m_numberOfOccurrences = null;
        }

        /// <summary>A pattern that repeats every Interval days, weeks or months.</summary>
        [Serializable]
        public abstract class IntervalPattern : Recurrence
        {
            internal IntervalPattern(DateTime p_startDate, int p_interval) : base(p_startDate)
            {
                Interval = p_interval;
            }

            /// <summary>
            /// The library throws ArgumentException for an interval below one, but this stub takes
            /// any value, whether it comes from the setter or from the constructor.
            /// </summary>
            public int Interval { get; set; }
        }

        [Serializable]
        public sealed class DailyPattern : IntervalPattern
        {
            public DailyPattern() : base(DateTime.Today, 1)
            {
            }

            public DailyPattern(DateTime startDate, int interval) : base(startDate, interval)
            {
            }
        }

        [Serializable]
        public sealed class WeeklyPattern : IntervalPattern
        {
            public WeeklyPattern(DateTime startDate, int interval, params DayOfTheWeek[] daysOfTheWeek) : base(startDate, interval)
            {
                DaysOfTheWeek = new DayOfTheWeekCollection(daysOfTheWeek);
            }

            public DayOfTheWeekCollection DaysOfTheWeek { get; }
        }

        [Serializable]
        public sealed class MonthlyPattern : IntervalPattern
        {
            public MonthlyPattern(DateTime startDate, int interval, int dayOfMonth) : base(startDate, interval)
            {
                DayOfMonth = dayOfMonth;
            }

            public int DayOfMonth { get; set; }
        }

        [Serializable]
        public sealed class RelativeMonthlyPattern : IntervalPattern
        {
            public RelativeMonthlyPattern(DateTime startDate, int interval, DayOfTheWeek dayOfTheWeek, DayOfTheWeekIndex dayOfTheWeekIndex)
                : base(startDate, interval)
            {
                DayOfTheWeek = dayOfTheWeek;
                DayOfTheWeekIndex = dayOfTheWeekIndex;
            }

            public DayOfTheWeek DayOfTheWeek { get; set; }

            public DayOfTheWeekIndex DayOfTheWeekIndex { get; set; }
        }

        [Serializable]
        public sealed class YearlyPattern : Recurrence
        {
            public YearlyPattern(DateTime startDate, Month month, int dayOfMonth) : base(startDate)
            {
                Month = month;
                DayOfMonth = dayOfMonth;
            }

            public Month Month { get; set; }

            public int DayOfMonth { get; set; }
        }

        [Serializable]
        public sealed class RelativeYearlyPattern : Recurrence
        {
            public RelativeYearlyPattern(DateTime startDate, Month month, DayOfTheWeek dayOfTheWeek, DayOfTheWeekIndex dayOfTheWeekIndex)
                : base(startDate)
            {
                Month = month;
                DayOfTheWeek = dayOfTheWeek;
                DayOfTheWeekIndex = dayOfTheWeekIndex;
            }

            public Month Month { get; set; }

            public DayOfTheWeek DayOfTheWeek { get; set; }

            public DayOfTheWeekIndex DayOfTheWeekIndex { get; set; }
        }
    }

    /// <summary>A calendar item.</summary>
    public class Appointment : Item
    {
        public Appointment(ExchangeService service) : base(service)
        {
            m_bag["RequiredAttendees"] = new AttendeeCollection();
            m_bag["OptionalAttendees"] = new AttendeeCollection();
        }

        public void Save(FolderId destinationFolderId, SendInvitationsMode sendInvitationsMode)
        {
            // The invitation mode is ignored here, so the call only saves the item, as SendToNone
            // does in the library.
            Save(destinationFolderId);
        }

        public void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            // The mode is ignored here, so the call only updates the item and sends no invitations
            // or cancellations.
            Update(conflictResolutionMode);
        }

        /// <summary>The mailbox's owner organizes the appointments made in it.</summary>
        internal override void OnSaving()
        {
            m_bag["ItemClass"] = "IPM.Appointment";
            if (!Has("Organizer"))
            {
                m_bag["Organizer"] = new EmailAddress(null, Mailbox);
            }
        }

        public DateTime Start { get { return Get<DateTime>("Start"); } set { Set("Start", value); } }

        public DateTime End { get { return Get<DateTime>("End"); } set { Set("End", value); } }

        public TimeSpan Duration
        {
            get { return End - Start; }
        }

        public string Location { get { return Get<string>("Location"); } set { Set("Location", value); } }

        public DateTime AppointmentReplyTime { get { return Get<DateTime>("AppointmentReplyTime"); } }

        public string MeetingWorkspaceUrl { get { return Get<string>("MeetingWorkspaceUrl"); } }

        public bool IsAllDayEvent { get { return Get<bool>("IsAllDayEvent"); } set { Set("IsAllDayEvent", value); } }

        public bool IsResponseRequested { get { return Get<bool>("IsResponseRequested"); } set { Set("IsResponseRequested", value); } }

        public LegacyFreeBusyStatus LegacyFreeBusyStatus
        {
            get { return Has("LegacyFreeBusyStatus") ? Get<LegacyFreeBusyStatus>("LegacyFreeBusyStatus") : LegacyFreeBusyStatus.Busy; }
            set { Set("LegacyFreeBusyStatus", value); }
        }

        public AttendeeCollection RequiredAttendees { get { return Get<AttendeeCollection>("RequiredAttendees"); } }

        public AttendeeCollection OptionalAttendees { get { return Get<AttendeeCollection>("OptionalAttendees"); } }

        public EmailAddress Organizer { get { return Get<EmailAddress>("Organizer"); } }

        public Recurrence Recurrence { get { return Get<Recurrence>("Recurrence"); } set { Set("Recurrence", value); } }

        /// <summary>The time zones are kept by id; one never set reads as null.</summary>
        public TimeZoneInfo StartTimeZone { get { return Zone("StartTimeZone"); } set { Set("StartTimeZone", value == null ? null : value.Id); } }

        public TimeZoneInfo EndTimeZone { get { return Zone("EndTimeZone"); } set { Set("EndTimeZone", value == null ? null : value.Id); } }

        /// <summary>The display name of the start time zone.</summary>
        public string TimeZone
        {
            get { return StartTimeZone == null ? null : StartTimeZone.DisplayName; }
        }

        private TimeZoneInfo Zone(string p_name)
        {
            string l_id = Get<string>(p_name);
            if (l_id == null)
            {
                return null;
            }
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(l_id);
            }
            catch (Exception)
            {
                return TimeZoneInfo.Local;
            }
        }
    }

    /// <summary>A task.</summary>
    public class Task : Item
    {
        public Task(ExchangeService service) : base(service)
        {
            m_bag["Companies"] = new StringList();
        }

        /// <summary>The mailbox's owner owns the tasks made in it.</summary>
        internal override void OnSaving()
        {
            m_bag["ItemClass"] = "IPM.Task";
            if (!Has("Owner"))
            {
                m_bag["Owner"] = Mailbox;
            }
        }

        public DateTime? StartDate { get { return Get<DateTime?>("StartDate"); } set { Set("StartDate", value); } }

        public DateTime? DueDate { get { return Get<DateTime?>("DueDate"); } set { Set("DueDate", value); } }

        public DateTime? CompleteDate { get { return Get<DateTime?>("CompleteDate"); } set { Set("CompleteDate", value); } }

        public bool IsComplete
        {
            get { return Status == TaskStatus.Completed; }
        }

        public double PercentComplete { get { return Get<double>("PercentComplete"); } set { Set("PercentComplete", value); } }

        public TaskStatus Status { get { return Get<TaskStatus>("Status"); } set { Set("Status", value); } }

        public int? ActualWork { get { return Get<int?>("ActualWork"); } set { Set("ActualWork", value); } }

        public int? TotalWork { get { return Get<int?>("TotalWork"); } set { Set("TotalWork", value); } }

        public string BillingInformation { get { return Get<string>("BillingInformation"); } set { Set("BillingInformation", value); } }

        public string Mileage { get { return Get<string>("Mileage"); } set { Set("Mileage", value); } }

        public string Owner { get { return Get<string>("Owner"); } }

        public StringList Companies { get { return Get<StringList>("Companies"); } }

        public Recurrence Recurrence { get { return Get<Recurrence>("Recurrence"); } set { Set("Recurrence", value); } }
    }
}
