/*
 * Converts one Exchange Web Services calendar item into the application's AppointmentItem, passes
 * it to the calendar-found event, and then reports the item's id through the item-status event.
 * RetriveO365Appointment first loads a wide property set onto the item. On version, request or
 * server-busy errors it falls back to smaller loads or retries once. It then copies the
 * properties, most of them each in its own try block, so one unreadable property leaves only that
 * field unset. Recurrence patterns are mapped by their runtime type name, and each attachment is
 * saved to m_DestinationTempPath, read back into memory unless a filter excludes all attachments,
 * and deleted. The shared m_IsStop flag is checked before the load, after the id is built and
 * before each attachment; when it is set, the method returns false and raises neither event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using TORTEZA.MailExaminerCommon;
using TORTEZA.MessagingHelper;
using TORTEZA.SysMessagingItems;
using Microsoft.Exchange.WebServices.Data;

namespace TORTEZA.Office365Reader
{
    internal partial class Office365MailReader : TORTEZA.Reader.Reader2.ICloudReader.ICloudReader, TORTEZA.Reader.Reader2.IReader2, TORTEZA.Reader.IReader
    {
        #region Calendar
        /// <summary>
        ///     Purpose: This Function is used to retrive the calendar item
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal
            bool RetriveO365Appointment(Item p_obj_Item, FolderID folderId, string p_FolderPath,
                                        ExchangeService p_ExchnageService, string p_username)
        {
            // This is the method's result. It becomes true only after the calendar-found event has
            // been raised near the end, so every early return and every logged failure before that
            // point yields false.
            var isretrive = false;
            AppointmentItem appitem = null;
            // This stays null unless the loaded item carries a Recurrence. Only then is it
            // created, filled by the pattern switch and attached to appitem.
            TORTEZA.SysMessagingItems.Recurrence appreccurance = null;
            Appointment CalendarItem = null;
            try
            {
                PropertySet calendarProperyset = null;
                try
                {
                    // The property set asks for first-class properties plus MIME content, extended
                    // properties, recurrence, attachments and timing fields in one request. If
                    // building it throws, the empty catch leaves calendarProperyset null, and that
                    // null is what the Load call below receives.
                    calendarProperyset = new PropertySet(BasePropertySet.FirstClassProperties,
                                            ItemSchema.MimeContent,
                                            AppointmentSchema.AppointmentState,                                            
                                            AppointmentSchema.AppointmentType,
                                            ServiceObjectSchema.ExtendedProperties,
                                            AppointmentSchema.FirstOccurrence,
                                            ItemSchema.IsResend,
                                            AppointmentSchema.LastOccurrence,
                                            AppointmentSchema.Recurrence,
                                            ItemSchema.Attachments,
                                            ItemSchema.Categories,
                                            ItemSchema.Body,
                                            ItemSchema.DateTimeCreated,
                                            ItemSchema.DateTimeReceived,
                                            ItemSchema.DateTimeSent,
                                            ItemSchema.DisplayCc,
                                            ItemSchema.DisplayTo,
                                            AppointmentSchema.End,
                                            ItemSchema.Flag,
                                            ItemSchema.HasAttachments,
                                            AppointmentSchema.ICalRecurrenceId,
                                            ItemSchema.Id,
                                            AppointmentSchema.ICalUid,
                                            ItemSchema.Importance,
                                            ItemSchema.InReplyTo,
                                            ItemSchema.InternetMessageHeaders,
                                            AppointmentSchema.IsAllDayEvent,
                                            AppointmentSchema.IsCancelled,
                                            AppointmentSchema.IsMeeting,
                                            AppointmentSchema.IsRecurring,                                            
                                            AppointmentSchema.Location,
                                            AppointmentSchema.ModifiedOccurrences,
                                            ItemSchema.NormalizedBody,
                                            AppointmentSchema.OptionalAttendees,
                                            AppointmentSchema.OriginalStart,
                                            ItemSchema.ReminderDueBy,
                                            AppointmentSchema.RequiredAttendees,
                                            ItemSchema.Sensitivity,
                                            AppointmentSchema.Start,
                                            ItemSchema.IsReminderSet,
                                            ItemSchema.ReminderMinutesBeforeStart,
                                            AppointmentSchema.LegacyFreeBusyStatus);
                }
                catch (Exception)
                {
                }

                // Load the appointment as an EWS Appontment object
                CalendarItem = (Appointment)p_obj_Item;
                
                // The stop check sits before the first network call, so a cancelled run does not
                // fetch this item at all and returns false before any AppointmentItem exists.
                try
                {
                    if (m_IsStop)
                    {
                        return false;
                    }
                    // Loading fills the properties on the same object that p_obj_Item refers to.
                    // That is why the code below can read some values through p_obj_Item and
                    // others through CalendarItem and still see the loaded data.
                    CalendarItem.Load(calendarProperyset);
                }
                catch (ServiceVersionException)
                {
                    // A ServiceVersionException means the server rejected part of the wide set.
                    // The recovery makes two separate loads, first-class properties first and then
                    // MIME content, each in its own try, so a failure in one still lets the other
                    // run.
                    ExceptionLogger.logError("::::::::Error while loading property set. ", null);
                    try
                    {
                        // do it with first class properties
                        PropertySet calendarProperysetSecond = new PropertySet(BasePropertySet.FirstClassProperties);
                        // On failure this load is only logged, and processing continues with
                        // whatever properties the item already held.
                        CalendarItem.Load(calendarProperysetSecond);
                    }
                    catch (Exception exception)
                    {
                    
                        ExceptionLogger.logError(
                            "Class-> " + m_ClassName + "->RetriveO365Appointment:: Retriving FirstClassProperties",
                            exception);
                        ExceptionLogger.logError("Stack Trace :: " + exception.StackTrace, null);
                    }
                    try
                    {
                        // MIME content is requested on its own here because the first-class set
                        // used in the first fallback load does not include it.
                        PropertySet calendarProperysetThird = new PropertySet(ItemSchema.MimeContent);
                        CalendarItem.Load(calendarProperysetThird);
                    }
                    catch (Exception exception)
                    {
                    
                        ExceptionLogger.logError(
                            "Class-> " + m_ClassName + "->RetriveO365Appointment:: Retriving MimeContent", exception);
                        ExceptionLogger.logError("Stack Trace :: " + exception.StackTrace, null);
                    }
                }
                catch (ServiceRequestException serviceRequestException)
                {
                    // Other request failures are logged, and the full set is reloaded only for the
                    // one forcibly-closed-connection message. Any other message leaves the item as
                    // it was, and field copying continues.
                    try
                    {
                        ExceptionLogger.logError(
                            "Class-> " + m_ClassName + "->RetriveO365Appointment:: _ServiceRequestException",
                            serviceRequestException);
                        ExceptionLogger.logError("Stack Trace :: " + serviceRequestException.StackTrace, null);
                        // The match is a whole-string comparison after lower-casing both sides, so
                        // a message that differs in any word, spacing or punctuation does not
                        // trigger the reload.
                        if (
                            serviceRequestException.Message.ToLower() ==
                            ("The request failed. Unable to read data from the transport connection: An existing connection was forcibly closed by the remote host.").ToLower()
                            )
                        {
                            // KeepAlive is switched on for the shared service object before the
                            // retry. The setting therefore also applies to later requests made
                            // with p_ExchnageService.
                            p_ExchnageService.KeepAlive = true;
                            CalendarItem.Load(calendarProperyset);
                        }
                    }
                    catch (Exception exp)
                    {
                        // The retry's exception is examined by IsConnectionDisconnectedExcpetion.
                        // When that helper judges the connection lost, the item is abandoned with
                        // false; otherwise the failure is swallowed without logging and processing
                        // goes on.
                        if (IsConnectionDisconnectedExcpetion(exp))
                        {
                            return false;
                        }
                    }

                }

                catch (ServerBusyException serverBusyException)
                {
                    // The reload happens only when the server supplied a positive back-off. With
                    // zero, nothing is retried and the method continues with the item's current
                    // properties.
                    if (serverBusyException.BackOffMilliseconds > 0)
                    {
                        ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveO365Appointment : " + serverBusyException.BackOffMilliseconds, null);
                        // The thread blocks for the full back-off before retrying. For example, a
                        // BackOffMilliseconds of 30000 holds this reader for 30 seconds.
                        Thread.Sleep(serverBusyException.BackOffMilliseconds);
                        // This retry is outside any inner try. If it throws, the outer catch logs
                        // the error, and the method returns false without raising either event.
                        CalendarItem.Load(calendarProperyset);
                    }

                }
                catch (Exception exception)
                {
                    ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveO365Appointment", exception);
                    ExceptionLogger.logError("Stack Trace :: " + exception.StackTrace, null);
                    // After logging, a lost connection ends this item with false; any other load
                    // failure falls through, and the item is still converted from whatever
                    // properties are available.
                    if (IsConnectionDisconnectedExcpetion(exception))
                    {
                        return false;
                    }
                }

                appitem = new AppointmentItem();
                // The appointment id combines the reader, mailbox and folder ids from folderId
                // with a new GUID. Converting the same Exchange item twice therefore produces two
                // different ids.
                AppointmentID appid = new AppointmentID(folderId.m_objMailboxId.m_strReaderID, folderId.m_objMailboxId.m_strMailboxID, folderId.m_strFolderID, Guid.NewGuid().ToString());
                appitem.m_objIPMClassType = IPMClassType.Appointment;
                appitem.Appointment_ID = appid;

                // This second stop check comes after the id is built but before any field is
                // copied. Stopping here discards the empty AppointmentItem without raising an
                // event.
                if (m_IsStop)
                {
                    return false;
                }

                // The reminder flag and minutes are copied only when a reminder is set. When it is
                // not, both keep the AppointmentItem defaults.
                if (p_obj_Item.IsReminderSet)
                {
                    appitem.ReminderSet = p_obj_Item.IsReminderSet;
                    appitem.ReminderMinutesBeforeStart = p_obj_Item.ReminderMinutesBeforeStart;
                    // DateTime.MinValue and MaxValue are treated as "no date" throughout the
                    // method, so only a real due time is stored.
                    if (p_obj_Item.ReminderDueBy != DateTime.MaxValue && p_obj_Item.ReminderDueBy != DateTime.MinValue)
                    {
                        appitem.ReminderTime = p_obj_Item.ReminderDueBy;
                    }
                }
                

                try
                {
                    // The subject is read from p_obj_Item rather than CalendarItem. Both refer to
                    // the same loaded object, so this makes no difference to the value.
                    if (p_obj_Item.Subject != null)
                    {
                        appitem.Subject = p_obj_Item.Subject;
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    // Convert.ToInt32 rounds half to even. A duration of 30.5 minutes becomes 30,
                    // and 31.5 becomes 32. The recurrence cases below use an (int) cast instead,
                    // which truncates 31.5 to 31.
                    appitem.Duration = Convert.ToInt32(CalendarItem.Duration.TotalMinutes);
                }
                catch (Exception)
                {
                }

                try
                {
                    if (CalendarItem.Location != null)
                    {
                        appitem.Location = CalendarItem.Location;
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    appitem.ReplyTime = CalendarItem.AppointmentReplyTime;
                }
                catch (Exception)
                {
                }

                try
                {
                    // A flag with DateTime.MinValue as its due date leaves FlagDueBy unset. A
                    // missing Flag object throws inside this try and is swallowed in the same way.
                    if (p_obj_Item.Flag.DueDate != DateTime.MinValue)
                    {
                        appitem.FlagDueBy = p_obj_Item.Flag.DueDate;
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    // For an int-based enum, GetHashCode returns the member's underlying number,
                    // so FlagStatus ends up holding the enum's numeric value.
                    appitem.FlagStatus = p_obj_Item.Flag.FlagStatus.GetHashCode();
                }
                catch (Exception)
                {
                }

                try
                {
                    appitem.AllDayEvent = CalendarItem.IsAllDayEvent;
                }
                catch (Exception)
                {
                }

                try
                {
                    if (CalendarItem.MeetingWorkspaceUrl != null)
                    {
                        appitem.MeetingWorkspaceURL = CalendarItem.MeetingWorkspaceUrl;
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    // As with FlagStatus, the sensitivity enum is stored as its underlying integer
                    // through GetHashCode.
                    appitem.Sensitivity = p_obj_Item.Sensitivity.GetHashCode();
                }
                catch (Exception)
                {
                }
                try
                {
                    if (CalendarItem.TimeZone != null)
                    {
                        appitem.TimeZone = CalendarItem.TimeZone;
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    if (p_obj_Item.Id != null)
                    {
                        // EntryID holds the Exchange item id in string form. The same id string is
                        // later sent with the item-status event.
                        appitem.EntryID = p_obj_Item.Id.ToString();
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // IsDeleted is assigned only when IsDirty is true, so for an item without
                    // pending changes the field keeps its default value.
                    if (CalendarItem.IsDirty)
                    {
                        appitem.IsDeleted = CalendarItem.IsDirty;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // The free/busy enum is cast to its integer value. This property is in the
                    // wide property set but not in the first-class-only fallback.
                    appitem.BusyStatus = (int) CalendarItem.LegacyFreeBusyStatus;
                }
                catch (Exception)
                {
                }
                try
                {
                    // Size is copied as the Exchange item reports it, before attachments are read.
                    appitem.Size = p_obj_Item.Size;
                }
                catch (Exception)
                {
                }
                try
                {
                    appitem.FolderPath = p_FolderPath;
                }
                catch (Exception)
                {
                }
                #region MD5Value of the messages
                // GetMD5Value receives appitem as filled up to this point. Attendees, body,
                // importance, categories, dates, recipients, organizer, recurrence and attachments
                // are assigned after this call, so moving this block changes what the hash sees.
                MailManipulator mailManipulator = new MailManipulator();
                appitem.MD5 = mailManipulator.GetMD5Value(appitem);
                #endregion

                try
                {
                    if (CalendarItem.RequiredAttendees != null)
                    {

                        foreach (Attendee requireDAttendee in CalendarItem.RequiredAttendees)
                        {

                            try
                            {
                                appitem.RequiredAttendees += requireDAttendee.Address + ";";
                            }
                            catch (Exception)
                            {
                            }
                        }


                    }

                }
                catch (Exception)
                {
                }
                try
                {
                    if (CalendarItem.OptionalAttendees != null)
                    {

                        // Optional attendees use the same join as required attendees, including
                        // the trailing semicolon and the bare ";" for a null address.
                        foreach (Attendee optionalAttendee in CalendarItem.OptionalAttendees)
                        {

                            try
                            {
                                appitem.OptionalAttendees += optionalAttendee.Address + ";";
                            }
                            catch (Exception)
                            {
                            }
                        }


                    }

                }
                catch (Exception)
                {
                }
                try
                {
                    // The body type is tested by its enum name in upper case. HTML bodies go to
                    // HTMLBody and every other type goes to Body, so only one of the two fields is
                    // filled for an item.
                    if (p_obj_Item.Body != null && p_obj_Item.Body.BodyType.ToString().ToUpper() == "HTML")
                    {
                        if (p_obj_Item.Body != null)
                        {
                            // The HTML is taken from the body's string form with leading
                            // whitespace removed; trailing whitespace is kept.
                            appitem.HTMLBody = p_obj_Item.Body.ToString().TrimStart();
                        }
                    }
                    else if (p_obj_Item.Body != null)
                    {
                        appitem.Body = p_obj_Item.Body.Text;

                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    // High, Normal and Low map to 2, 1 and 0. Any other Importance value leaves
                    // the field at its default.
                    if (p_obj_Item.Importance == Importance.High)
                    {
                        appitem.Importance = 2;
                    }
                    else if (p_obj_Item.Importance == Importance.Low)
                    {
                        appitem.Importance = 0;
                    }
                    else if (p_obj_Item.Importance == Importance.Normal)
                    {
                        appitem.Importance = 1;
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    if (p_obj_Item.Categories != null)
                    {
                        if (p_obj_Item.Categories.Count > 0)
                        {
                            string strCategories = null;
                            // Each category is prefixed with a comma, so ["Red", "Work"] builds
                            // ",Red,Work". Trimming commas from both ends then gives "Red,Work".
                            // Empty category names only add extra commas, and these are stripped
                            // when they fall at the ends.
                            foreach (string strC in p_obj_Item.Categories)
                            {
                                strCategories = strCategories + "," + strC;
                            }
                            // If every category is null, the string stays null, and Categories is
                            // left unset.
                            if (!string.IsNullOrEmpty(strCategories))
                            {
                                appitem.Categories = strCategories.Trim(new[] { ',' });
                            }
                            strCategories = null;
                        }
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    if (p_obj_Item.ConversationId != null)
                    {
                        // The conversation id is stored in ConversationIndex as its string form.
                        appitem.ConversationIndex = p_obj_Item.ConversationId.ToString();
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // Creation, received, sent and last-modified times each go through the same
                    // MinValue/MaxValue filter, so a missing timestamp leaves its field at the
                    // default.
                    if (p_obj_Item.DateTimeCreated != DateTime.MaxValue && p_obj_Item.DateTimeCreated != DateTime.MinValue)
                    {
                        appitem.CreationTime = p_obj_Item.DateTimeCreated;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    if (p_obj_Item.DateTimeReceived != DateTime.MinValue && p_obj_Item.DateTimeReceived != DateTime.MaxValue)
                    {
                        appitem.ReceivedTime = p_obj_Item.DateTimeReceived;
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    if (p_obj_Item.DateTimeSent != DateTime.MaxValue && p_obj_Item.DateTimeSent != DateTime.MinValue)
                    {
                        appitem.SentOn = p_obj_Item.DateTimeSent;
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    // Start and End are copied as the loaded properties give them, without the
                    // MinValue/MaxValue filter applied to the other dates.
                    appitem.Start = CalendarItem.Start;

                }
                catch (Exception)
                {
                }

                try
                {
                    appitem.End = CalendarItem.End;

                }
                catch (Exception)
                {
                }

                try
                {
                    // Only the time zones' StandardName strings are kept, so the start and end
                    // zones are stored by name only.
                    if (CalendarItem.StartTimeZone != null)
                    {
                        appitem.StartTimeZone = CalendarItem.StartTimeZone.StandardName;
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    if (CalendarItem.EndTimeZone != null)
                    {
                        appitem.EndTimeZone = CalendarItem.EndTimeZone.StandardName;
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    if (p_obj_Item.LastModifiedTime != DateTime.MinValue && p_obj_Item.LastModifiedTime != DateTime.MaxValue)
                    {
                        appitem.LastModificationTime = p_obj_Item.LastModifiedTime;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // This assignment repeats the reminder time without checking IsReminderSet. An
                    // item with its reminder off but a real ReminderDueBy therefore still gets a
                    // ReminderTime.
                    if (p_obj_Item.ReminderDueBy != DateTime.MinValue && p_obj_Item.ReminderDueBy != DateTime.MaxValue)
                    {
                        appitem.ReminderTime = p_obj_Item.ReminderDueBy;
                    }
                }
                catch (Exception)
                {
                }

                #region Get To thru HEader
                // The To list is built from InReplyTo split on ';', with the non-empty parts
                // joined by ';'.
                try
                {
                    if (p_obj_Item.InReplyTo != null)
                    {
                        // Splitting "a;;b;" gives "a", "", "b" and "". The empty parts are
                        // skipped, To becomes "a;b;", and TrimEnd reduces it to "a;b".
                        string[] arr = p_obj_Item.InReplyTo.Split(new[] { ';' });
                        if (arr != null && arr.Length > 0)
                        {
                            for (int i = 0; i < arr.Length; i++)
                            {
                                if (!string.IsNullOrEmpty(arr[i]))
                                {
                                    appitem.To += arr[i] + ";"; ;
                                }
                            }
                        }
                        if (appitem.To != null)
                        {
                            appitem.To = appitem.To.TrimEnd(new[] { ';' });
                        }
                    }
                }
                catch (Exception)
                {
                }

                // DisplayTo is used only when the InReplyTo step produced nothing. CC has no other
                // source in this method, so it comes from DisplayCc whenever that is present.
                if (string.IsNullOrEmpty(appitem.To) && p_obj_Item.DisplayTo != null)
                {
                    appitem.To = p_obj_Item.DisplayTo;
                }
                if (string.IsNullOrEmpty(appitem.CC) && p_obj_Item.DisplayCc != null)
                {
                    appitem.CC = p_obj_Item.DisplayCc;
                }
                #endregion
                try
                {
                    // The organizer's address and name are stored as the sender. Without an
                    // organizer, both sender fields keep their defaults.
                    if (CalendarItem.Organizer != null)
                    {
                        appitem.SenderEmailAddress = CalendarItem.Organizer.Address;
                        appitem.SenderName = CalendarItem.Organizer.Name;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // Whenever InReplyTo is not null, this replaces To with the raw InReplyTo
                    // text. That overrides both the trimmed list built above and the DisplayTo
                    // fallback.
                    if (p_obj_Item.InReplyTo != null)
                    {
                        appitem.To = p_obj_Item.InReplyTo;
                    }
                }
                catch (Exception)
                {
                }
                #region Recurrence
                // Only items whose loaded Recurrence is not null get a recurrence object and
                // IsRecurring set. All other items keep the AppointmentItem defaults for both.
                if (CalendarItem.Recurrence != null)
                {
                    
                    appreccurance = new TORTEZA.SysMessagingItems.Recurrence();
                    // The pattern is chosen by the runtime class name. A Recurrence of any type
                    // not listed matches no case, yet the lines after the switch still mark the
                    // item recurring with an unfilled recurrence object.
                    var recType = CalendarItem.Recurrence.GetType().Name;

                    switch (recType)
                    {
                        case "DailyPattern" :
                            // The Day member set here and the Daily member stored in
                            // appitem.RecurrenceType below are two different RecType values.
                            appreccurance.RecurrencePattern = RecType.Day;
                            // The (int) cast truncates toward zero, so a 90.9-minute occurrence is
                            // stored as 90.
                            appreccurance.Duration = (int)CalendarItem.Duration.TotalMinutes;
                            appreccurance.RecurrenceStartDate = CalendarItem.Recurrence.StartDate;
                            // Recurrence.EndDate is nullable. The cast runs only after the null
                            // check, so a pattern with no end date leaves RecurrenceEndDate at its
                            // default.
                            if (CalendarItem.Recurrence.EndDate != null)
                            {
                                appreccurance.RecurrenceEndDate = (DateTime)CalendarItem.Recurrence.EndDate;
                            }
                            var daily = new Daily();
                            try
                            {
                                    // The cast matches the case because the case was chosen by
                                    // this type's name. Any exception inside this try keeps
                                    // whatever fields were already set, and the partly filled
                                    // object is still attached below.
                                    var dailyPattern = (Microsoft.Exchange.WebServices.Data.Recurrence.DailyPattern)CalendarItem.Recurrence;
                                    if (dailyPattern != null)
                                    {
                                        daily.Interval = dailyPattern.Interval;
                                        // The occurrence count is stored whenever it exists,
                                        // whichever of the end flags is then chosen.
                                        if (dailyPattern.NumberOfOccurrences != null)
                                        {
                                            daily.Occurrence = (int) dailyPattern.NumberOfOccurrences;
                                        }
                                        // Exactly one end flag is set. An end date wins, then a
                                        // count, else no end. For example, a 10-occurrence series
                                        // without an end date gets EndAfter = true and Occurrence
                                        // = 10.
                                        if (dailyPattern.HasEnd && dailyPattern.EndDate != null)
                                        {
                                            daily.EndBy = true;
                                        }
                                        else
                                        {
                                            if (dailyPattern.NumberOfOccurrences != null)
                                            {
                                                daily.EndAfter = true;
                                            }
                                            else
                                            {
                                                daily.NoEndDate = true;
                                            }
                                        }
                                    }
                                
                            }
                            catch (Exception)
                            {
                            }

                            appreccurance.DailyRecurrence = daily;

                            // The appointment-level RecurrenceType is stored as an int, while the
                            // recurrence object keeps the enum member itself.
                            appitem.RecurrenceType = (int)RecType.Daily;

                            break;
                        // The weekly case follows the daily one and also records which weekdays
                        // the series falls on.
                        case "WeeklyPattern" :
                            appreccurance.RecurrencePattern = RecType.Week;
                            appreccurance.Duration = (int)CalendarItem.Duration.TotalMinutes;
                            appreccurance.RecurrenceStartDate = CalendarItem.Recurrence.StartDate;
                            if (CalendarItem.Recurrence.EndDate != null)
                            {
                                appreccurance.RecurrenceEndDate = (DateTime)CalendarItem.Recurrence.EndDate;
                            }
                            var weekly = new Weekly();
                            try
                            {
                                    var weeklyPattern = (Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern)CalendarItem.Recurrence;
                                    if (weeklyPattern != null)
                                    {
                                        weekly.Interval = weeklyPattern.Interval;
                                        if (weeklyPattern.NumberOfOccurrences != null)
                                        {
                                            weekly.Occurrence = (int) weeklyPattern.NumberOfOccurrences;
                                        }
                                        if (weeklyPattern.HasEnd && weeklyPattern.EndDate != null)
                                        {
                                            weekly.EndBy = true;
                                        }
                                        else
                                        {
                                            if (weeklyPattern.NumberOfOccurrences != null)
                                            {
                                                weekly.EndAfter = true;
                                            }
                                            else
                                            {
                                                weekly.NoEndDate = true;
                                            }
                                        }
                                        // The weekdays are joined with trailing semicolons. A
                                        // Monday and Wednesday series gives "Monday;Wednesday;",
                                        // and the last separator is not trimmed.
                                        if (weeklyPattern.DaysOfTheWeek != null && weeklyPattern.DaysOfTheWeek.Count > 0)
                                        {
                                            foreach (DayOfTheWeek day in weeklyPattern.DaysOfTheWeek)
                                            {
                                                weekly.WeekDays += day.ToString() + ";";
                                            }
                                        }
                                    }
                                
                            }
                            catch (Exception)
                            {
                            }

                            appreccurance.WeeklyRecurrence = weekly;

                            appitem.RecurrenceType = (int)RecType.Weekly;
                            break;
                        // Both absolute and relative monthly patterns use RecType.Month and
                        // RecType.Monthly. RecSubType tells them apart: Day for a fixed date,
                        // Week_Day for a relative weekday.
                        case "MonthlyPattern" :
                            appreccurance.RecurrencePattern = RecType.Month;
                            appreccurance.Duration = (int)CalendarItem.Duration.TotalMinutes;
                            appreccurance.RecurrenceStartDate = CalendarItem.Recurrence.StartDate;
                            if (CalendarItem.Recurrence.EndDate != null)
                            {
                                appreccurance.RecurrenceEndDate = (DateTime)CalendarItem.Recurrence.EndDate;
                            }
                            var monthly = new Monthly();
                            try
                            {
                                    var monthlyPattern = (Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern)CalendarItem.Recurrence;
                                    if (monthlyPattern != null)
                                    {
                                        monthly.Interval = monthlyPattern.Interval;
                                        if (monthlyPattern.NumberOfOccurrences != null)
                                        {
                                            monthly.Occurrence = (int) monthlyPattern.NumberOfOccurrences;
                                        }
                                        if (monthlyPattern.HasEnd && monthlyPattern.EndDate != null)
                                        {
                                            monthly.EndBy = true;
                                        }
                                        else
                                        {
                                            if (monthlyPattern.NumberOfOccurrences != null)
                                            {
                                                monthly.EndAfter = true;
                                            }
                                            else
                                            {
                                                monthly.NoEndDate = true;
                                            }
                                        }
                                        // The day of the month is stored as text, so a series on
                                        // the 15th gets DayOfMonth "15".
                                        monthly.DayOfMonth = monthlyPattern.DayOfMonth.ToString();
                                        monthly.RecSubType = RecSubType.Day;
                                    }
                                
                            }
                            catch (Exception)
                            {
                            }

                            appreccurance.MonthlyRecurrence = monthly;

                            appitem.RecurrenceType = (int)RecType.Monthly;
                            break;
                        // The relative monthly case fills the same Monthly type, but with a
                        // weekday and its index instead of a day number.
                        case "RelativeMonthlyPattern" :
                            appreccurance.RecurrencePattern = RecType.Month;
                            appreccurance.Duration = (int)CalendarItem.Duration.TotalMinutes;
                            appreccurance.RecurrenceStartDate = CalendarItem.Recurrence.StartDate;
                            if (CalendarItem.Recurrence.EndDate != null)
                            {
                                appreccurance.RecurrenceEndDate = (DateTime)CalendarItem.Recurrence.EndDate;
                            }
                            var monthlyr = new Monthly();
                            try
                            {
                                    var relativeMonthlyPattern = (Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern)CalendarItem.Recurrence;
                                    if (relativeMonthlyPattern != null)
                                    {
                                        monthlyr.Interval = relativeMonthlyPattern.Interval;
                                        if (relativeMonthlyPattern.NumberOfOccurrences != null)
                                        {
                                            monthlyr.Occurrence = (int) relativeMonthlyPattern.NumberOfOccurrences;
                                        }
                                        if (relativeMonthlyPattern.HasEnd && relativeMonthlyPattern.EndDate != null)
                                        {
                                            monthlyr.EndBy = true;
                                        }
                                        else
                                        {
                                            if (relativeMonthlyPattern.NumberOfOccurrences != null)
                                            {
                                                monthlyr.EndAfter = true;
                                            }
                                            else
                                            {
                                                monthlyr.NoEndDate = true;
                                            }
                                        }
                                        // Week_Day holds the DayOfTheWeek enum name as text, while
                                        // Week holds the numeric value of the DayOfTheWeekIndex
                                        // enum.
                                        monthlyr.Week_Day = relativeMonthlyPattern.DayOfTheWeek.ToString();
                                        monthlyr.Week = (int)relativeMonthlyPattern.DayOfTheWeekIndex;
                                        monthlyr.RecSubType = RecSubType.Week_Day;
                                    }
                                
                            }
                            catch (Exception)
                            {
                            }

                            appreccurance.MonthlyRecurrence = monthlyr;

                            appitem.RecurrenceType = (int)RecType.Monthly;
                            break;
                        // Neither yearly case copies an Interval, unlike the daily, weekly and
                        // monthly cases. The Yearly object keeps its default there.
                        case "YearlyPattern" :
                            appreccurance.RecurrencePattern = RecType.Year;
                            appreccurance.Duration = (int)CalendarItem.Duration.TotalMinutes;
                            appreccurance.RecurrenceStartDate = CalendarItem.Recurrence.StartDate;
                            if (CalendarItem.Recurrence.EndDate != null)
                            {
                                appreccurance.RecurrenceEndDate = (DateTime)CalendarItem.Recurrence.EndDate;
                            }
                            var yearly = new Yearly();
                            try
                            {
                                    var yearlyPattern = (Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern)CalendarItem.Recurrence;
                                    if (yearlyPattern != null)
                                    {
                                        if (yearlyPattern.NumberOfOccurrences != null)
                                        {
                                            yearly.Occurrence = (int) yearlyPattern.NumberOfOccurrences;
                                        }
                                        if (yearlyPattern.HasEnd && yearlyPattern.EndDate != null)
                                        {
                                            yearly.EndBy = true;
                                        }
                                        else
                                        {
                                            if (yearlyPattern.NumberOfOccurrences != null)
                                            {
                                                yearly.EndAfter = true;
                                            }
                                            else
                                            {
                                                yearly.NoEndDate = true;
                                            }
                                        }
                                        // An absolute yearly series stores its day as text and its
                                        // month as the Month enum value, with RecSubType Day.
                                        yearly.DayOfMonth = yearlyPattern.DayOfMonth.ToString();
                                        yearly.MonthOfYearEnum = yearlyPattern.Month;
                                        yearly.RecSubType = RecSubType.Day;
                                    }
                                
                            }
                            catch (Exception)
                            {
                            }

                            appreccurance.YearlyRecurrence = yearly;

                            appitem.RecurrenceType = (int)RecType.Yearly;
                            break;
                        // The relative yearly case stores enums rather than text: the weekday
                        // converted through getWeekDays, the week index and the month, with
                        // RecSubType Week_Day.
                        case "RelativeYearlyPattern" :
                            appreccurance.RecurrencePattern = RecType.Year;
                            appreccurance.Duration = (int)CalendarItem.Duration.TotalMinutes;
                            appreccurance.RecurrenceStartDate = CalendarItem.Recurrence.StartDate;
                            if (CalendarItem.Recurrence.EndDate != null)
                            {
                                appreccurance.RecurrenceEndDate = (DateTime)CalendarItem.Recurrence.EndDate;
                            }
                            var yearlyr = new Yearly();
                            try
                            {
                                    var relativeYearlyPattern = (Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern)CalendarItem.Recurrence;
                                    if (relativeYearlyPattern != null)
                                    {
                                        if (relativeYearlyPattern.NumberOfOccurrences != null)
                                        {
                                            yearlyr.Occurrence = (int) relativeYearlyPattern.NumberOfOccurrences;
                                        }
                                        if (relativeYearlyPattern.HasEnd && relativeYearlyPattern.EndDate != null)
                                        {
                                            yearlyr.EndBy = true;
                                        }
                                        else
                                        {
                                            if (relativeYearlyPattern.NumberOfOccurrences != null)
                                            {
                                                yearlyr.EndAfter = true;
                                            }
                                            else
                                            {
                                                yearlyr.NoEndDate = true;
                                            }
                                        }
                                        yearlyr.WeekDaysEnum = getWeekDays(relativeYearlyPattern.DayOfTheWeek);
                                        yearlyr.WeekEnum = relativeYearlyPattern.DayOfTheWeekIndex;
                                        yearlyr.MonthOfYearEnum = relativeYearlyPattern.Month;
                                        yearlyr.RecSubType = RecSubType.Week_Day;
                                    }
                                
                            }
                            catch (Exception)
                            {
                            }

                            appreccurance.YearlyRecurrence = yearlyr;

                            appitem.RecurrenceType = (int)RecType.Yearly;
                            break;

                    }

                    // These two assignments run for every non-null Recurrence, including one whose
                    // pattern-specific try failed part-way.
                    appitem.IsRecurring = true;
                    appitem.RecurrenceObject = appreccurance;
                    
                }

                #endregion

                #region AttachmentProcessing

                // The attachment list is created only when the item has attachments. For an item
                // without any, appitem.Attachments keeps its default value.
                if (p_obj_Item.Attachments != null && p_obj_Item.Attachments.Count > 0)
                {
                    appitem.Attachments = new ArrayList();
                    // The stop check runs before each attachment. Stopping mid-loop discards the
                    // attachments already read, and the method returns false without raising
                    // either event.
                    foreach (Microsoft.Exchange.WebServices.Data.Attachment att in p_obj_Item.Attachments)
                    {
                        // A stop request returns before the hand-off, so an item with part of its
                        // attachments is neither reported nor marked done.
                        if (m_IsStop)
                        {
                            return false;
                        }
                        try
                        {

                            // Each attachment id reuses the reader, mailbox and folder ids and
                            // appid.strCalendarID, and adds its own new GUID.
                            AttachmentID attid = new AttachmentID(folderId.m_objMailboxId.m_strReaderID, folderId.m_objMailboxId.m_strMailboxID, folderId.m_strFolderID, appid.strCalendarID, Guid.NewGuid().ToString());

                            var attachment = new TORTEZA.SysMessagingItems.Attachment();

                            if (attachment != null)
                            {
                                attachment.Hidden = att.IsInline;
                                attachment.LastModificationTime = att.LastModifiedTime;
                                attachment.PathName = att.ContentLocation;
                                attachment.FileName = att.Name;
                                attachment.DisplayName = att.Name;
                                attachment.FileSize = att.Size;
                                // The extension is taken from the attachment name. When the name
                                // has none and the content type contains "message", ".msg" is
                                // used. For example, a nameless item attachment of type
                                // "message/rfc822" becomes ".msg".
                                attachment.Extension = Path.GetExtension(att.Name);
                                try
                                {
                                    if (string.IsNullOrEmpty(attachment.Extension) && !string.IsNullOrEmpty(att.ContentType))
                                    {
                                        if (att.ContentType.ToLower().Contains("message"))
                                            attachment.Extension = ".msg";
                                    }
                                }
                                catch (Exception)
                                {
                                }

                                // The as cast yields null for attachments that are not
                                // FileAttachment. That null is what saveattachment and
                                // attachmentData receive.
                                FileAttachment fileAtt = att as FileAttachment;
                                attachment.Attachment_ID = attid;

                                TheradAttachmentData attachmentData = new TheradAttachmentData();
                                attachmentData.attachmentName = att.Name;
                                attachmentData.tmppath = m_DestinationTempPath;
                                attachmentData.objFileAttach = fileAtt;
                                attachmentData.objAttachID = attid;
                                attachmentData.attachment = attachment;
                                attachmentData.username = p_username;

                                string attachFileName = null;
                                // saveattachment reports the file it wrote through the ref
                                // parameter. The lines below decide whether that file's bytes are
                                // kept, and they delete the file in both branches.
                                saveattachment(att.Name, m_DestinationTempPath, fileAtt, attid, attachment, p_username, ref attachFileName);

                                // Bytes are read unless an ExcludeAll attachment filter is set.
                                // Any null link in the m_downloadParams chain counts as "no
                                // filter", so bytes are then kept.
                                if (m_downloadParams == null || m_downloadParams.m_objGetParams == null || m_downloadParams.m_objGetParams.AttachFilter == null || m_downloadParams.m_objGetParams.AttachFilter.ExcludeAll == false)
                                {
                                    if (File.Exists(attachFileName))
                                    {
                                        // The whole file is loaded into memory with ReadAllBytes,
                                        // so memory use grows with attachment size. The temporary
                                        // copy is then deleted, and a failed delete is ignored.
                                        attachment.AsArray = File.ReadAllBytes(attachFileName);
                                        try
                                        {
                                            File.Delete(attachFileName);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                                else
                                {
                                    // With ExcludeAll set, the saved file is only deleted. The
                                    // attachment is still added below with its metadata but
                                    // without content bytes.
                                    if (File.Exists(attachFileName))
                                    {
                                        try
                                        {
                                            File.Delete(attachFileName);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                                fileAtt = null;

                                // Only attachments processed without an exception reach this Add.
                                appitem.Attachments.Add(attachment);
                            }
                        }
                        catch (Exception exception)
                        {
                            // A failing attachment is logged and skipped, and the loop continues,
                            // so the item is still reported with the other attachments.
                            ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveO365Appointment():: InsideForeach  Attachments :: ", exception);
                            ExceptionLogger.logError("Stack Trace :: " + exception.StackTrace, null);
                        }

                    }
                }
                #endregion
                if (appitem != null)
                {
                    // At this point appitem has always been assigned, so the event fires for every
                    // item that gets this far without an exception or stop.
                    f_objDownloadMail_eveCalendarFound(appitem);
                    isretrive = true;
                    // The status event runs after isretrive is set to true. If it throws, the
                    // outer catch logs the error, but the method still returns true.
                    _eventO365ItemStatus(isretrive, CalendarItem.Id.ToString());
                }
            }
            catch (Exception exception)
            {
                // Any exception not caught further in is logged here, and the method returns
                // whatever isretrive held at that moment.
                ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveO365Appointment()::", exception);
                ExceptionLogger.logError("Stack Trace :: " + exception.StackTrace, null);
            }
            finally
            {
                if (appitem != null)
                {
                    appitem = null;
                }
            }
            CalendarItem = null;
           
            // False covers a stop request, a lost connection, a failed retry or any unexpected
            // error before the hand-off. True means the calendar-found event was raised.
            return isretrive;
        }

        #endregion  Calendar
    }
}
