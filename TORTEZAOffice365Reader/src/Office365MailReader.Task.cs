/*
 * Turns one Exchange task item, read through EWS, into the reader's own TaskItem and passes it on
 * through events. RetriveO365Task reloads the item with a fixed set of task properties and copies
 * the scalar fields. It maps the recurrence by the pattern's runtime class name and writes each
 * attachment to the temp folder, reading its bytes back only when the download filter allows. The
 * shared m_IsStop flag is polled before loading and before each attachment; a stop returns false
 * without raising any event. On success the task-found event fires before the status event that
 * carries the server item id, and any exception is logged and yields false.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;
using TORTEZA.Reader.Reader2.ICloudReader;
using TORTEZA.SysMessagingItems;
using MessagingHelper;
using Exch = Microsoft.Exchange.WebServices.Data;
using TORTEZA.MailExaminerCommon;
using System.Runtime.CompilerServices;

namespace TORTEZA.Office365Reader
{
    internal partial class Office365MailReader : ICloudReader
    {
        /// <summary>
        /// To Retrive the Tasks
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool RetriveO365Task(Exch.Item p_obj_Item, FolderID folderId, string p_FolderPath, Exch.ExchangeService p_ExchnageService, string p_username)
        {

            // Stays false until the mapped item has been handed off, so every early return and
            // every caught exception reports failure to the caller.
            bool b_RetrieveTask = false;

            TaskItem objTaskItem = null;
            Exch.Task objTask = null;

            // One outer try covers the whole conversion: a failed cast, a failed reload retry or a
            // null folder id lands in the catch at the end and turns into a false return.
            try
            {

                // The stop flag is checked before any server round trip, so a stopped reader
                // leaves the item untouched and raises no events.
                if (m_IsStop)
                    return false;

                #region To ADD PROPERTIES FOR GETTING

                // The array is sized for exactly 45 entries, indices 0 to 44; adding a property
                // means growing the size as well, or the next assignment throws
                // IndexOutOfRangeException.
                Exch.PropertyDefinitionBase[] propArray = new Exch.PropertyDefinitionBase[45];
                propArray[0] = Exch.TaskSchema.ActualWork;
                propArray[1] = Exch.TaskSchema.Attachments;
                propArray[2] = Exch.TaskSchema.BillingInformation;
                propArray[3] = Exch.TaskSchema.Body;
                propArray[4] = Exch.TaskSchema.Categories;
                propArray[5] = Exch.TaskSchema.Companies;
                propArray[6] = Exch.TaskSchema.CompleteDate;
                propArray[7] = Exch.TaskSchema.DateTimeCreated;
                propArray[8] = Exch.TaskSchema.DateTimeReceived;
                propArray[9] = Exch.TaskSchema.DateTimeSent;
                propArray[10] = Exch.TaskSchema.DisplayCc;
                propArray[11] = Exch.TaskSchema.DisplayTo;
                propArray[12] = Exch.TaskSchema.DueDate;
                propArray[13] = Exch.TaskSchema.Flag;
                propArray[14] = Exch.TaskSchema.HasAttachments;
                propArray[15] = Exch.TaskSchema.Id;
                propArray[16] = Exch.TaskSchema.Importance;
                propArray[17] = Exch.TaskSchema.InReplyTo;
                propArray[18] = Exch.TaskSchema.InternetMessageHeaders;
                propArray[19] = Exch.TaskSchema.IsComplete;
                propArray[20] = Exch.TaskSchema.IsRecurring;
                propArray[21] = Exch.TaskSchema.IsReminderSet;
                propArray[22] = Exch.TaskSchema.IsResend;
                propArray[23] = Exch.TaskSchema.IsSubmitted;
                propArray[24] = Exch.TaskSchema.IsTeamTask;
                propArray[25] = Exch.TaskSchema.IsUnmodified;
                propArray[26] = Exch.TaskSchema.LastModifiedTime;
                propArray[27] = Exch.TaskSchema.Mileage;
                propArray[28] = Exch.TaskSchema.Mode;
                propArray[29] = Exch.TaskSchema.NormalizedBody;
                propArray[30] = Exch.TaskSchema.Owner;
                propArray[31] = Exch.TaskSchema.PercentComplete;
                propArray[32] = Exch.TaskSchema.TotalWork;
                propArray[33] = Exch.TaskSchema.Recurrence;
                propArray[34] = Exch.TaskSchema.ReminderDueBy;
                propArray[35] = Exch.TaskSchema.ReminderMinutesBeforeStart;
                propArray[36] = Exch.TaskSchema.RetentionDate;
                propArray[37] = Exch.TaskSchema.Sensitivity;
                propArray[38] = Exch.TaskSchema.Size;
                propArray[39] = Exch.TaskSchema.StartDate;
                propArray[40] = Exch.TaskSchema.Status;
                propArray[41] = Exch.TaskSchema.StatusDescription;
                propArray[42] = Exch.TaskSchema.Subject;
                propArray[43] = Exch.TaskSchema.TextBody;
                // MimeContent asks the server for the item's full MIME stream, so the reload below
                // returns the raw content as well as the parsed fields.
                propArray[44] = Exch.TaskSchema.MimeContent;
                #endregion


                // The set starts from the first-class properties and adds the 45 listed
                // definitions. If the constructor throws, the exception is swallowed and itemProps
                // stays null for the Load call below.
                Exch.PropertySet itemProps = null;
                try
                {
                    itemProps = new Exch.PropertySet(Exch.BasePropertySet.FirstClassProperties, propArray);
                }
                catch (Exception e)
                { }


                // The caller must pass a task item; any other item type throws
                // InvalidCastException, which the outer catch turns into a false return.
                objTask = (Exch.Task)p_obj_Item;

                // Checked again before the reload because the Load call is the costliest step
                // before the attachments.
                if (m_IsStop)
                    return false;

                #region Better to Call item again with Full propsets
                try
                {
                    // The reload replaces the properties the item carried from its folder listing
                    // with the full set built above. A ServiceVersionException is ignored, and
                    // mapping continues with whatever properties the item already holds.
                    objTask.Load(itemProps);
                }
                catch (Exch.ServiceVersionException ex)
                {
                }
                catch (Exch.ServerBusyException ex)
                {
                    // The server is retried once, only when it names a positive back-off. With
                    // zero the item is not reloaded and mapping goes on with its current
                    // properties. An exception from the retry itself goes to the outer catch.
                    if (ex.BackOffMilliseconds > 0)
                    {
                        ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveO365Task : " + ex.BackOffMilliseconds.ToString(), null);
                        System.Threading.Thread.Sleep(ex.BackOffMilliseconds);
                        // Second and last attempt. The thread sleeps for the whole back-off first,
                        // so this call holds the reader's thread for that time.
                        objTask.Load(itemProps);
                    }
                }
                #endregion

                #region Item ID
                // The id joins the reader, mailbox and folder ids from folderId with a fresh GUID,
                // so each call yields a new id even for the same server task. The server's own
                // item id appears only in the status event at the end.
                TaskID objTaskID = new TaskID(folderId.m_objMailboxId.m_strReaderID, folderId.m_objMailboxId.m_strMailboxID, folderId.m_strFolderID, Guid.NewGuid().ToString());
                #endregion

                // The IPM class marks the generic item as a task for whatever consumes the
                // task-found event.
                objTaskItem = new TaskItem();
                objTaskItem.m_objIPMClassType = IPMClassType.IPM_TASK;
                objTaskItem.Task_ID = objTaskID;


                #region Check Subject is there

                // Blank strings are skipped here and for CC, To, billing, mileage and owner, so
                // those TaskItem fields keep their defaults instead of holding empty text.
                if (!string.IsNullOrEmpty(objTask.Subject))
                {
                    objTaskItem.Subject = objTask.Subject;
                }
                #endregion

                #region CC

                if (!string.IsNullOrEmpty(objTask.DisplayCc))
                {
                    objTaskItem.CC = objTask.DisplayCc;
                }
                #endregion

                #region To

                if (!string.IsNullOrEmpty(objTask.DisplayTo))
                {
                    objTaskItem.To = objTask.DisplayTo;
                }
                #endregion

                #region 

                // StartDate is nullable, and an unset date can also arrive as DateTime.MinValue;
                // both cases leave the TaskItem date at its default. Due and complete dates below
                // follow the same rule.
                if (objTask.StartDate != null && DateTime.MinValue != objTask.StartDate)
                {
                    objTaskItem.StartDate = objTask.StartDate.Value;
                }
                #endregion

                #region 
                if (objTask.DueDate != null && DateTime.MinValue != objTask.DueDate)
                {
                    objTaskItem.DueDate = objTask.DueDate.Value;
                }
                #endregion

                #region 
                if (objTask.CompleteDate != null && DateTime.MinValue != objTask.CompleteDate)
                {
                    objTaskItem.DateCompleted = objTask.CompleteDate.Value;
                }
                #endregion

                #region If Task is complete or not

                // Reading IsComplete can throw when the property is not available on the item, so
                // a failure only leaves Complete at its default and mapping goes on.
                try
                {
                    // Only true is copied; a false or missing value leaves Complete at whatever
                    // the new TaskItem starts with.
                    if (objTask.IsComplete == true)
                    {
                        objTaskItem.Complete = true;
                    }

                }
                catch (Exception e)
                { }

                #endregion

                #region filling Body

                if (objTask.Body != null)
                {
                    // The body type is compared by its enum name. An HTML body goes to HTMLBody
                    // with leading whitespace trimmed, and any other type, such as text, goes to
                    // Body unchanged.
                    if (!string.IsNullOrEmpty(objTask.Body.BodyType.ToString()) && (objTask.Body.BodyType.ToString()) == "HTML")
                    {
                        objTaskItem.HTMLBody = objTask.Body.ToString().TrimStart();
                    }
                    else
                    {
                        objTaskItem.Body = objTask.Body.Text;
                    }
                }
                #endregion

                #region filling Categories
                // Categories are joined into one string: starting from null, "Red" and "Work" give
                // "Red;Work;", and the trim below leaves "Red;Work".
                if (objTask.Categories != null && objTask.Categories.Count > 0)
                {
                    foreach (string strCatagory in objTask.Categories)
                    {
                        objTaskItem.Categories += strCatagory + ";";
                    }
                    // TrimEnd removes only the trailing separators, so an empty category in the
                    // middle still leaves a doubled ";;".
                    objTaskItem.Categories = objTaskItem.Categories.TrimEnd(';');
                }

                #endregion

                #region Importance(Enum)

                // Importance is stored as its enum ordinal, so Low, Normal and High become 0, 1
                // and 2.
                objTaskItem.Importance = (int)objTask.Importance;
                #endregion

                #region Percent Complete
                // PercentComplete arrives as a double and the int cast truncates it; 62.5 is
                // stored as 62.
                objTaskItem.PercentComplete = (int)objTask.PercentComplete;
                #endregion

                #region Reminder
                // The reminder fields are read inside nested try blocks, so any failure while
                // reading them leaves the reminder fields unset without stopping the rest of the
                // mapping.
                try
                {
                    if (objTask.IsReminderSet == true)
                    {
                        try
                        {
                            objTaskItem.ReminderSet = objTask.IsReminderSet;

                            // A concrete due-by time takes priority. Only when it is
                            // DateTime.MinValue is the minutes-before-start offset copied instead,
                            // so at most one of ReminderTime and ReminderMinutesBeforeStart is
                            // filled by this block.
                            if (DateTime.MinValue != objTask.ReminderDueBy)
                            {
                                objTaskItem.ReminderTime = objTask.ReminderDueBy;
                            }
                            else
                            {
                                objTaskItem.ReminderMinutesBeforeStart = objTask.ReminderMinutesBeforeStart;
                            }

                        }
                        catch (Exception e)
                        {

                        }

                    }
                }
                catch (Exception e)
                { }

                #endregion

                #region Sensitivity

                // Sensitivity is stored as its enum ordinal, like Importance above.
                objTaskItem.Sensitivity = (int)objTask.Sensitivity;
                #endregion

                #region Status

                if (!string.IsNullOrEmpty(objTask.Status.ToString()))
                {
                    // The switch matches on the enum's name and renames it into the reader's
                    // Status values; for example WaitingOnOthers becomes WaitingForSomeone. A name
                    // not listed leaves Status at its default.
                    switch (objTask.Status.ToString())
                    {
                        case "NotStarted":
                            objTaskItem.Status = Status.NotStart;
                            break;
                        case "InProgress":
                            objTaskItem.Status = Status.InProgress;
                            break;
                        case "Completed":
                            objTaskItem.Status = Status.Completed;
                            break;
                        case "WaitingOnOthers":
                            objTaskItem.Status = Status.WaitingForSomeone;
                            break;
                        case "Deferred":
                            objTaskItem.Status = Status.Deferred;
                            break;
                    }
                }
                #endregion

                #region ActualWork

                // ActualWork and TotalWork are nullable, and only a present value is copied.
                if (objTask.ActualWork != null)
                {
                    objTaskItem.ActualWork = objTask.ActualWork.Value;
                }
                #endregion

                #region Total Work

                if (objTask.TotalWork != null)
                {
                    objTaskItem.TotalWork = objTask.TotalWork.Value;
                }
                #endregion

                #region filling BillingInformation

                if (!string.IsNullOrEmpty(objTask.BillingInformation))
                {
                    objTaskItem.BillingInformation = objTask.BillingInformation;
                }
                #endregion

                #region filling Mileage

                if (!string.IsNullOrEmpty(objTask.Mileage))
                {
                    objTaskItem.Mileage = objTask.Mileage;
                }
                #endregion

                #region Companies

                // Companies are joined with ';' the same way as categories, so "A" and "B" give
                // "A;B".
                if (objTask.Companies != null && objTask.Companies.Count > 0)
                {
                    foreach (string strCompany in objTask.Companies)
                    {
                        objTaskItem.Companies += strCompany + ";";
                    }
                    objTaskItem.Companies = objTaskItem.Companies.TrimEnd(';');
                }

                #endregion

                #region Owner
                if (!string.IsNullOrEmpty(objTask.Owner))
                {
                    objTaskItem.Owner = objTask.Owner;
                }
                #endregion

                #region Recurrence

                // Any non-null recurrence marks the item as recurring at the end of this block,
                // even when no case below matches.
                if (objTask.Recurrence != null)
                {
                    Recurrence objRecurrence = new Recurrence();

                    // The pattern is chosen by the exact runtime class name. A pattern type not
                    // listed below still produces a Recurrence that holds only its defaults.
                    string strRecurring = objTask.Recurrence.GetType().Name;

                    switch (strRecurring)
                    {
                        // Every case sets the pattern kind and the recurrence range's start date,
                        // and copies the end date only when one is present.
                        case "DailyPattern":
                            {
                                objRecurrence.RecurrencePattern = RecType.DAILY;
                                objRecurrence.RecurrenceStartDate = objTask.Recurrence.StartDate;
                                if (objTask.Recurrence.EndDate != null)
                                {
                                    objRecurrence.RecurrenceEndDate = objTask.Recurrence.EndDate.Value;
                                }
                                Daily objDaily = new Daily();
                                try
                                {
                                    Exch.Recurrence.DailyPattern objDailyPattern = objTask.Recurrence as Exch.Recurrence.DailyPattern;

                                    if (objDailyPattern != null)
                                    {
                                        objDaily.Interval = objDailyPattern.Interval;

                                        // The occurrence count is copied whenever one is present,
                                        // independent of which end flag is chosen below.
                                        if (objDailyPattern.NumberOfOccurrences != null)
                                        {
                                            objDaily.Occurrence = objDailyPattern.NumberOfOccurrences.Value;
                                        }
                                        // Exactly one end flag is set: EndBy when the pattern has
                                        // an end date, else EndAfter when a count exists, else
                                        // NoEndDate. The weekly, monthly and yearly cases use the
                                        // same chain.
                                        if (objDailyPattern.HasEnd == true && objDailyPattern.EndDate != null)
                                        {
                                            objDaily.EndBy = true;
                                        }
                                        else if (objDailyPattern.NumberOfOccurrences != null)
                                            objDaily.EndAfter = true;
                                        else
                                            objDaily.NoEndDate = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                                // The Daily object is attached even if the cast or a property read
                                // failed inside the try, in which case it carries only its
                                // defaults.
                                objRecurrence.DailyRecurrence = objDaily;


                            }
                            break;
                        case "WeeklyPattern":
                            {
                                // The weekly case adds the day list to the interval and end fields
                                // handled the same way as in the daily case.
                                objRecurrence.RecurrencePattern = RecType.WEELKY;
                                objRecurrence.RecurrenceStartDate = objTask.Recurrence.StartDate;
                                if (objTask.Recurrence.EndDate != null)
                                {
                                    objRecurrence.RecurrenceEndDate = objTask.Recurrence.EndDate.Value;
                                }
                                Weekly objWeekly = new Weekly();
                                try
                                {
                                    Exch.Recurrence.WeeklyPattern objWeeklyPattern = objTask.Recurrence as Exch.Recurrence.WeeklyPattern;

                                    if (objWeeklyPattern != null)
                                    {
                                        objWeekly.Interval = objWeeklyPattern.Interval;

                                        if (objWeeklyPattern.NumberOfOccurrences != null)
                                        {
                                            objWeekly.Occurrence = objWeeklyPattern.NumberOfOccurrences.Value;
                                        }
                                        if (objWeeklyPattern.HasEnd == true && objWeeklyPattern.EndDate != null)
                                        {
                                            objWeekly.EndBy = true;
                                        }
                                        else if (objWeeklyPattern.NumberOfOccurrences != null)
                                            objWeekly.EndAfter = true;
                                        else
                                            objWeekly.NoEndDate = true;

                                        // An empty or missing day list leaves WeekDays unset.
                                        if (objWeeklyPattern.DaysOfTheWeek != null && objWeeklyPattern.DaysOfTheWeek.Count > 0)
                                        {
                                            foreach (Exch.DayOfTheWeek dayOfWeek in objWeeklyPattern.DaysOfTheWeek)
                                            {
                                                // Each day name is followed by ';', so Monday and
                                                // Wednesday give "Monday;Wednesday;"; this string
                                                // keeps its trailing separator.
                                                objWeekly.WeekDays += dayOfWeek.ToString() + ";";
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                                objRecurrence.WeeklyRecurrence = objWeekly;

                            }
                            break;
                        case "MonthlyPattern":
                            {
                                // A fixed-day monthly pattern and a relative one both map to
                                // MONTHLY; RecSubType tells them apart.
                                objRecurrence.RecurrencePattern = RecType.MONTHLY;
                                objRecurrence.RecurrenceStartDate = objTask.Recurrence.StartDate;
                                if (objTask.Recurrence.EndDate != null)
                                {
                                    objRecurrence.RecurrenceEndDate = objTask.Recurrence.EndDate.Value;
                                }
                                Monthly objMonth = new Monthly();
                                try
                                {
                                    Exch.Recurrence.MonthlyPattern objMonthPattern = objTask.Recurrence as Exch.Recurrence.MonthlyPattern;

                                    if (objMonthPattern != null)
                                    {
                                        objMonth.Interval = objMonthPattern.Interval;

                                        if (objMonthPattern.NumberOfOccurrences != null)
                                        {
                                            objMonth.Occurrence = objMonthPattern.NumberOfOccurrences.Value;
                                        }
                                        if (objMonthPattern.HasEnd == true && objMonthPattern.EndDate != null)
                                        {
                                            objMonth.EndBy = true;
                                        }
                                        else if (objMonthPattern.NumberOfOccurrences != null)
                                            objMonth.EndAfter = true;
                                        else
                                            objMonth.NoEndDate = true;
                                        // The day number is stored as text, so the 15th of each
                                        // month gives "15", with subtype REL_DOM for a fixed day
                                        // of the month.
                                        objMonth.DayOfMonth = objMonthPattern.DayOfMonth.ToString();
                                        objMonth.RecSubType = RecSubType.REL_DOM;
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                                objRecurrence.MonthlyRecurrence = objMonth;


                            }
                            break;
                        case "RelativeMonthlyPattern":
                            {
                                // A relative monthly pattern, such as "second Tuesday of every
                                // month", shares the MONTHLY kind but is given subtype REL_WEEK.
                                objRecurrence.RecurrencePattern = RecType.MONTHLY;
                                objRecurrence.RecurrenceStartDate = objTask.Recurrence.StartDate;
                                if (objTask.Recurrence.EndDate != null)
                                {
                                    objRecurrence.RecurrenceEndDate = objTask.Recurrence.EndDate.Value;
                                }
                                Monthly objMonth = new Monthly();
                                try
                                {
                                    Exch.Recurrence.RelativeMonthlyPattern objMonthlyPattern = objTask.Recurrence as Exch.Recurrence.RelativeMonthlyPattern;

                                    if (objMonthlyPattern != null)
                                    {
                                        objMonth.Interval = objMonthlyPattern.Interval;

                                        if (objMonthlyPattern.NumberOfOccurrences != null)
                                        {
                                            objMonth.Occurrence = objMonthlyPattern.NumberOfOccurrences.Value;
                                        }
                                        if (objMonthlyPattern.HasEnd == true && objMonthlyPattern.EndDate != null)
                                        {
                                            objMonth.EndBy = true;
                                        }
                                        else if (objMonthlyPattern.NumberOfOccurrences != null)
                                            objMonth.EndAfter = true;
                                        else
                                            objMonth.NoEndDate = true;

                                        // The weekday is stored by name and the week by the index
                                        // enum's ordinal; "second Tuesday" gives Week_Day
                                        // "Tuesday" and Week 1.
                                        objMonth.Week_Day = objMonthlyPattern.DayOfTheWeek.ToString();
                                        objMonth.Week = (int)(objMonthlyPattern.DayOfTheWeekIndex);
                                        objMonth.RecSubType = RecSubType.REL_WEEK;
                                    }
                                }
                                catch (Exception ex)
                                {
                                }

                                objRecurrence.MonthlyRecurrence = objMonth;


                            }
                            break;
                        case "YearlyPattern":
                            {
                                // For yearly patterns only the end fields, day and month are
                                // copied, and the interval is not read.
                                objRecurrence.RecurrencePattern = RecType.YEARLY;
                                objRecurrence.RecurrenceStartDate = objTask.Recurrence.StartDate;
                                if (objTask.Recurrence.EndDate != null)
                                {
                                    objRecurrence.RecurrenceEndDate = objTask.Recurrence.EndDate.Value;
                                }
                                Yearly objYear = new Yearly();
                                try
                                {
                                    Exch.Recurrence.YearlyPattern objLsYearlyPattern = objTask.Recurrence as Exch.Recurrence.YearlyPattern;

                                    if (objLsYearlyPattern != null)
                                    {

                                        if (objLsYearlyPattern.NumberOfOccurrences != null)
                                        {
                                            objYear.Occurrence = objLsYearlyPattern.NumberOfOccurrences.Value;
                                        }
                                        if (objLsYearlyPattern.HasEnd == true && objLsYearlyPattern.EndDate != null)
                                        {
                                            objYear.EndBy = true;
                                        }
                                        else if (objLsYearlyPattern.NumberOfOccurrences != null)
                                            objYear.EndAfter = true;
                                        else
                                            objYear.NoEndDate = true;
                                        // A fixed yearly date such as 15 March stores DayOfMonth
                                        // "15" and the month enum as given, with subtype REL_DOM.
                                        objYear.DayOfMonth = objLsYearlyPattern.DayOfMonth.ToString();
                                        objYear.MonthOfYearEnum = objLsYearlyPattern.Month;
                                        objYear.RecSubType = RecSubType.REL_DOM;
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                                objRecurrence.YearlyRecurrence = objYear;


                            }
                            break;
                        case "RelativeYearlyPattern":
                            {
                                // A relative yearly pattern, such as "last Friday of November",
                                // keeps the weekday, the week index and the month, with subtype
                                // REL_WEEK.
                                objRecurrence.RecurrencePattern = RecType.YEARLY;
                                objRecurrence.RecurrenceStartDate = objTask.Recurrence.StartDate;
                                if (objTask.Recurrence.EndDate != null)
                                {
                                    objRecurrence.RecurrenceEndDate = objTask.Recurrence.EndDate.Value;
                                }
                                Yearly objYear = new Yearly();
                                try
                                {
                                    Exch.Recurrence.RelativeYearlyPattern objLsyealyPattern = objTask.Recurrence as Exch.Recurrence.RelativeYearlyPattern;


                                    if (objLsyealyPattern != null)
                                    {

                                        if (objLsyealyPattern.NumberOfOccurrences != null)
                                        {
                                            objYear.Occurrence = objLsyealyPattern.NumberOfOccurrences.Value;
                                        }
                                        if (objLsyealyPattern.HasEnd == true && objLsyealyPattern.EndDate != null)
                                        {
                                            objYear.EndBy = true;
                                        }
                                        else if (objLsyealyPattern.NumberOfOccurrences != null)
                                            objYear.EndAfter = true;
                                        else
                                            objYear.NoEndDate = true;

                                        // The weekday passes through getWeekDays before it is
                                        // stored, while the week index and the month are assigned
                                        // as the Exchange enums.
                                        objYear.WeekDaysEnum = getWeekDays(objLsyealyPattern.DayOfTheWeek);
                                        objYear.WeekEnum = objLsyealyPattern.DayOfTheWeekIndex;
                                        objYear.MonthOfYearEnum = objLsyealyPattern.Month;
                                        objYear.RecSubType = RecSubType.REL_WEEK;

                                    }
                                }
                                catch (Exception ex)
                                {

                                }
                                // As in the other cases, the Yearly object is attached even when
                                // the try above failed part way through.
                                objRecurrence.YearlyRecurrence = objYear;

                            }
                            break;
                    }
                    // The flag and the recurrence object are set together, so a consumer can rely
                    // on ObjectRecurrence being present whenever IsRecurring is set here.
                    objTaskItem.IsRecurring = true;
                    objTaskItem.ObjectRecurrence = objRecurrence;
                }

                #endregion

                #region Attachments

                // The list is created only when there are attachments, so a task without any
                // leaves Attachments at its default.
                if (objTask.Attachments != null && objTask.Attachments.Count > 0)
                {
                    objTaskItem.Attachments = new System.Collections.ArrayList();

                    foreach (Exch.Attachment objLsAttach in objTask.Attachments)
                    {
                        // Stop is checked for each attachment. A stop returns before the hand-off,
                        // so a task with part of its attachments is not reported.
                        if (m_IsStop)
                            return false;
                        try
                        {
                            // Each attachment id nests under the new task id and gets its own
                            // fresh GUID, tying the saved file to this mapped task.
                            AttachmentID objAttachId = new AttachmentID(folderId.m_objMailboxId.m_strReaderID, folderId.m_objMailboxId.m_strMailboxID, folderId.m_strFolderID, objTaskID.strTaskID, Guid.NewGuid().ToString());
                            Attachment objAttach = new Attachment();

                            objAttach.Hidden = objLsAttach.IsInline;
                            objAttach.LastModificationTime = objLsAttach.LastModifiedTime;
                            objAttach.PathName = objLsAttach.ContentLocation;
                            objAttach.FileName = objLsAttach.Name;
                            objAttach.DisplayName = objLsAttach.Name;
                            objAttach.FileSize = objLsAttach.Size;
 
                            //check name and content type
                            objAttach.Extension = Path.GetExtension(objLsAttach.Name);
                            try
                            {
                                if (string.IsNullOrEmpty(objAttach.Extension) && !string.IsNullOrEmpty(objLsAttach.ContentType) && objLsAttach.ContentType.ToLower().Contains("message"))
                                {
                                    objAttach.Extension = ".msg";
                                }
                            }
                            catch (Exception ex)
                            {

                            }

                            // The cast yields null for an attachment that is not a file
                            // attachment, and that null is what goes into saveattachment.
                            Exch.FileAttachment objFileAttach = objLsAttach as Exch.FileAttachment;

                            objAttach.Attachment_ID = objAttachId;

                            TheradAttachmentData objTheradAttachmentData = new TheradAttachmentData();
                            objTheradAttachmentData.attachmentName = objLsAttach.Name;
                            objTheradAttachmentData.tmppath = m_DestinationTempPath;
                            objTheradAttachmentData.objFileAttach = objFileAttach;
                            objTheradAttachmentData.objAttachID = objAttachId;
                            objTheradAttachmentData.attachment = objAttach;
                            objTheradAttachmentData.username = p_username;

                            string strFilePath = null;
                            // saveattachment writes the attachment into the temp folder and
                            // reports the written file through the ref parameter. If it sets no
                            // path, File.Exists below returns false and no bytes are read.
                            saveattachment(objLsAttach.Name, m_DestinationTempPath, objFileAttach, objAttachId, objAttach, p_username, ref strFilePath);

                            // Bytes are kept only when download parameters exist, carry an
                            // attachment filter, and that filter does not exclude everything. In
                            // every other case, including null parameters, the temp file is
                            // deleted unread.
                            if (null != m_downloadParams && null != m_downloadParams.m_objGetParams && null != m_downloadParams.m_objGetParams.AttachFilter && m_downloadParams.m_objGetParams.AttachFilter.ExcludeAll == false)
                            {
                                if (File.Exists(strFilePath))
                                {
                                    // The content moves into memory before the temp file is
                                    // removed, so the TaskItem carries the bytes and no file is
                                    // left behind. A failed delete is ignored.
                                    objAttach.AsArray = File.ReadAllBytes(strFilePath);
                                    try
                                    {
                                        File.Delete(strFilePath);
                                    }
                                    catch (Exception e)
                                    { }


                                }
                            }
                            else if (File.Exists(strFilePath))
                            {
                                // Files not wanted in memory are still deleted, so the temp folder
                                // does not grow with skipped attachments.
                                try
                                {
                                    File.Delete(strFilePath);
                                }
                                catch (Exception e)
                                { }


                            }

                            objFileAttach = null;

                            // An attachment is added with or without its bytes. One that throws
                            // before this line is logged and left out, and the loop moves on to
                            // the next.
                            objTaskItem.Attachments.Add(objAttach);

                        }
                        catch (Exception exAttach)
                        {
                            // The message and the separate stack-trace entry identify the failing
                            // attachment step without ending the task's conversion.
                            ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveO365Task():: " + "InsideForeach  Attachments :: ", exAttach);
                            ExceptionLogger.logError("Stack Trace :: " + exAttach.StackTrace, null);

                        }
                    }
                }



                #endregion

                // objTaskItem was assigned earlier and is not null here. The event comes first,
                // then the status report with the item's id.
                if (objTaskItem != null)
                {
                    // Subscribers receive the finished TaskItem before the status report with the
                    // server item id.
                    f_objDownloadMail_eveTaskFound(objTaskItem); //Raised when Task Found 
                    b_RetrieveTask = true;
                    _eventO365ItemStatus(b_RetrieveTask, p_obj_Item.Id.ToString());
                }
                // Reaching this line means the conversion finished without an exception, so the
                // result is true.
                b_RetrieveTask = true;
            }
            catch (Exception ex)
            {
                // Any failure ends the conversion here. The item is logged but not reported
                // through either event, and the method returns false.
                ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveO365Task()::", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
            }

            // Returns true only after a complete conversion and hand-off, and false after a stop
            // or an exception.
            return b_RetrieveTask;
        }
    }
}
