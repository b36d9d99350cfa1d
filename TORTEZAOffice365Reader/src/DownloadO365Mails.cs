/*
 * Converts items from the Exchange Web Services managed API into the application's own
 * appointment, mail, contact, contact-group and task objects, and hands each one to subscribers
 * through events. Each Retrive method loads a property set on the item, falling back or retrying
 * on some service errors. It then copies fields one by one, mostly inside separate try blocks, so
 * a property that did not load leaves only that field at its default. File attachments pass
 * through saveattachment, which writes each to a file under m_DestinationTempPath and raises
 * eventUpdateAttachmentEntry; the caller then reads the bytes back and deletes the file. After an
 * item event, eventUpdateDownloadedItemsID reports an id, and CommonFlags.IsStop is checked
 * throughout to stop early.
 */
namespace TORTEZA.Office365Reader
{
    using System;
    using System.Threading;
    using Microsoft.Exchange.WebServices.Data;
    using TORTEZA.SysMessagingItems;
    using TORTEZA.MessagingHelper;
    using System.IO;
    using TORTEZA.MailExaminerCommon;
    using Attachment = Microsoft.Exchange.WebServices.Data.Attachment;
    using Recurrence = TORTEZA.SysMessagingItems.Recurrence;
    using Task = Microsoft.Exchange.WebServices.Data.Task;

    /// <summary>
    /// The object of class defines the events 
    /// that are used to send back the downloaded items.
    /// </summary>
    public class DownloadO365Mails : IDisposable
    {
        /// <summary>
        /// Set once by the constructor and used only as a prefix in log messages, so log lines read
        /// "Class-&gt; DownloadO365Mails-&gt;MethodName".
        /// </summary>
        string m_ClassName;
        /// <summary>
        /// Becomes true when IsConnectionDisconnectedExcpetion classifies an exception as a
        /// ServiceRequestException. No code in this class sets it back to false, so once set it
        /// stays set for the life of the instance.
        /// </summary>
        private bool m_ConnectionError;
        /// <summary>
        /// The ids built in this class (AppointmentID, MailID, AttachmentID and the rest) take
        /// their reader and mailbox parts from the FolderID argument's m_objMailboxId, not from
        /// this field or m_strMailboxID.
        /// </summary>
        public  string m_strReaderID;
        public  string m_strMailboxID;
        /// <summary>
        /// Directory for every temporary file this class writes: the .ics and .eml copies in
        /// Advanced mode and the files saveattachment creates for attachments. Paths are joined to
        /// it with a single backslash. saveattachment creates the directory when it is missing, but
        /// the .ics and .eml writers do not, so a missing directory makes their write fail inside
        /// an empty catch.
        /// </summary>
        public  string m_DestinationTempPath;
        public Guid m_GUID;

        /// <summary>
        /// Signature of the completion callback. Every call made in this class passes true as
        /// status, and the string identifies the item that was just handed to its item event.
        /// </summary>
        public delegate void UpdateDownloadedItemsID(bool status, string strEmailMSGID);
        /// <summary>
        /// Raised after the matching item event has returned. The id passed depends on the item
        /// kind: Id.ToString() for appointments, mail and contact groups, Id.UniqueId for contacts,
        /// and the locally generated TaskID string for tasks. A subscriber therefore cannot treat
        /// every value as an Exchange item id.
        /// </summary>
        public  event UpdateDownloadedItemsID eventUpdateDownloadedItemsID;
        /// <summary>
        /// Guards the downloaded-id event; the event itself is null without a subscriber.
        /// </summary>
        private readonly object m_objDownloadedIDLock = new object();


        /// <summary>
        /// Supplies the download mode and the attachment filter. The appointment and mail paths
        /// read m_objMode without a null check, so this field must be assigned before they are
        /// called; a null value throws into the method's outer catch and no item is raised. The
        /// ExcludeAll checks work the other way: a null anywhere in that chain counts as "keep
        /// attachment content".
        /// </summary>
        public TORTEZA.MailExaminerCommon.DownloadParams m_downloadParams;
        /// <summary>
        /// Signature of the callback that saveattachment raises once an attachment file has been
        /// written. The first argument is AttachmentID.GetUniqueID(). The entry carries the temp
        /// file path and the attachment object, whose AsArray has already been filled from that
        /// file.
        /// </summary>
        public delegate void UpdateAttachmentEntry(string p_UniqeID, AttachmentEntry p_AttachmentEntry);
        public event UpdateAttachmentEntry eventUpdateAttachmentEntry;

        /// <summary>
        /// Receives each converted Mail. RetriveO365MailValues calls Dispose on that Mail in its
        /// finally block as soon as the handlers return, so a subscriber must finish with the
        /// object, or copy what it needs, before returning.
        /// </summary>
        public delegate void MailFound(Mail Mail);
        public event MailFound eventMail;

        public delegate void CalendarFound(AppointmentItem Appointment);
        /// <summary>
        /// Receives each converted AppointmentItem from RetriveO365Appointment. When it fires, the
        /// attachments, the ICS path (Advanced mode) and the recurrence data have already been
        /// filled.
        /// </summary>
        public event CalendarFound eveCalendarFound;

        public delegate void ContactFound(object Contactitem);
        /// <summary>
        /// Typed as object because two kinds of item pass through it: RetriveContact raises it with
        /// a ContactItem and RetriveContactgroup with a DistListItem. Handlers must check the
        /// runtime type or m_objIPMClassType.
        /// </summary>
        public event ContactFound eveContactfound;

        public delegate void TaskFound(TaskItem TaskItem);
        /// <summary>
        /// Raised by RetriveO365Task with the converted TaskItem, before the downloaded-id
        /// callback.
        /// </summary>
        public event TaskFound eveTaskFound;

        public delegate void JournalFound(JournalItem JournalItem);
        /// <summary>
        /// No method in this class raises this event.
        /// </summary>
        public event JournalFound eveJournalFound;

        public DownloadO365Mails()
        {
            // This is the only state the constructor prepares. The caller must set
            // m_downloadParams and m_DestinationTempPath before any Retrive method runs.
            m_ClassName = "DownloadO365Mails";
        }

        /// <summary>
        /// Retrive Appointment
        /// </summary>
        internal bool RetriveO365Appointment(Item p_obj_Item, FolderID folderId, string p_FolderPath, ExchangeService p_ExchnageService, string p_username)
        {
            
            // Appointment conversion runs in this order: load the properties listed below; build a
            // new AppointmentItem with a fresh id; write the MIME copy in Advanced mode; copy
            // fields and recurrence; collect attachments in Standard mode; then raise
            // eveCalendarFound and the id callback. The method returns true only once the calendar
            // event has been raised. A stop request, a disconnect while loading, or an exception
            // outside the per-field try blocks yields false.
            bool isUpdate = false;

            AppointmentItem o365Appointment = null;
            Recurrence objO365Recurrence = null;
            Appointment _appointment = null;
            MailManipulator objMailManipulator = null;
            try
            {
            // Properties requested on top of the first-class set. MimeContent is what feeds the
            // .ics copy written in Advanced mode.
            PropertyDefinitionBase[] propertyset = {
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
                                                       ItemSchema.DisplayCc, ItemSchema.DisplayTo, 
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
                                                       AppointmentSchema.IsRecurring, AppointmentSchema.Location, 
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
                                                       AppointmentSchema.LegacyFreeBusyStatus
                                                       
                                                   };

            PropertySet set = null;

            try
            {
                // If this constructor throws, set stays null and is passed to Load unchanged. The
                // empty catch only keeps a construction error from ending the method.
                set = new PropertySet(BasePropertySet.FirstClassProperties, propertyset);
            }
            catch
            {
            }

            // A cast rather than a type test. An item that is not an Appointment throws
            // InvalidCastException into the outer catch, which logs it and returns false.
            _appointment = (Appointment)p_obj_Item;

            try
            {
                // Checked before the network round trip, so a stop request skips the load
                // entirely. Returning false here means no event fires for this item.
                if (CommonFlags.IsStop)
                {
                    return false;
                }
                _appointment.Load(set);
            }
            catch (ServiceVersionException)
            {
                // A ServiceVersionException means the server rejected the requested set, so two
                // smaller loads replace it: first-class properties, then MIME content alone. Each
                // load sits in its own try, so the MIME load still runs when the first one fails.
                // Both failures are only logged, and conversion continues with whatever loaded.
                ExceptionLogger.logError("::::::::Error while loading property set. ", null);
                try
                {
                    PropertySet set1 = new PropertySet(BasePropertySet.FirstClassProperties);
                    _appointment.Load(set1);
                }
                catch(Exception exx)
                {
                    ExceptionLogger.logError("Class-> "+m_ClassName+"->RetriveO365Appointment:: Retriving FirstClassProperties" ,exx);
                    ExceptionLogger.logError("Stack Trace :: "+exx.StackTrace,null);
                }
                try
                {
                    PropertySet set2 = new PropertySet(ItemSchema.MimeContent);
                    _appointment.Load(set2);
                }
                catch (Exception exx)
                {
                    ExceptionLogger.logError("Class-> "+m_ClassName+"->RetriveO365Appointment:: Retriving MimeContent" ,exx);
                    ExceptionLogger.logError("Stack Trace :: "+exx.StackTrace,null);
                }
            }
            catch (ServiceRequestException sre)
            {
                try
                {
                    ExceptionLogger.logError("Class-> "+m_ClassName+"->RetriveO365Appointment:: _ServiceRequestException" ,sre);
                    ExceptionLogger.logError("Stack Trace :: "+sre.StackTrace,null);
                    // The retry happens only when the lowercased message equals this exact text.
                    // KeepAlive is switched on and the same property set is loaded again. Any
                    // other ServiceRequestException is only logged, and conversion continues with
                    // whatever the item already holds.
                    if (sre.Message.ToLower() == "the request failed. unable to read data from the transport connection: an existing connection was forcibly closed by the remote host.")
                    {
                        p_ExchnageService.KeepAlive = true;
                        _appointment.Load(set);
                    }
                }
                catch(Exception exx)
                {
                    // An exception from the retry ends the method with false only when
                    // IsConnectionDisconnectedExcpetion classifies it as a lost connection, which
                    // also sets m_ConnectionError. Otherwise it is dropped without logging and
                    // conversion goes on.
                    if (IsConnectionDisconnectedExcpetion(exx))
                    { return false; }
                }
            }
            catch (Exception ex)
            {
                // Any other load failure is logged. Unless it is classified as a disconnect,
                // conversion continues, and the per-field try blocks below absorb the properties
                // that did not load.
                ExceptionLogger.logError("Class-> "+m_ClassName+"->RetriveO365Appointment",ex);
                ExceptionLogger.logError("Stack Trace :: "+ex.StackTrace,null);
                if (IsConnectionDisconnectedExcpetion(ex))
                { return false; }
            }


               
            o365Appointment = new AppointmentItem();
            // A new GUID on each call means converting the same Exchange item twice gives two
            // different AppointmentIDs; the Exchange identity is kept separately in EntryID
            // further down. This id is also the parent part of every AttachmentID built for the
            // appointment.
            AppointmentID objcalendarID = new AppointmentID(folderId.m_objMailboxId.m_strReaderID, folderId.m_objMailboxId.m_strMailboxID, folderId.m_strFolderID, Guid.NewGuid().ToString());
            
            o365Appointment.m_objIPMClassType = IPMClassType.Appointment;
            o365Appointment.Appointment_ID = objcalendarID;
            
            // Second stop check, after the load and before any file is written.
            if(CommonFlags.IsStop)
            {
                return false;
            }
            // In Advanced mode the whole item is kept as a raw MIME .ics file. The attachment loop
            // further down runs only in Standard mode, so in this mode Attachments stays null.
            if (m_downloadParams.m_objMode == Mode.Advanced)
            {
                try
                {
                    // The path is assigned before the file is created. If CreateNew or the write
                    // fails, ICSPath still names a file that may be missing or partial, and the
                    // empty catch gives no sign of it. FileMode.CreateNew throws when a file with
                    // that name already exists.
                    o365Appointment.ICSPath = this.m_DestinationTempPath + "\\" + Guid.NewGuid() + ".ics";
                    using (FileStream fsSource = new FileStream(o365Appointment.ICSPath, FileMode.CreateNew))
                    {
                        // The MIME bytes are written as the server gave them, so no character is
                        // lost to another encoding.
                        byte[] mimeBytes = _appointment.MimeContent.Content;
                        fsSource.Write(mimeBytes, 0, mimeBytes.Length);
                        fsSource.Flush();
                        mimeBytes = null;
                    }
                }
                catch (Exception)
                {
                }
            }

            // This read is not inside a per-field try. If IsReminderSet was not loaded, the
            // exception reaches the outer catch and no event is raised. When it is false,
            // ReminderSet and ReminderMinutesBeforeStart stay at their defaults.
            if (_appointment.IsReminderSet)
            {
                o365Appointment.ReminderSet = _appointment.IsReminderSet;
                o365Appointment.ReminderMinutesBeforeStart = _appointment.ReminderMinutesBeforeStart;
                // MinValue and MaxValue are both treated as "no date", so only a real date is
                // copied. ReminderTime is written again further down from the same property,
                // without the IsReminderSet condition.
                if (_appointment.ReminderDueBy != DateTime.MaxValue && _appointment.ReminderDueBy != DateTime.MinValue)
                { o365Appointment.ReminderTime = _appointment.ReminderDueBy; }
                
            }

            try
            {
                // A null Subject is skipped, so the target keeps its own default instead of being
                // set to null.
                if (_appointment.Subject != null)
                { o365Appointment.Subject = _appointment.Subject; }
            }
            catch (System.Exception) { }


            try
            {
                // A property that was never loaded throws before anything is assigned, so the
                // field keeps its default.
                // TotalMinutes includes days, and Convert.ToInt32 rounds to the nearest integer,
                // with halves going to even. For example, 90.5 minutes gives 90, and 1 day 2:30
                // gives 1590.
                o365Appointment.Duration = Convert.ToInt32(_appointment.Duration.TotalMinutes);
            }
            catch (System.Exception) { }

            try
            {
                if (_appointment.Location != null)
                { o365Appointment.Location = _appointment.Location; }
            }
            catch (System.Exception) { }
            try
            {
                // If AppointmentReplyTime was not loaded, the getter throws here and ReplyTime
                // stays unset.
                o365Appointment.ReplyTime = _appointment.AppointmentReplyTime;
            }
            catch (System.Exception) { }


            try
            {
                // Flag may be null or not loaded; either way the exception is swallowed and
                // FlagDueBy keeps its default. A MinValue due date means the flag has no due date
                // and is not copied.
                if (_appointment.Flag.DueDate != DateTime.MinValue)
                { o365Appointment.FlagDueBy = _appointment.Flag.DueDate; }
            }
            catch (System.Exception) { }


            
            try
            {
                // GetHashCode on an enum value returns its underlying integer, so this stores the
                // numeric flag status, the same value an (int) cast would give.
                o365Appointment.FlagStatus = _appointment.Flag.FlagStatus.GetHashCode();
            }
            catch (System.Exception) { }

            try
            {
                o365Appointment.AllDayEvent = _appointment.IsAllDayEvent;
            }
            catch (System.Exception) { }

            try
            {
                if (_appointment.MeetingWorkspaceUrl != null)
                { o365Appointment.MeetingWorkspaceURL = _appointment.MeetingWorkspaceUrl; }
            }
            catch (System.Exception) { }

            try
            {
                // Same enum-to-integer conversion as FlagStatus, here storing the numeric
                // Sensitivity value.
                o365Appointment.Sensitivity = _appointment.Sensitivity.GetHashCode();
                
            }
            catch (System.Exception) { }

            try
            {
                if (_appointment.TimeZone != null)
                { o365Appointment.TimeZone = _appointment.TimeZone; }
            }
            catch (System.Exception) { }

            try
            {
                if (_appointment.Id != null)
                { o365Appointment.EntryID = _appointment.Id.ToString(); }
            }
            catch (System.Exception) { }
            try
            {
                // IsDeleted is written only when the in-memory EWS object reports IsDirty;
                // otherwise it keeps its default.
                if (_appointment.IsDirty)
                {
                    o365Appointment.IsDeleted = _appointment.IsDirty;
                }
            }
            catch (System.Exception) { }

            try
            {
                // An unloaded LegacyFreeBusyStatus throws before BusyStatus is written.
                o365Appointment.BusyStatus = (int)_appointment.LegacyFreeBusyStatus;
            }
            catch (System.Exception) { }
            
            try
            {
                // If Size was not loaded, the getter throws, the assignment is skipped and Size
                // keeps its default.
                o365Appointment.Size = _appointment.Size;
            }
            catch (System.Exception) { }

            try
            {
                o365Appointment.FolderPath = p_FolderPath;
            }
            catch (System.Exception) { }
            objMailManipulator = new MailManipulator();
            // The hash is taken at this point, before attendees, body, importance, categories,
            // dates, recipients, organizer, recurrence and attachments are filled. The object
            // therefore holds only the fields set above when it is hashed. The mail conversion, by
            // contrast, hashes after every field is copied.
            o365Appointment.MD5 = objMailManipulator.GetMD5Value(o365Appointment);


            try
            {
                if (_appointment.RequiredAttendees != null)
                {
                    // Each address is followed by ";" and the trailing separator is kept: two
                    // attendees "A" and "B" give "A;B;". A null Address adds ";" alone. An
                    // attendee that throws is skipped without stopping the loop.
                    foreach (Attendee _requiredAttendee in _appointment.RequiredAttendees)
                    {
                        try
                        {
                            o365Appointment.RequiredAttendees += _requiredAttendee.Address + ";";
                        }
                        catch (System.Exception) { }
                    }
                }
            }
            catch (System.Exception) { }


            try
            {
                if (_appointment.OptionalAttendees != null)
                {
                    // Optional attendees follow the same rule and also keep the trailing ";".
                    foreach (Attendee _optionalAttendee in _appointment.OptionalAttendees)
                    {
                        try
                        {
                            o365Appointment.OptionalAttendees += _optionalAttendee.Address + ";";
                        }
                        catch (System.Exception) { }
                    }
                }
            }
            catch (System.Exception) { }

            try
            {
                // BodyType is compared as uppercase text. HTML bodies go to HTMLBody and every
                // other type goes to Body, so only one of the two is set. TrimStart with an empty
                // char array removes leading whitespace, e.g. "  <html>" becomes "<html>".
                if (_appointment.Body != null && _appointment.Body.BodyType.ToString().ToUpper() == "HTML")
                {
                    if (_appointment.Body != null)
                    {
                        o365Appointment.HTMLBody = _appointment.Body.ToString().TrimStart(new char[] { });
                    }
                }
                else if (_appointment.Body != null)
                {
                    o365Appointment.Body = _appointment.Body.Text;
                }
            }
            catch (System.Exception) { }

            try
            {
                // Exchange importance maps to 0 for Low, 1 for Normal and 2 for High. A value
                // outside these three leaves Importance unchanged.
                switch (_appointment.Importance)
                {
                    case Microsoft.Exchange.WebServices.Data.Importance.High:
                        o365Appointment.Importance = 2;
                        break;
                    case Microsoft.Exchange.WebServices.Data.Importance.Low:
                        o365Appointment.Importance = 0;
                        break;
                    case Microsoft.Exchange.WebServices.Data.Importance.Normal:
                        o365Appointment.Importance = 1;
                        break;
                }
            }
            catch (System.Exception) { }

            try
            {
                if (_appointment.Categories != null && _appointment.Categories.Count > 0)
                {
                    // Categories are built with a leading comma and then trimmed: ["Red","Blue"]
                    // gives ",Red,Blue" and then "Red,Blue". Appointments use "," while mail,
                    // contacts and groups use ";". Trim strips commas at both ends, so a category
                    // that itself ends in a comma loses it.
                    string strCategory = null;

                    foreach (string category in _appointment.Categories)
                    {
                        strCategory += "," + category;
                    }

                    if (!String.IsNullOrEmpty(strCategory))
                    {
                        o365Appointment.Categories = strCategory.Trim(new char[] { ',' });
                    }
                    strCategory = null;
                }
            }
            catch (System.Exception) { }

            try
            {
                if (_appointment.ConversationId != null)
                { o365Appointment.ConversationIndex = _appointment.ConversationId.ToString(); }
            }
            catch (System.Exception) { }

            try
            {
                // The same MinValue/MaxValue filter applies to each date copied below; a sentinel
                // value leaves the target at its default.
                if (_appointment.DateTimeCreated != DateTime.MaxValue && _appointment.DateTimeCreated != DateTime.MinValue)
                { o365Appointment.CreationTime = _appointment.DateTimeCreated; }
            }
            catch (System.Exception) { }

            try
            {
                if (_appointment.DateTimeReceived != DateTime.MinValue && _appointment.DateTimeReceived != DateTime.MaxValue)
                { o365Appointment.ReceivedTime = _appointment.DateTimeReceived; }
            }
            catch (System.Exception) { }

            try
            {
                if (_appointment.DateTimeSent != DateTime.MaxValue && _appointment.DateTimeSent != DateTime.MinValue)
                { o365Appointment.SentOn = _appointment.DateTimeSent; }
            }
            catch (System.Exception) { }
            try
            {
                o365Appointment.Start = _appointment.Start;
            }
            catch (System.Exception) { }

            try
            {
                o365Appointment.End = _appointment.End;
            }
            catch (System.Exception) { }
            try
            {
                if (_appointment.StartTimeZone != null)
                {
                    o365Appointment.StartTimeZone = _appointment.StartTimeZone.StandardName;
                }
            }
            catch (System.Exception) { }

            try
            {
                if (_appointment.EndTimeZone != null)
                {
                    o365Appointment.EndTimeZone = _appointment.EndTimeZone.StandardName;
                }
            }
            catch (System.Exception) { }
            try
            {
                if (_appointment.LastModifiedTime != DateTime.MinValue && _appointment.LastModifiedTime != DateTime.MaxValue)
                { o365Appointment.LastModificationTime = _appointment.LastModifiedTime; }
            }
            catch (System.Exception) { }

            try
            {
                // Written without checking IsReminderSet, so an appointment without a reminder can
                // still get a ReminderTime when the server returns a real date. When both
                // assignments run, they store the same value.
                if (_appointment.ReminderDueBy != DateTime.MinValue && _appointment.ReminderDueBy != DateTime.MaxValue)
                { o365Appointment.ReminderTime = _appointment.ReminderDueBy; }
            }
            catch (System.Exception) { }
            try
            {
                if (_appointment.InReplyTo != null)
                {
                    // Empty parts are skipped, so "a;;b" collects as "a;b".
                    String[] ToList = _appointment.InReplyTo.Split(new char[] { ';' });
                    // Split never returns null. An empty InReplyTo gives one empty part, which the
                    // loop skips, so To stays null.
                    if (ToList != null && ToList.Length > 0)
                    {
                        for (int Index = 0; Index < ToList.Length; Index++)
                        {
                            if (!String.IsNullOrEmpty(ToList[Index]))
                            {
                                o365Appointment.To += ToList[Index] + ";";
                            }
                        }
                    }
                    // If every part was empty, To is still null and the trim is skipped.
                    if (o365Appointment.To != null)
                    {
                        o365Appointment.To = o365Appointment.To.TrimEnd(new char[] { ';' });
                    }
                }
            }
            catch (System.Exception) { }

            // DisplayTo is used only when the InReplyTo parsing left To null or empty.
            if (String.IsNullOrEmpty(o365Appointment.To) && _appointment.DisplayTo != null)
            { o365Appointment.To = _appointment.DisplayTo; }

            // Nothing earlier in this method sets CC, so it comes from DisplayCc whenever that is
            // non-null.
            if (String.IsNullOrEmpty(o365Appointment.CC) && _appointment.DisplayCc != null)
            { o365Appointment.CC = _appointment.DisplayCc; }

            try
            {
                // The organizer is treated as the sender, and its address and name are copied
                // together.
                if (_appointment.Organizer != null)
                {
                    o365Appointment.SenderEmailAddress = _appointment.Organizer.Address;
                    o365Appointment.SenderName = _appointment.Organizer.Name;
                }
            }
            catch (System.Exception) { }
             
            try
            {
                // This runs after the split and after the DisplayTo fallback, so whenever
                // InReplyTo is non-null, To ends up as the unsplit string with its separators:
                // "a;;b" stays "a;;b". When InReplyTo is null, To holds DisplayTo or stays empty.
                if (_appointment.InReplyTo != null)
                { o365Appointment.To = _appointment.InReplyTo; }
            }
            catch (System.Exception) { }


            // The pattern is chosen by the runtime class name of the Recurrence object. A class
            // name that matches no case leaves the pattern fields unset, but the appointment is
            // still marked recurring with an empty Recurrence object.
            if (_appointment.Recurrence != null)
            {
                objO365Recurrence = new Recurrence();
                string type = _appointment.Recurrence.GetType().Name;
                switch (type)
                {
                    case "DailyPattern":
                        {
                            objO365Recurrence.RecurrencePattern = RecType.Daily;
                            TimeSpan dt = _appointment.Duration;
                            // This duration counts only hours and minutes, so whole days are
                            // dropped: an appointment of 1 day 2:30 gives 150 here, while
                            // o365Appointment.Duration holds 1590. Every pattern below uses the
                            // same formula.
                            objO365Recurrence.Duration = (dt.Hours * 60) + dt.Minutes;
                            objO365Recurrence.RecurrenceStartDate = _appointment.Recurrence.StartDate;
                            // EndDate is nullable; a pattern with no end date leaves
                            // RecurrenceEndDate at its default.
                            if (_appointment.Recurrence.EndDate != null)
                            { objO365Recurrence.RecurrenceEndDate = (DateTime)_appointment.Recurrence.EndDate; }

                            Daily objDaily = new Daily();

                            try
                            {
                                // The class-name switch guarantees that this cast succeeds, so the
                                // try mainly absorbs property reads that throw. After a failure,
                                // objDaily is left partly filled but is still attached below.
                                Microsoft.Exchange.WebServices.Data.Recurrence.DailyPattern _objO365Recurrence = (Microsoft.Exchange.WebServices.Data.Recurrence.DailyPattern)_appointment.Recurrence;
                                if (_objO365Recurrence != null)
                                {
                                    objDaily.Interval = _objO365Recurrence.Interval;
                                    // NumberOfOccurrences is nullable and is copied only when the
                                    // pattern ends after a count.
                                    if (_objO365Recurrence.NumberOfOccurrences != null)
                                    { objDaily.Occurrence = (int)_objO365Recurrence.NumberOfOccurrences; }
                                    // HasEnd is a bool, so this test always passes and the choice
                                    // rests on EndDate alone. A date sets EndBy; no date sets
                                    // EndAfter, and that includes patterns without any end.
                                    if (_objO365Recurrence.HasEnd != null)
                                    {
                                        if (_objO365Recurrence.EndDate != null)
                                        { objDaily.EndBy = true; }
                                        else
                                        {
                                            objDaily.EndAfter = true;
                                        }
                                    }
                                }
                            }
                            catch (System.Exception) { }
                            objO365Recurrence.DailyRecurrence = objDaily;
                            // RecurrenceType stores the numeric RecType on the appointment itself,
                            // in addition to RecurrencePattern inside the Recurrence object.
                            o365Appointment.RecurrenceType = (int)RecType.Daily;
                        }
                        break;
                    case "WeeklyPattern":
                        {
                            objO365Recurrence.RecurrencePattern = RecType.Weekly;
                            TimeSpan dt = _appointment.Duration;
                            objO365Recurrence.Duration = (dt.Hours * 60) + dt.Minutes;
                            objO365Recurrence.RecurrenceStartDate = _appointment.Recurrence.StartDate;
                            if (_appointment.Recurrence.EndDate != null)
                            { objO365Recurrence.RecurrenceEndDate = (DateTime)_appointment.Recurrence.EndDate; }

                            Weekly objO365Weekly = new Weekly();
                            try
                            {
                                Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern _objO365weeekly = (Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern)_appointment.Recurrence;
                                if (_objO365weeekly != null)
                                {
                                    objO365Weekly.Interval = _objO365weeekly.Interval;
                                    if (_objO365weeekly.NumberOfOccurrences != null)
                                    { objO365Weekly.Occurrence = (int)_objO365weeekly.NumberOfOccurrences; }
                                    if (_objO365weeekly.HasEnd != null)
                                    {
                                        if (_objO365weeekly.EndDate != null)
                                        { objO365Weekly.EndBy = true; }
                                        else
                                        {
                                            objO365Weekly.EndAfter = true;
                                        }
                                    }
                                    // Day names are joined with a trailing ";": Monday and
                                    // Wednesday give "Monday;Wednesday;".
                                    if (_objO365weeekly.DaysOfTheWeek != null && _objO365weeekly.DaysOfTheWeek.Count > 0)
                                    {
                                        foreach (DayOfTheWeek day in _objO365weeekly.DaysOfTheWeek)
                                        {
                                            objO365Weekly.WeekDays += day.ToString() + ";";
                                        }
                                    }

                                }
                            }
                            catch (System.Exception) { }

                            objO365Recurrence.WeeklyRecurrence = objO365Weekly;
                            o365Appointment.RecurrenceType = (int)RecType.Weekly;
                        }
                        break;
                    case "MonthlyPattern":
                        {
                            // For absolute monthly patterns, RecurrencePattern is
                            // RecType.RegenMonthly while the appointment's RecurrenceType is
                            // RecType.Monthly. The sub type Daily_monthly marks the fixed-day
                            // form.
                            objO365Recurrence.RecurrencePattern = RecType.RegenMonthly;
                            TimeSpan dt = _appointment.Duration;
                            objO365Recurrence.Duration = (dt.Hours * 60) + dt.Minutes;
                            objO365Recurrence.RecurrenceStartDate = _appointment.Recurrence.StartDate;
                            if (_appointment.Recurrence.EndDate != null)
                            { objO365Recurrence.RecurrenceEndDate = (DateTime)_appointment.Recurrence.EndDate; }

                            Monthly objMonthly = new TORTEZA.SysMessagingItems.Monthly();
                            try
                            {
                                Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern objO365Monthly = (Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern)_appointment.Recurrence;
                                if (objO365Monthly != null)
                                {
                                    objMonthly.Interval = objO365Monthly.Interval;
                                    if (objO365Monthly.NumberOfOccurrences != null)
                                    { objMonthly.Occurrence = (int)objO365Monthly.NumberOfOccurrences; }
                                    if (objO365Monthly.HasEnd != null)
                                    {
                                        if (objO365Monthly.EndDate != null)
                                        { objMonthly.EndBy = true; }
                                        else
                                        {
                                            objMonthly.EndAfter = true;
                                        }
                                    }

                                    // DayOfMonth is stored as text, so 15 becomes "15".
                                    objMonthly.DayOfMonth = objO365Monthly.DayOfMonth.ToString();
                                    objMonthly.RecSubType = RecSubType.Daily_monthly;
                                }
                            }
                            catch (System.Exception) { }

                            objO365Recurrence.MonthlyRecurrence = objMonthly;
                            o365Appointment.RecurrenceType = (int)RecType.Monthly;
                        }
                        break;
                    case "RelativeMonthlyPattern":
                        {
                            // Relative monthly patterns also use RegenMonthly as their pattern.
                            // The sub type RecSubType.RegenMonthly and the Week_Day text mark the
                            // weekday form. Unlike the task conversion, the week index is not
                            // copied here.
                            objO365Recurrence.RecurrencePattern = RecType.RegenMonthly;
                            TimeSpan dt = _appointment.Duration;
                            objO365Recurrence.Duration = (dt.Hours * 60) + dt.Minutes;
                            objO365Recurrence.RecurrenceStartDate = _appointment.Recurrence.StartDate;
                            if (_appointment.Recurrence.EndDate != null)
                            { objO365Recurrence.RecurrenceEndDate = (DateTime)_appointment.Recurrence.EndDate; }

                            Monthly objMonthly = new Monthly();
                            try
                            {
                                Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern objO365Monthly = (Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern)_appointment.Recurrence;
                                if (objO365Monthly != null)
                                {
                                    objMonthly.Interval = objO365Monthly.Interval;
                                    if (objO365Monthly.NumberOfOccurrences != null)
                                    { objMonthly.Occurrence = (int)objO365Monthly.NumberOfOccurrences; }
                                    if (objO365Monthly.HasEnd != null)
                                    {
                                        if (objO365Monthly.EndDate != null)
                                        { objMonthly.EndBy = true; }
                                        else
                                        {
                                            objMonthly.EndAfter = true;
                                        }
                                    }
                                    // The weekday is stored by enum name, such as "Tuesday".
                                    objMonthly.Week_Day = objO365Monthly.DayOfTheWeek.ToString();
                                    objMonthly.RecSubType = RecSubType.RegenMonthly;
                                }
                            }
                            catch (System.Exception) { }

                            objO365Recurrence.MonthlyRecurrence = objMonthly;
                            o365Appointment.RecurrenceType = (int)RecType.Monthly;
                        }
                        break;
                    case "YearlyPattern":
                        {
                            objO365Recurrence.RecurrencePattern = RecType.Yearly;
                            TimeSpan dt = _appointment.Duration;
                            objO365Recurrence.Duration = (dt.Hours * 60) + dt.Minutes;
                            objO365Recurrence.RecurrenceStartDate = _appointment.Recurrence.StartDate;
                            if (_appointment.Recurrence.EndDate != null)
                            { objO365Recurrence.RecurrenceEndDate = (DateTime)_appointment.Recurrence.EndDate; }

                            // This yearly mapping copies no Interval. Only the occurrence count,
                            // the end kind, the day of month and the month are copied.
                            Yearly objYealy = new Yearly();
                            try
                            {
                                Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern objO365Yearly = (Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern)_appointment.Recurrence;
                                if (objO365Yearly != null)
                                {

                                    if (objO365Yearly.NumberOfOccurrences != null)
                                    { objYealy.Occurrence = (int)objO365Yearly.NumberOfOccurrences; }
                                    if (objO365Yearly.HasEnd != null)
                                    {
                                        if (objO365Yearly.EndDate != null)
                                        { objYealy.EndBy = true; }
                                        else
                                        {
                                            objYealy.EndAfter = true;
                                        }
                                    }
                                    objYealy.DayOfMonth = objO365Yearly.DayOfMonth.ToString();
                                    objYealy.MonthOfYearEnum = objO365Yearly.Month;
                                    objYealy.RecSubType = RecSubType.Daily_yearly;
                                }
                            }
                            catch (System.Exception) { }

                            objO365Recurrence.YearlyRecurrence = objYealy;
                            o365Appointment.RecurrenceType = (int)RecType.Yearly;
                        }
                        break;
                    case "RelativeYearlyPattern":
                        {
                            // Relative yearly patterns keep the weekday, its index within the
                            // month and the month as enums. They are marked with
                            // RecSubType.RegenMonthly, the same sub type as relative monthly
                            // patterns.
                            objO365Recurrence.RecurrencePattern = RecType.Yearly;
                            TimeSpan dt = _appointment.Duration;
                            objO365Recurrence.Duration = (dt.Hours * 60) + dt.Minutes;
                            objO365Recurrence.RecurrenceStartDate = _appointment.Recurrence.StartDate;
                            if (_appointment.Recurrence.EndDate != null)
                            { objO365Recurrence.RecurrenceEndDate = (DateTime)_appointment.Recurrence.EndDate; }

                            Yearly objYearly = new Yearly();
                            try
                            {
                                Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern objO365Yearly = (Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern)_appointment.Recurrence;
                                if (objO365Yearly != null)
                                {
                                    if (objO365Yearly.NumberOfOccurrences != null)
                                    { objYearly.Occurrence = (int)objO365Yearly.NumberOfOccurrences; }
                                    if (objO365Yearly.HasEnd != null)
                                    {
                                        if (objO365Yearly.EndDate != null)
                                        { objYearly.EndBy = true; }
                                        else
                                        {
                                            objYearly.EndAfter = true;
                                        }
                                    }

                                    objYearly.WeekDaysEnum = objO365Yearly.DayOfTheWeek;
                                    objYearly.WeekEnum = objO365Yearly.DayOfTheWeekIndex;
                                    objYearly.MonthOfYearEnum = objO365Yearly.Month;
                                    objYearly.RecSubType = RecSubType.RegenMonthly;
                                }
                            }
                            catch (System.Exception) { }
                            objO365Recurrence.YearlyRecurrence = objYearly;
                            o365Appointment.RecurrenceType = (int)RecType.Yearly;
                        }
                        break;
                }

                // These two are set after the switch, so they apply to every recurring appointment
                // whichever case ran.
                o365Appointment.IsRecurring = true;
                o365Appointment.RecurrenceObject = objO365Recurrence;
            }
            
            if(m_downloadParams.m_objMode == Mode.Standard)
            {
                // Attachments are collected only in Standard mode. Attachments stays null when the
                // item has none.
                if ((_appointment.Attachments != null) && (_appointment.Attachments.Count > 0))
                {
                    o365Appointment.Attachments = new System.Collections.ArrayList();

                    foreach (Attachment attachment in _appointment.Attachments)
                    {
                        // A stop request ends this loop but not the method: the attachments
                        // collected so far are kept and the event below still fires.
                        if (CommonFlags.IsStop)
                        {
                            break;
                        }
                        try
                        {
                            // Each attachment id chains the calendar id created above with a new
                            // GUID of its own.
                            AttachmentID objAttachID = new AttachmentID(folderId.m_objMailboxId.m_strReaderID, folderId.m_objMailboxId.m_strMailboxID, folderId.m_strFolderID, objcalendarID.strCalendarID, Guid.NewGuid().ToString());

                            TORTEZA.SysMessagingItems.Attachment objAttachment = new TORTEZA.SysMessagingItems.Attachment();

                            if (objAttachment != null)
                            {
                                // IsInline becomes Hidden, and Name fills both FileName and
                                // DisplayName.
                                objAttachment.Hidden = attachment.IsInline;
                                objAttachment.LastModificationTime = attachment.LastModifiedTime;
                                objAttachment.PathName = attachment.ContentLocation;
                                objAttachment.FileName = attachment.Name;
                                objAttachment.DisplayName = attachment.Name;
                                objAttachment.FileSize = attachment.Size;
                                // The extension comes from the name. GetExtension returns an empty
                                // string for a name without a dot and null for a null name.
                                objAttachment.Extension = System.IO.Path.GetExtension(attachment.Name);
                                try
                                {
                                    if (String.IsNullOrEmpty(objAttachment.Extension))
                                    {
                                        // An attachment with no extension whose content type
                                        // contains "message", such as "message/rfc822", is given
                                        // the ".msg" extension.
                                        if (!String.IsNullOrEmpty(attachment.ContentType) && attachment.ContentType.ToLower().Contains("message"))
                                        {
                                            objAttachment.Extension = ".msg";
                                        }
                                    }
                                }
                                catch (Exception) { }



                                // Item attachments are not FileAttachment, so this yields null.
                                // saveattachment then fails inside its own catch, writes no file
                                // and leaves attchmentPath null. Because File.Exists(null) is
                                // false, such an attachment is kept with metadata only.
                                FileAttachment objFileAttach = attachment as FileAttachment;

                                objAttachment.Attachment_ID = objAttachID;

                                Office365MailReader.TheradAttachmentData objData = new Office365MailReader.TheradAttachmentData();
                                objData.attachmentName = attachment.Name;
                                objData.tmppath = this.m_DestinationTempPath;
                                objData.objFileAttach = objFileAttach;
                                objData.objAttachID = objAttachID;
                                objData.attachment = objAttachment;
                                objData.username = p_username;
                                string attchmentPath = null;
                                // saveattachment already fills AsArray when the download succeeds.
                                // The branches below decide whether the temp file is read again,
                                // or removed and the content dropped (ExcludeAll).
                                saveattachment(attachment.Name, this.m_DestinationTempPath, objFileAttach, objAttachID, objAttachment, p_username, ref attchmentPath);

                                // The content is kept unless every link in this chain exists and
                                // ExcludeAll is true. A null m_downloadParams, get-params object
                                // or filter counts as "keep".
                                if (m_downloadParams == null || m_downloadParams.m_objGetParams == null || m_downloadParams.m_objGetParams.AttachFilter == null || !m_downloadParams.m_objGetParams.AttachFilter.ExcludeAll)
                                {
                                    if (File.Exists(attchmentPath))
                                    {
                                        // Reading the file again replaces the bytes saveattachment
                                        // already stored, with the same content. The file is then
                                        // removed so the temp directory does not grow; a failed
                                        // delete is ignored and leaves the file behind.
                                        objAttachment.AsArray = File.ReadAllBytes(attchmentPath);
                                        try
                                        {
                                            File.Delete(attchmentPath);
                                        }
                                        catch (Exception) { }
                                    }
                                }
                                else
                                {
                                    // With ExcludeAll the attachment keeps its metadata but no content.
                                    objAttachment.AsArray = null;
                                    if (File.Exists(attchmentPath))
                                    {
                                        try
                                        {
                                            File.Delete(attchmentPath);
                                        }
                                        catch (Exception) { }
                                    }
                                }
                                objFileAttach = null;

                                // An attachment is added only when nothing above threw. A failing
                                // attachment is logged and left out, and the loop moves on to the
                                // next one.
                                o365Appointment.Attachments.Add(objAttachment);
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionLogger.logError("Class-> "+m_ClassName+"->RetriveO365Appointment():: InsideForeach  Attachments :: ", ex);
                            ExceptionLogger.logError("Stack Trace :: "+ex.StackTrace,null);
                        }

                    }
                }
            }

                // The calendar event is raised only when a subscriber exists. Without one,
                // isUpdate stays false and the id callback is not called either.
                if (o365Appointment != null && eveCalendarFound != null)
                {
                    eveCalendarFound.Invoke(o365Appointment);
                    isUpdate = true;
                    // The lock covers both the null test and the callback call. Handlers run while
                    // it is held, so a handler that blocks holds up any other call on this
                    // instance that reaches one of these locked sections.
                    lock(m_objDownloadedIDLock)
                    if (eventUpdateDownloadedItemsID != null)
                    {
                        if (isUpdate)
                        {
                            eventUpdateDownloadedItemsID(isUpdate, _appointment.Id.ToString());
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Exceptions not caught by a per-field try end up here. isUpdate keeps whatever
                // value it had, so it is true only if the event had already been raised.
                ExceptionLogger.logError("Class-> "+m_ClassName+"->RetriveO365Appointment()::", ex);
                ExceptionLogger.logError("Stack Trace :: "+ex.StackTrace,null);
            }

            return isUpdate;
        }

        /// <summary>
        /// Mail counterpart of the appointment conversion, and the only public Retrive method. It
        /// loads first-class properties plus MIME and builds a Mail with a fresh MailID. It then
        /// writes an .eml in Advanced mode or collects attachments in Standard mode, copies the
        /// remaining fields, hashes the result, and raises eventMail and the id callback. The
        /// finally block disposes the Mail. The method returns true only if eventMail fired.
        /// </summary>
        public bool RetriveO365MailValues(Item p_obj_Item, FolderID folderId, string p_FolderPath, string p_username)
        {
            bool isUpdate = false;
            Mail objEmailMessageValue = null;
            EmailMessage _emailmessage = null;
            MailManipulator objMailManipulator = null;
            PropertySet emailSet = null;
            MailID objMailID = null;
            try
            {
                #region retrieve/read a MAIL item from MS Exchange Folder
                // First-class properties plus MimeContent. The same set is reused for the retry
                // after a dropped connection.
                emailSet = new PropertySet(BasePropertySet.FirstClassProperties, ItemSchema.MimeContent);
                // An item that is not an EmailMessage throws InvalidCastException into the outer
                // catch, which logs it. The finally block still runs, and false is returned.
                _emailmessage = (EmailMessage)p_obj_Item;
                try
                {
                    if (CommonFlags.IsStop)
                    {
                        return false;
                    }
                    _emailmessage.Load(emailSet);
                }
                catch (Microsoft.Exchange.WebServices.Data.ServiceVersionException)
                {
                    // The managed thread id in these messages shows which thread wrote each line.
                    // They go through logError even where they mark progress rather than failure.
                    ExceptionLogger.logError("::::::::Error while loading property set. :" + Thread.CurrentThread.ManagedThreadId.ToString(), null);
                    try
                    {
                        PropertySet FirstClassPropertiesPropSet = new PropertySet(BasePropertySet.FirstClassProperties);
                        // A stop check comes before each fallback load, so a stop request between
                        // the two loads still returns false before the MIME request is made.
                        if (CommonFlags.IsStop)
                        {
                            return false;
                        }
                        ExceptionLogger.logError("::::::::Error while loading property set.:: Before Load :" + Thread.CurrentThread.ManagedThreadId.ToString(),null);
                        _emailmessage.Load(FirstClassPropertiesPropSet);
                        ExceptionLogger.logError("::::::::Error while loading property set.:: After Load :" + Thread.CurrentThread.ManagedThreadId.ToString(),null);
                    }
                    catch (Exception exx)
                    {
                        ExceptionLogger.logError("Class-> " + m_ClassName + "->retriveO365MailValues:: Retriving FirstClassProperties:" + Thread.CurrentThread.ManagedThreadId.ToString(), exx);
                        ExceptionLogger.logError("Stack Trace :: " + exx.StackTrace, null);
                    }

                    try
                    {
                        PropertySet MimeContentPropSet = new PropertySet(ItemSchema.MimeContent);
                        if (CommonFlags.IsStop)
                        {
                            return false;
                        }
                        ExceptionLogger.logError("Class-> " + m_ClassName + "->retriveO365MailValues:: Retriving MimeContent:: Before load:" + Thread.CurrentThread.ManagedThreadId.ToString(), null);
                        _emailmessage.Load(MimeContentPropSet);
                        ExceptionLogger.logError("Class-> " + m_ClassName + "->retriveO365MailValues:: Retriving MimeContent:: After load:" + Thread.CurrentThread.ManagedThreadId.ToString(), null);
                    }
                    catch (Exception exx)
                    {
                        ExceptionLogger.logError("Class-> " + m_ClassName + "->retriveO365MailValues:: Retriving MimeContent", exx);
                        ExceptionLogger.logError("Stack Trace :: "+exx.StackTrace,null);
                    }
                }
                catch (Microsoft.Exchange.WebServices.Data.ServiceRequestException sre)
                {
                    try
                    {
                        ExceptionLogger.logError("Class-> "+m_ClassName+"->retriveO365MailValues:: _ServiceRequestException" ,sre);
                        ExceptionLogger.logError("Stack Trace :: "+sre.StackTrace,null);
                        // Same exact-message test as in the appointment path. KeepAlive is not
                        // switched on here, because this method receives no ExchangeService.
                        if (sre.Message.ToLower() == "the request failed. unable to read data from the transport connection: an existing connection was forcibly closed by the remote host.")
                        {
                            if (CommonFlags.IsStop)
                            {
                                return false;
                            }
                            ExceptionLogger.logError("Class-> " + m_ClassName + "->retriveO365MailValues:: _ServiceRequestException :: ==== Before Load====:" + Thread.CurrentThread.ManagedThreadId.ToString(), null);
                            _emailmessage.Load(emailSet);
                            ExceptionLogger.logError("Class-> " + m_ClassName + "->retriveO365MailValues:: _ServiceRequestException :: ==== After Load====:" + Thread.CurrentThread.ManagedThreadId.ToString(), null);
                        }
                    }
                    catch(Exception ex)
                    {
                        ExceptionLogger.logError("Class-> "+m_ClassName+"->retriveO365MailValues:: _ServiceRequestException :: Inner Catch block ::", ex);
                        if (IsConnectionDisconnectedExcpetion(ex))
                        { return false; }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionLogger.logError("Class-> "+m_ClassName+"->retriveO365MailValues" ,ex);
                    ExceptionLogger.logError("Stack Trace :: "+ex.StackTrace,null);
                    if (IsConnectionDisconnectedExcpetion(ex))
                    { return false; }
                }

                objEmailMessageValue = new Mail();
                // The MailID gets a new GUID on each call. It is also the parent id of every
                // attachment collected below.
                objMailID = new MailID(folderId.m_objMailboxId.m_strReaderID, folderId.m_objMailboxId.m_strMailboxID, folderId.m_strFolderID, Guid.NewGuid().ToString());


                objEmailMessageValue.m_objIPMClassType = IPMClassType.Mail;

                objEmailMessageValue.m_objMailID = objMailID;
                // As with appointments, Advanced mode keeps the raw MIME as an .eml file and skips
                // attachment collection.
                if (m_downloadParams.m_objMode == Mode.Advanced)
                {
            #region Save as EML Format
            try
            {
                        // Same scheme as the appointment .ics file: a GUID name, CreateNew, and
                        // the MIME bytes as the server gave them; the stream closes on failure too.
                        objEmailMessageValue.m_strEMLFilePath = this.m_DestinationTempPath + "\\" + Guid.NewGuid() + ".eml";
                        using (FileStream fsSource = new FileStream(objEmailMessageValue.m_strEMLFilePath, FileMode.CreateNew))
                        {
                            byte[] mimeBytes = _emailmessage.MimeContent.Content;
                            fsSource.Write(mimeBytes, 0, mimeBytes.Length);
                            fsSource.Flush();
                            mimeBytes = null;
                        }
                    }
                    catch (Exception)
                    {
                    }
            #endregion
                }


                #region obtaining from attachments
                // Every early return from here on still passes through the finally block, which
                // disposes the partly built Mail.
                if (CommonFlags.IsStop)
                {
                    return false;
                }
                if (m_downloadParams.m_objMode == Mode.Standard)
                {
                    // Attachments stays null when the message has none.
                    if ((_emailmessage.Attachments != null) && (_emailmessage.Attachments.Count > 0))
                    {
                        objEmailMessageValue.Attachments = new System.Collections.ArrayList();
                        // These three are declared outside the loop and cleared in the finally of
                        // every iteration, so no object from one attachment is carried into the
                        // next.
                        TORTEZA.SysMessagingItems.Attachment objAttachment = null;
                        AttachmentID objAttachID = null;
                        FileAttachment objFileAttach = null;

                        foreach (Attachment attachment in _emailmessage.Attachments)
                        {
                            if (CommonFlags.IsStop)
                            {
                                break;
                            }
                            try
                            {
                                try
                                {
                                    string attchmentPath = null;
                                    objAttachment = new TORTEZA.SysMessagingItems.Attachment();
                                    objAttachID = new AttachmentID(folderId.m_objMailboxId.m_strReaderID, folderId.m_objMailboxId.m_strMailboxID, folderId.m_strFolderID, objMailID.m_strMailID, Guid.NewGuid().ToString());
                                    
                                        if (objAttachment != null)
                                        {
                                            objAttachment.Hidden = attachment.IsInline;
                                            objAttachment.LastModificationTime = attachment.LastModifiedTime;
                                            objAttachment.PathName = attachment.ContentLocation;
                                            objAttachment.FileName = attachment.Name;
                                            objAttachment.DisplayName = attachment.Name;
                                            objAttachment.FileSize = attachment.Size;
                                            objAttachment.Extension = System.IO.Path.GetExtension(attachment.Name);
                                            try
                                            {
                                                if (String.IsNullOrEmpty(objAttachment.Extension))
                                                {
                                                    if (!String.IsNullOrEmpty(attachment.ContentType) && attachment.ContentType.ToLower().Contains("message"))
                                                    {
                                                        objAttachment.Extension = ".msg";
                                                    }
                                                }
                                            }
                                            catch (Exception) { }
                                            objAttachment.Attachment_ID = objAttachID;

                                            objFileAttach = attachment as FileAttachment;

                                            // As in the appointment path, an item attachment gives
                                            // a null FileAttachment. saveattachment logs the
                                            // failure and attchmentPath stays null.
                                            saveattachment(attachment.Name, m_DestinationTempPath, objFileAttach, objAttachID, objAttachment, p_username, ref attchmentPath);

                                            if (m_downloadParams == null || m_downloadParams.m_objGetParams == null || m_downloadParams.m_objGetParams.AttachFilter == null || !m_downloadParams.m_objGetParams.AttachFilter.ExcludeAll)
                                            {
                                                if (File.Exists(attchmentPath))
                                                {
                                                    objAttachment.AsArray = File.ReadAllBytes(attchmentPath);
                                                    try
                                                    {
                                                        File.Delete(attchmentPath);
                                                    }
                                                    catch (Exception) { }
                                                }
                                            }
                                            else
                                            {
                                                // With ExcludeAll the attachment keeps its metadata but no content.
                                                objAttachment.AsArray = null;
                                            }

                                            objEmailMessageValue.Attachments.Add(objAttachment);
                                            // This delete runs after both branches and has no try
                                            // of its own. If it throws, the attachment has already
                                            // been added; the inner catch logs the error and the
                                            // loop continues. In the ExcludeAll branch this is the
                                            // only delete, so the file is removed there as well.
                                            if (File.Exists(attchmentPath))
                                            {
                                                File.Delete(attchmentPath);
                                            }
                                            objFileAttach = null;
                                            objAttachment = null;
                                            objAttachID = null;
                                        }
                                }
                                catch (Exception ex)
                                {
                                    ExceptionLogger.logError("Class-> " + m_ClassName + "->retriveO365MailValues():: InsideForeach  Attachments :: ", ex);
                                    ExceptionLogger.logError("Stack Trace :: "+ex.StackTrace,null);
                                }
                            }
                            finally
                            {
                                if (objFileAttach != null)
                                { objFileAttach = null; }

                                if (objAttachment != null)
                                { objAttachment = null; }

                                if (objAttachID != null)
                                { objAttachID = null; }
                            }
                        }
                    }
                }
                #endregion

                #region From Message
                if (CommonFlags.IsStop)
                {
                    return false;
                }
                try
                {
                    if (_emailmessage.Subject != null)
                    {
                        objEmailMessageValue.Subject = _emailmessage.Subject;
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region Body
                try
                {
                    // The ServiceObjectPropertyException catch, for a Body that was not loaded,
                    // behaves like the general one: both body fields stay unset.
                    if (_emailmessage.Body != null && _emailmessage.Body.BodyType.ToString().ToUpper() == "HTML")
                    {
                        if (_emailmessage.Body != null)
                        {
                            objEmailMessageValue.HTMLBody = _emailmessage.Body.ToString().TrimStart(new char[] { });
                        }
                    }
                    else if (_emailmessage.Body != null)
                    {
                        objEmailMessageValue.Body = _emailmessage.Body.Text;
                    }
                }
                catch (Microsoft.Exchange.WebServices.Data.ServiceObjectPropertyException)
                {
                }
                catch (System.Exception) { }
                #endregion

                #region Importance
                try
                {
                    // Same 0/1/2 importance mapping as for appointments; any other value leaves
                    // Importance unset.
                    switch (_emailmessage.Importance)
                    {
                        case Microsoft.Exchange.WebServices.Data.Importance.High:
                            
                            objEmailMessageValue.Importance = 2;
                            break;
                        case Microsoft.Exchange.WebServices.Data.Importance.Low:
                            
                            objEmailMessageValue.Importance = 0;
                            break;
                        case Microsoft.Exchange.WebServices.Data.Importance.Normal:
                            
                            objEmailMessageValue.Importance = 1;
                            break;
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region Categories
                String strCategory = null;
                try
                {
                    if (_emailmessage.Categories != null && _emailmessage.Categories.Count > 0)
                    {
                        foreach (String category in _emailmessage.Categories)
                        {
                            // Mail categories are joined with ";". For example, ["A","B"]
                            // becomes "A;B".
                            strCategory = (strCategory == null) ? category : strCategory + ";" + category;
                        }
                        if (!String.IsNullOrEmpty(strCategory))
                        {
                            objEmailMessageValue.Categories = strCategory;
                        }
                        strCategory = null;
                    }
                }
                catch (System.Exception) { }
                strCategory = null;
                #endregion


                #region Convesation Index
                try
                {
                    if (_emailmessage.ConversationId != null)
                    {
                        objEmailMessageValue.ConversationIndex = _emailmessage.ConversationId.ToString();
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region DateTimeCreated
                try
                {
                    if (_emailmessage.DateTimeCreated != DateTime.MaxValue && _emailmessage.DateTimeCreated != DateTime.MinValue)
                    {
                        objEmailMessageValue.CreationTime = _emailmessage.DateTimeCreated;
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region DateTimeReceived
                try
                {
                    if (_emailmessage.DateTimeReceived != DateTime.MinValue && _emailmessage.DateTimeReceived != DateTime.MaxValue)
                    {
                        objEmailMessageValue.ReceivedDateTime = _emailmessage.DateTimeReceived;
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region DateTimeSent
                try
                {
                    if (_emailmessage.DateTimeSent != DateTime.MaxValue && _emailmessage.DateTimeSent != DateTime.MinValue)
                    {
                        objEmailMessageValue.SentOn = _emailmessage.DateTimeSent;
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region To
                try
                {
                    if (_emailmessage.ToRecipients != null)
                    {
                        for (int _index = 0; _index < _emailmessage.ToRecipients.Count; _index++)
                        {
                            // A recipient with no address falls back to its display name, and the
                            // entries are separated by ";".
                            if (!String.IsNullOrEmpty(_emailmessage.ToRecipients[_index].Address))
                            {
                                objEmailMessageValue.To += _emailmessage.ToRecipients[_index].Address + ";";
                            }
                            else
                            {
                                objEmailMessageValue.To += _emailmessage.ToRecipients[_index].Name + ";";
                            }
                        }
                        if (objEmailMessageValue.To != null)
                        {
                            objEmailMessageValue.To = objEmailMessageValue.To.TrimEnd(new char[] { ';' });
                        }
                    }
                }
                catch (System.Exception) { }
                if (String.IsNullOrEmpty(objEmailMessageValue.To) && _emailmessage.DisplayTo != null)
                { objEmailMessageValue.To = _emailmessage.DisplayTo; }
                #endregion

                #region CC

                try
                {
                    // CC follows the To rule: the address when present, otherwise the display
                    // name, with ";" between entries and DisplayCc as the fallback when the result
                    // is empty. One recipient with address "A" and one with only the name "B" give
                    // "A;B".
                    if (_emailmessage.CcRecipients != null)
                    {
                        for (int _index = 0; _index < _emailmessage.CcRecipients.Count; _index++)
                        {
                            if (!String.IsNullOrEmpty(_emailmessage.CcRecipients[_index].Address))
                            {
                                objEmailMessageValue.CC += _emailmessage.CcRecipients[_index].Address + ";";
                            }
                            else
                            {
                                objEmailMessageValue.CC += _emailmessage.CcRecipients[_index].Name + ";";
                            }
                        }
                        if (objEmailMessageValue.CC != null)
                        {
                            objEmailMessageValue.CC = objEmailMessageValue.CC.TrimEnd(new char[] { ';' });
                        }
                    }
                }
                catch (System.Exception) { }
                if (String.IsNullOrEmpty(objEmailMessageValue.CC) && _emailmessage.DisplayCc != null)
                { objEmailMessageValue.CC = _emailmessage.DisplayCc; }

                #endregion

                #region Bcc
                try
                {
                    // BCC uses the same address-or-name rule but has no display fallback, so it
                    // stays null when BccRecipients is null or empty.
                    if (_emailmessage.BccRecipients != null)
                    {
                        for (int _index = 0; _index < _emailmessage.BccRecipients.Count; _index++)
                        {
                            if (!String.IsNullOrEmpty(_emailmessage.BccRecipients[_index].Address))
                            {
                                objEmailMessageValue.BCC += _emailmessage.BccRecipients[_index].Address + ";";
                            }
                            else
                            {
                                objEmailMessageValue.BCC += _emailmessage.BccRecipients[_index].Name + ";";
                            }
                        }
                        if (objEmailMessageValue.BCC != null)
                        {
                            objEmailMessageValue.BCC = objEmailMessageValue.BCC.TrimEnd(new char[] { ';' });
                        }
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region From

                try
                {
                    if (_emailmessage.From != null)
                    {
                        objEmailMessageValue.SenderEmailAddress = _emailmessage.From.Address;
                        objEmailMessageValue.SenderName = _emailmessage.From.Name;
                    }
                }
                catch (System.Exception) { }
                #endregion 

                try
                {
                    // UnRead is the inverse of IsRead. If IsRead was not loaded, the getter throws
                    // and UnRead keeps its default.
                    objEmailMessageValue.UnRead = !_emailmessage.IsRead;
                }
                catch (System.Exception) { }


                #region InternetMessageHeaders
                InternetMessageHeaderCollection headers = null;
                try
                {
                    if (_emailmessage.InternetMessageHeaders != null)
                    {
                        headers = _emailmessage.InternetMessageHeaders;
                        // Each header's ToString text is followed by CRLF, final line break
                        // included: two headers give "h1\r\nh2\r\n". Nothing is stored when the
                        // loop produces no text.
                        string _strInternetHeader = null;
                        foreach (InternetMessageHeader header in headers)
                        {
                            _strInternetHeader += header.ToString() + "\r\n";
                        }
                        if (!string.IsNullOrEmpty(_strInternetHeader))
                        {
                            objEmailMessageValue.TransportMessageHeader = _strInternetHeader;
                        }
                    }


                }
                catch (System.Exception) { }
                finally
                {
                    if (headers != null)
                    { headers = null; }
                }
                #endregion

                #region inReplyTo
                try
                {
                    if (_emailmessage.InReplyTo != null)
                    {
                        // ReplyTo holds the raw InReplyTo string. Unlike in the appointment path,
                        // To is built from ToRecipients and is not affected by it.
                        objEmailMessageValue.ReplyTo = _emailmessage.InReplyTo;
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region Item ID
                try
                {
                    if (_emailmessage.Id != null)
                    {
                        objEmailMessageValue.EntryID = _emailmessage.Id.ToString();
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region Is Deleted
                try
                {
                    if (_emailmessage.IsDirty)
                    {
                        objEmailMessageValue.IsDeleted = _emailmessage.IsDirty;
                    }
                }
                catch (System.Exception) { }
                #endregion 

                #region LastModifiedTime
                try
                {
                    if (_emailmessage.LastModifiedTime != DateTime.MinValue && _emailmessage.LastModifiedTime != DateTime.MaxValue)
                    { objEmailMessageValue.LastModificationTime = _emailmessage.LastModifiedTime; }
                }
                catch (System.Exception) { }
                #endregion

                #region Parent Folder Id
                try
                {
                    if (_emailmessage.ParentFolderId != null)
                    {
                        // Parent holds the Exchange parent folder id as text. The caller's folder
                        // path goes separately into m_strFolderPath below.
                        objEmailMessageValue.Parent = _emailmessage.ParentFolderId.ToString();
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region  Size
                try
                {
                    objEmailMessageValue.Size = _emailmessage.Size;
                }
                catch (System.Exception) { }
                #endregion

                #region Folder Path
                try
                {
                    objEmailMessageValue.m_strFolderPath = p_FolderPath;
                }
                catch (System.Exception) { }
                #endregion

                #region ReminderDueBy
                try
                {
                    if (_emailmessage.ReminderDueBy != DateTime.MinValue && _emailmessage.ReminderDueBy != DateTime.MaxValue)
                    { objEmailMessageValue.ReminderTime = _emailmessage.ReminderDueBy; }
                }
                catch (System.Exception) { }
                #endregion

                #region InternetMessageId
                try
                {
                    // InternetMessageID is filled from Id.UniqueId, the Exchange item id, not from
                    // a message header.
                    objEmailMessageValue.InternetMessageID = _emailmessage.Id.UniqueId;
                }
                catch (System.Exception) { }

                #endregion

                objMailManipulator = new MailManipulator();
                // The hash is taken after every field above is filled and before eventMail fires,
                // so handlers see the final MD5.
                objEmailMessageValue.MD5 = objMailManipulator.GetMD5Value(objEmailMessageValue);
                
                // Without an eventMail subscriber nothing is raised and isUpdate stays false; the
                // Mail is still disposed in the finally block.
                if (objEmailMessageValue != null && eventMail != null)
                {
                    eventMail.Invoke(objEmailMessageValue);
                    isUpdate = true;

                    // Same lock scope as in the appointment path: handlers of the id callback run
                    // while the lock is held.
                    lock(m_objDownloadedIDLock)
                    if (eventUpdateDownloadedItemsID != null)
                    {
                        if (isUpdate)
                        {
                            eventUpdateDownloadedItemsID(isUpdate, _emailmessage.Id.ToString());
                        }

                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->retriveO365MailValues()::", ex);
                ExceptionLogger.logError("Stack Trace :: "+ex.StackTrace,null);
            }
            finally
            {
                try
                {
                    if (objEmailMessageValue != null)
                    {
                        // Disposal happens after the events, so a subscriber that keeps the Mail
                        // for later use is holding a disposed object. Any error from Dispose is
                        // ignored.
                        objEmailMessageValue.Dispose();
                    }
                }
                catch (System.Exception) { }
                // Clearing locals and parameters only drops this method's own references; the
                // caller's variables and the objects themselves are unaffected.
                objEmailMessageValue = null;
                _emailmessage = null;
                objMailManipulator = null;
                emailSet = null;
                objMailID = null;
                p_obj_Item = null;
                folderId = null;
                p_FolderPath = null;
                p_username = null;
            }

            // The finally block has already run by the time this value is returned.
            return isUpdate;
        }

        /// <summary>
        /// Has the single object-parameter shape used by ParameterizedThreadStart and WaitCallback.
        /// It unpacks TheradAttachmentData and calls saveattachment, but discards the written path,
        /// so the file is neither read back nor deleted here.
        /// </summary>
        private void SaveAttachmentTask(object obj)
        {
            Office365MailReader.TheradAttachmentData objData=null;
            try
            {
                 // An argument of the wrong type throws InvalidCastException, which is logged in
                 // the same way as any other failure here.
                 objData = (Office365MailReader.TheradAttachmentData)obj;
                 string attchmentPath = null;
                saveattachment(objData.attachmentName, objData.tmppath, objData.objFileAttach, objData.objAttachID, objData.attachment, objData.username, ref attchmentPath);
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->SaveAttachmentTask()::", ex);
                ExceptionLogger.logError("Stack Trace :: "+ex.StackTrace,null);
            }
        }

        /// <summary>
        /// Writes one file attachment to a uniquely named file in tmppath, fills attachment.AsArray
        /// from that file and raises eventUpdateAttachmentEntry. On success, AttchmentPath receives
        /// the file path. On any failure, such as a null objFileAttach for an item attachment, the
        /// error is logged, no event fires and AttchmentPath keeps the caller's value.
        /// </summary>
        private void saveattachment(string attachmentName, string tmppath,FileAttachment objFileAttach, AttachmentID objAttachID, TORTEZA.SysMessagingItems.Attachment attachment, string p_username ,ref string AttchmentPath)
        {
           
            string uniqueID = null;
            AttachmentEntry entry=new AttachmentEntry ();
            try
            {
                        #region Attachment extraction
                        #region Retrieve path and Name of Attachment

                        // The file name is a new GUID plus the original extension: "report.pdf"
                        // becomes "<guid>.pdf". A name without an extension gives a bare GUID.
                        string attachmentExtension = Path.GetExtension(attachmentName);
                        string attachmentFinName = Guid.NewGuid().ToString() + attachmentExtension;

                        #region Extract Attachment from file
                        // Created on demand, including any missing parent directories, so the
                        // first attachment of a run can target a directory that did not exist yet.
                        if (!Directory.Exists(tmppath))
                        {
                            Directory.CreateDirectory(tmppath);
                        }

                        tmppath = tmppath + "\\" + attachmentFinName;

                        // A fresh GUID rarely collides, but this loop still searches for an unused
                        // name by appending an index before the extension.
                        if (File.Exists(tmppath))
                        {
                            string filePathToCheck = tmppath;
                            int index = 1;
                            while (File.Exists(filePathToCheck))
                            {
                                // Each suffix builds on the name already tried, so the indexes
                                // accumulate: if "g.pdf" is taken the next try is "g_1.pdf", then
                                // "g_1_2.pdf", then "g_1_2_3.pdf".
                                string temptmppath = Path.GetFileNameWithoutExtension(filePathToCheck);
                                temptmppath = temptmppath + "_" + index;
                                // The directory part is recovered from the last backslash, the
                                // same separator used when the path was built.
                                filePathToCheck = filePathToCheck.Substring(0, filePathToCheck.LastIndexOf('\\'));
                                filePathToCheck = filePathToCheck + "\\" + temptmppath + attachmentExtension;
                                index++;
                            }

                            tmppath = filePathToCheck;
                        }

                        // Load with a file name has the managed API download the attachment
                        // content and write it to that path. A null objFileAttach throws here,
                        // before any path is handed back.
                        objFileAttach.Load(tmppath);
                        if (File.Exists(tmppath))
                        {
                            // AsArray is set here, so callers that read the file again overwrite
                            // it with the same bytes.
                            attachment.AsArray = File.ReadAllBytes(tmppath);
                        }

                        // The event key is the AttachmentID's GetUniqueID() value.
                        uniqueID = objAttachID.GetUniqueID(); ;
                        entry.Attachment_Path = tmppath;
                        // The path is handed back only after a successful Load, so callers can use
                        // File.Exists on it to tell whether content was saved.
                        AttchmentPath = tmppath;
                        entry.attachment = attachment;
                        // Handlers run before the caller reads and deletes the file, so the file
                        // at Attachment_Path still exists while the event runs.
                        if (eventUpdateAttachmentEntry !=null)
                        {
                            eventUpdateAttachmentEntry(uniqueID, entry);
                        }

                        #endregion
                        #endregion
                        #endregion
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->saveattachment() :: ", ex);
                ExceptionLogger.logError("Stack Trace :: "+ex.StackTrace,null);
            }
            finally
            {
                // Clearing the local does not affect the reference a handler received.
                entry = null;
            }

        }

        /// <summary>
        /// Function to check if the cause of connection is exceptions caused due to Service Reqeust Exception
        /// which causes the login to terminate
        /// </summary>
        private  bool IsConnectionDisconnectedExcpetion(Exception ex)
        {
            // The test is on the text of the runtime type's full name, so only an exception whose
            // own type name contains that string matches; inner exceptions are not examined. A
            // match sets m_ConnectionError, and callers use true to give up on the current item.
            if (ex.GetType().ToString().Contains("Microsoft.Exchange.WebServices.Data.ServiceRequestException"))
            {
                this.m_ConnectionError = true;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Retrive Contact groups
        /// </summary>
        internal void RetriveContactgroup(Item p_obj_Item, FolderID folderId, string p_FolderPath, ExchangeService p_ExchnageService,string p_username)
        {
            // Converts a contact group into a DistListItem and raises it through eveContactfound,
            // followed by the id callback. Unlike the other Retrive methods it returns nothing,
            // and it has no stop check before loading and no fallback or retry. A failing Load
            // goes straight to the outer catch, which logs it, and nothing is raised.
            DistListItem tempcontactGroup = null;
            ContactGroup contactGroup = null;
            try
            {
                PropertySet propset = new PropertySet(BasePropertySet.FirstClassProperties, ItemSchema.MimeContent, ItemSchema.Body, ItemSchema.Attachments, ItemSchema.Categories, ItemSchema.DateTimeCreated, ItemSchema.DateTimeReceived, ItemSchema.DateTimeSent, ItemSchema.DisplayCc, ContactGroupSchema.DisplayName, ItemSchema.DisplayTo, ContactGroupSchema.FileAs, ItemSchema.Flag, ItemSchema.Id, ItemSchema.InReplyTo, ItemSchema.ItemClass, ItemSchema.LastModifiedName, ItemSchema.LastModifiedTime, ContactGroupSchema.Members, ItemSchema.RetentionDate, ItemSchema.Subject);
                // An item that is not a ContactGroup throws InvalidCastException into the outer
                // catch.
                contactGroup = (ContactGroup)p_obj_Item;
                contactGroup.Load();

                // A new GUID on each call, which also forms the parent part of each attachment id
                // below.
                DistributionListID objDistributionlist = new DistributionListID(folderId.m_objMailboxId.m_strReaderID, folderId.m_objMailboxId.m_strMailboxID, folderId.m_strFolderID, Guid.NewGuid().ToString());
                tempcontactGroup = new DistListItem();

                tempcontactGroup.DistList_ID = objDistributionlist;
                try
                {
                    tempcontactGroup.DLName = contactGroup.DisplayName;
                }
                catch (System.Exception) { }

                if (CommonFlags.IsStop)
                {
                    return;
                }
                #region loop
                try
                {
                    // The loop runs only when HasAttachments is true. If HasAttachments was not
                    // loaded, the getter throws, the surrounding empty catch absorbs it, and the
                    // group is raised without attachments.
                    if (contactGroup.HasAttachments && contactGroup.Attachments != null)
                    {
                        tempcontactGroup.Attachments = new System.Collections.ArrayList();

                        // Unlike in the appointment and mail paths, collection here does not
                        // depend on the download mode.
                        foreach (Attachment attachment in contactGroup.Attachments)
                        {
                            if (CommonFlags.IsStop)
                            {
                                break;
                            }
                            try
                            {
                                AttachmentID objAttachID = new AttachmentID(folderId.m_objMailboxId.m_strReaderID, folderId.m_objMailboxId.m_strMailboxID, folderId.m_strFolderID, objDistributionlist.strDistributionListID, Guid.NewGuid().ToString());
                                TORTEZA.SysMessagingItems.Attachment objAttachment = new TORTEZA.SysMessagingItems.Attachment();

                                if (objAttachment != null)
                                {
                                    objAttachment.Hidden = attachment.IsInline;
                                    objAttachment.LastModificationTime = attachment.LastModifiedTime;
                                    objAttachment.PathName = attachment.ContentLocation;
                                    objAttachment.FileName = attachment.Name;
                                    objAttachment.DisplayName = attachment.Name;
                                    objAttachment.FileSize = attachment.Size;
                                    objAttachment.Extension = System.IO.Path.GetExtension(attachment.Name);
                                    try
                                    {
                                        if (String.IsNullOrEmpty(objAttachment.Extension))
                                        {
                                            if (!String.IsNullOrEmpty(attachment.ContentType) && attachment.ContentType.ToLower().Contains("message"))
                                            {
                                                objAttachment.Extension = ".msg";
                                            }
                                        }
                                    }
                                    catch (Exception) { } 


                                    FileAttachment objFileAttach = attachment as FileAttachment;

                                    objAttachment.Attachment_ID = objAttachID;

                                    Office365MailReader.TheradAttachmentData objData = new Office365MailReader.TheradAttachmentData();
                                    objData.attachmentName = attachment.Name;
                                    objData.tmppath = this.m_DestinationTempPath;
                                    objData.objFileAttach = objFileAttach;
                                    objData.objAttachID = objAttachID;
                                    objData.attachment = objAttachment;
                                    objData.username = p_username;
                                    string attchmentPath = null;
                                    saveattachment(attachment.Name, this.m_DestinationTempPath, objFileAttach, objAttachID, objAttachment, p_username, ref attchmentPath);

                                    // Same keep-or-drop rule as for the other item kinds. In both
                                    // branches the temp file is deleted when it exists, and a
                                    // failed delete is ignored.
                                    if (m_downloadParams == null || m_downloadParams.m_objGetParams == null || m_downloadParams.m_objGetParams.AttachFilter == null || !m_downloadParams.m_objGetParams.AttachFilter.ExcludeAll)
                                    {
                                        if (File.Exists(attchmentPath))
                                        {
                                            objAttachment.AsArray = File.ReadAllBytes(attchmentPath);
                                            try
                                            {
                                                File.Delete(attchmentPath);
                                            }
                                            catch (Exception) { }
                                        }
                                    }
                                    else
                                    {
                                        // With ExcludeAll the attachment keeps its metadata but no content.
                                        objAttachment.AsArray = null;
                                        if (File.Exists(attchmentPath))
                                        {
                                            try
                                            {
                                                File.Delete(attchmentPath);
                                            }
                                            catch (Exception) { }
                                        }
                                    }
                                    objFileAttach = null;

                                    tempcontactGroup.Attachments.Add(objAttachment);
                                }
                            }
                            catch (Exception ex)
                            {
                                ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveO365Appointment():: InsideForeach  Attachments :: ", ex);
                                ExceptionLogger.logError("Stack Trace :: "+ex.StackTrace,null);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                #endregion

                try
                {
                    if (contactGroup.Body != null && contactGroup.Body.BodyType.ToString().ToUpper() == "HTML")
                    {
                        if (contactGroup.Body != null)
                        {
                            tempcontactGroup.HTMLBody = contactGroup.Body.ToString().TrimStart(new char[] { });
                        }
                    }
                    else if (contactGroup.Body != null)
                    {
                        tempcontactGroup.Body = contactGroup.Body.Text;
                    }
                }
                catch (System.Exception) { }

                try
                {
                    if (contactGroup.Categories != null && contactGroup.Categories.Count > 0)
                    {
                        string strCategory = null;

                        foreach (String category in contactGroup.Categories)
                        {
                            // Group categories are joined with ";", in the same way as
                            // mail.
                            strCategory = (strCategory == null) ? category : strCategory + ";" + category;
                        }

                        if (!String.IsNullOrEmpty(strCategory))
                        {
                            tempcontactGroup.Categories = strCategory;
                        }
                        strCategory = null;
                    }
                }
                catch (System.Exception) { }



                #region DateTimeCreated

                try
                {
                    // Copied without the MinValue/MaxValue filter used for mail and contacts, so a
                    // sentinel date is stored as is.
                    tempcontactGroup.CreationTime = contactGroup.DateTimeCreated;
                }
                catch (System.Exception) { }
                #endregion

                #region Item ID
                try
                {
                    if (contactGroup.Id != null)
                    {
                        // The group's EntryID is the bare UniqueId, while appointments and mail
                        // use Id.ToString().
                        tempcontactGroup.EntryID = contactGroup.Id.UniqueId;
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region FileAs
                try
                {
                    tempcontactGroup.FileAs = contactGroup.FileAs;
                }
                catch (System.Exception) { }
                #endregion

                #region Flag Due Date
                try
                {
                    tempcontactGroup.FlagDueBy = contactGroup.Flag.DueDate;
                }
                catch (System.Exception) { }
                #endregion

                #region Flag Status
                try
                {
                    // A direct enum cast stores the numeric value. A null Flag throws here and in
                    // the due-date block above, and both flag fields keep their defaults.
                    tempcontactGroup.FlagStatus = (int )contactGroup.Flag.FlagStatus;
                }
                catch (System.Exception) { }
                #endregion

                #region  Folder Path
                try
                {
                    tempcontactGroup.FolderPath = p_FolderPath;
                }
                catch (System.Exception) { }
                #endregion

                #region Importance
                try
                {
                    // Importance is cast straight from the enum rather than going through the
                    // explicit 0/1/2 switch used for the other item kinds.
                    tempcontactGroup.Importance = (int)contactGroup.Importance;
                }
                catch (System.Exception) { }
                #endregion

                #region ItemClass
                try
                {
                    // IPMClass takes the item class string reported by the server.
                    tempcontactGroup.IPMClass = contactGroup.ItemClass;
                }
                catch (System.Exception) { }
                #endregion

                #region Members

                try
                {
                    if (contactGroup.Members != null)
                    {
                        // MemberCount is set even for an empty group, but Members is created only
                        // when there is at least one member, so an empty group has MemberCount 0
                        // and Members null.
                        tempcontactGroup.MemberCount = contactGroup.Members.Count;
                        if (contactGroup.Members.Count > 0)
                        {

                            tempcontactGroup.Members = new System.Collections.ArrayList();

                            foreach (GroupMember Member in contactGroup.Members)
                            {
                                try
                                {
                                    DistListEntry _distListEntry = new DistListEntry();
                                    // The address is preferred, and the name is stored only when
                                    // the address is null. A member with neither still adds an
                                    // empty entry. A member that throws is skipped without
                                    // stopping the loop.
                                    if (Member.AddressInformation != null && Member.AddressInformation.Address != null)
                                    {
                                        _distListEntry.EmailID = Member.AddressInformation.Address;
                                    }
                                    else if (Member.AddressInformation != null && Member.AddressInformation.Name != null)
                                    {
                                        _distListEntry.Name = Member.AddressInformation.Name;
                                    }
                                    tempcontactGroup.Members.Add(_distListEntry);
                                }
                                catch (System.Exception) { }
                            }
                        }
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region CC
                try
                {
                    tempcontactGroup.CC = contactGroup.DisplayCc;
                }
                catch (System.Exception) { }
                #endregion

                #region To

                try
                {
                    // To takes InReplyTo when present and DisplayTo otherwise; CC above is
                    // DisplayCc copied as is.
                    if (contactGroup.InReplyTo != null)
                    {
                        tempcontactGroup.To = contactGroup.InReplyTo;
                    }
                    else
                    {
                        tempcontactGroup.To = contactGroup.DisplayTo;
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region ReceivedTime
                try
                {
                    tempcontactGroup.ReceivedTime = contactGroup.DateTimeReceived;
                }
                catch (System.Exception) { }
                #endregion

                #region Subject
                try
                {
                    tempcontactGroup.Subject = contactGroup.Subject;

                }
                catch (System.Exception) { }
                #endregion

                #region Size
                try
                {
                    tempcontactGroup.Size = contactGroup.Size;
                }
                catch (System.Exception) { }
                #endregion
                #region Item Class Type
                try
                {
                    // Set before the event, so handlers of the shared eveContactfound see this
                    // item as a DistList.
                    tempcontactGroup.m_objIPMClassType = IPMClassType.DistList;
                }
                catch (System.Exception) { }
                #endregion
                // Without a subscriber nothing is raised, and the id callback is skipped too.
                if (tempcontactGroup != null && eveContactfound != null)
                {
                    eveContactfound.Invoke(tempcontactGroup);

                    if (eventUpdateDownloadedItemsID != null)
                    {
                        eventUpdateDownloadedItemsID(true, contactGroup.Id.ToString());
                    }
                }
            }
            catch (System.Exception ex) 
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveContactgroup :: ", ex);
                ExceptionLogger.logError("Stack Trace :: "+ex.StackTrace,null);
            }
        }

        /// <summary>
        /// Retrive Contact
        /// </summary>
        internal bool RetriveContact(Item p_obj_Item, FolderID folderId, string p_FolderPath, ExchangeService p_ExchnageService, string p_username)
        {
            // Converts a contact into a ContactItem and raises it through eveContactfound. Loading
            // follows the appointment pattern: the full set, a two-step fallback on
            // ServiceVersionException, and one retry after the exact connection-closed message.
            // Attachments are collected in every mode; then the personal, address, e-mail, phone
            // and date fields are copied. Returns true once the event has been raised.
            bool isUpdate = false;
            ContactItem tempcontact = null;
            Contact contact=null;
            try
            {
            // Extended MAPI properties requested on top of the first-class set. The two-argument
            // definitions address a property by tag alone; the three-argument ones use a default
            // property set and an id. Each one is read back below with TryGetProperty.
            ExtendedPropertyDefinition extPropDefHobbies = new ExtendedPropertyDefinition(0x3A43, MapiPropertyType.String);
            ExtendedPropertyDefinition extPropDefSchool = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 0x80E9, MapiPropertyType.String);
            ExtendedPropertyDefinition extPropDefLocation = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Appointment, 0x8208, MapiPropertyType.String);
            ExtendedPropertyDefinition extPropDefPersonalHomePage = new ExtendedPropertyDefinition(0x3A50, MapiPropertyType.String);
            ExtendedPropertyDefinition extPropDefTitle = new ExtendedPropertyDefinition(0x3A45, MapiPropertyType.String);

	   // The set starts with first-class properties plus MIME, extended properties, ContactSource
	   // and Profession. The five definitions are added next, and the same set is reused for the
	   // retry.
	   PropertySet _propset=new Microsoft.Exchange.WebServices.Data.PropertySet ( BasePropertySet.FirstClassProperties, ItemSchema.MimeContent, ServiceObjectSchema.ExtendedProperties, Microsoft.Exchange.WebServices.Data.ContactSchema.ContactSource, Microsoft.Exchange.WebServices.Data.ContactSchema.Profession );
	   _propset.Add(extPropDefHobbies);
	   _propset.Add(extPropDefSchool);
	   _propset.Add(extPropDefLocation);
	   _propset.Add(extPropDefPersonalHomePage);
	   _propset.Add(extPropDefTitle);


                contact = (Contact)p_obj_Item;
                try
                {
                    if (CommonFlags.IsStop)
                    {
                        return false;
                    }
                    contact.Load(_propset);

                }
                catch (ServiceVersionException)
                {
                    ExceptionLogger.logError("::::::::Error while loading property set. ", null);
                    try
                    {
                        PropertySet FirstClassPropertiesPropSet = new PropertySet(BasePropertySet.FirstClassProperties);
                        if (CommonFlags.IsStop)
                        {
                            return false;
                        }
                        contact.Load(FirstClassPropertiesPropSet);
                    }
                    catch (Exception exx)
                    {
                        ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveContact:: Retriving FirstClassProperties", exx);
                        ExceptionLogger.logError("Stack Trace :: "+exx.StackTrace,null);
                    }

                    try
                    {
                        PropertySet MimeContentPropSet = new PropertySet(ItemSchema.MimeContent);
                        if (CommonFlags.IsStop)
                        {
                            return false;
                        }
                        contact.Load(MimeContentPropSet);
                    }
                    catch (Exception exx)
                    {
                        ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveContact:: Retriving MimeContent", exx);
                        ExceptionLogger.logError("Stack Trace :: "+exx.StackTrace,null);
                    }
                }
                catch (ServiceRequestException sre)
                {
                    try
                    {
                        ExceptionLogger.logError("Class-> " + m_ClassName + "->RetriveContact:: _ServiceRequestException", sre);
                        ExceptionLogger.logError("Stack Trace :: "+sre.StackTrace,null);
                        // Same exact-message retry as in the appointment path: KeepAlive is
                        // switched on, and another stop check runs before the reload.
                        if (sre.Message.ToLower() == "the request failed. unable to read data from the transport connection: an existing connection was forcibly closed by the remote host.")
                        {
                            p_ExchnageService.KeepAlive = true;
                            if (CommonFlags.IsStop)
                            {
                                return false;
                            }
                            contact.Load(_propset);
                        }
                    }
                    catch(Exception ex)
                    {
                        // A failure of the retry is not logged; it either ends the method as a
                        // disconnect or is dropped.
                        if (IsConnectionDisconnectedExcpetion(ex))
                        { return false; }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionLogger.logError("Class-> "+m_ClassName+"->RetriveContact",ex);
                    ExceptionLogger.logError("Stack Trace :: "+ex.StackTrace,null);
                    if (IsConnectionDisconnectedExcpetion(ex))
                    { return false; }
                }

                #region Attachments
                tempcontact = new ContactItem();
                // A new GUID on each call, which also forms the parent part of each attachment id
                // below.
                ContactID objContactId = new ContactID( folderId.m_objMailboxId.m_strReaderID, folderId.m_objMailboxId.m_strMailboxID, folderId.m_strFolderID,Guid.NewGuid().ToString());

                tempcontact.m_objIPMClassType = IPMClassType.Contact;

                tempcontact.Contact_ID = objContactId;
                // This loop runs in every download mode. Attachments stays null when the contact
                // has none.
                if (contact.Attachments != null && contact.Attachments.Count>0)
                {
                    tempcontact.Attachments = new System.Collections.ArrayList();

                    foreach (Attachment attachment in contact.Attachments)
                    {
                        if (CommonFlags.IsStop)
                        {
                            break;
                        }
                        try
                        {
                            AttachmentID objAttachID = new AttachmentID(folderId.m_objMailboxId.m_strReaderID, folderId.m_objMailboxId.m_strMailboxID, folderId.m_strFolderID, objContactId.strContactID, Guid.NewGuid().ToString());
                            TORTEZA.SysMessagingItems.Attachment objAttachment = new TORTEZA.SysMessagingItems.Attachment();

                            if (objAttachment != null)
                            {
                                objAttachment.Hidden = attachment.IsInline;
                                objAttachment.LastModificationTime = attachment.LastModifiedTime;
                                objAttachment.PathName = attachment.ContentLocation;
                                objAttachment.FileName = attachment.Name;
                                objAttachment.DisplayName = attachment.Name;
                                objAttachment.FileSize = attachment.Size;
                                objAttachment.Extension = System.IO.Path.GetExtension(attachment.Name);
                                try
                                {
                                    if (String.IsNullOrEmpty(objAttachment.Extension))
                                    {
                                        if (!String.IsNullOrEmpty(attachment.ContentType) && attachment.ContentType.ToLower().Contains("message"))
                                        {
                                            objAttachment.Extension = ".msg";
                                        }
                                    }
                                }
                                catch (Exception) { } 


                                FileAttachment objFileAttach = attachment as FileAttachment;

                                objAttachment.Attachment_ID = objAttachID;

                                Office365MailReader.TheradAttachmentData objData = new Office365MailReader.TheradAttachmentData();
                                objData.attachmentName = attachment.Name;
                                objData.tmppath = this.m_DestinationTempPath;
                                objData.objFileAttach = objFileAttach;
                                objData.objAttachID = objAttachID;
                                objData.attachment = objAttachment;
                                objData.username = p_username;
                                string attchmentPath = null;
                                saveattachment(attachment.Name, this.m_DestinationTempPath, objFileAttach, objAttachID, objAttachment, p_username, ref attchmentPath);

                                if (m_downloadParams == null || m_downloadParams.m_objGetParams == null || m_downloadParams.m_objGetParams.AttachFilter == null || !m_downloadParams.m_objGetParams.AttachFilter.ExcludeAll)
                                {
                                    // In the keep branch the file is only read here; it is deleted
                                    // after the Add below.
                                    if (File.Exists(attchmentPath))
                                    {
                                        objAttachment.AsArray = File.ReadAllBytes(attchmentPath);
                                    }
                                }
                                else
                                {
                                    // With ExcludeAll the attachment keeps its metadata but no content.
                                    objAttachment.AsArray = null;
                                    if (File.Exists(attchmentPath))
                                    {
                                        try
                                        {
                                            File.Delete(attchmentPath);
                                        }
                                        catch (Exception) { }
                                    }
                                }
                                objFileAttach = null;
                                tempcontact.Attachments.Add(objAttachment);

                                // This delete has no try of its own. If it throws, the attachment
                                // has already been added and the catch below logs the error. In
                                // the keep branch this is the only delete.
                                if (File.Exists(attchmentPath))
                                {
                                    File.Delete(attchmentPath);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionLogger.logError("Class-> " + m_ClassName + "->retriveO365MailValues():: InsideForeach  Attachments :: ", ex);
                            ExceptionLogger.logError("Stack Trace :: "+ex.StackTrace,null);
                        }

                    }
                }
                #endregion
                
                
        
                // A stop request at this point returns false before any other field is copied or
                // the event is raised.
                if (CommonFlags.IsStop)
                {
                    return false;
                }
                
                #region More Properties
                try
                {
                  
                    object obj_Hobby = null;
                    // TryGetProperty returns false when the property is absent from the loaded
                    // item, so a missing value leaves its target untouched. A present value is
                    // cast to string. All five reads share one try, so a value that fails the cast
                    // skips the extended properties after it.
                    if (contact.TryGetProperty(extPropDefHobbies, out obj_Hobby))
                    {
                        tempcontact.Hobby = (string)obj_Hobby;
                    }
                    object obj_School = null;

                    if (contact.TryGetProperty(extPropDefSchool, out obj_School))
                    {
                        tempcontact.School = (string)obj_School;
                    }

                    object obj_Location = null;
                    if (contact.TryGetProperty(extPropDefLocation, out obj_Location))
                    {
                        tempcontact.Location = (string)obj_Location;
                    }

                    object obj_PersonalHome = null;
                    if (contact.TryGetProperty(extPropDefPersonalHomePage, out obj_PersonalHome))
                    {
                        tempcontact.PersonalHomePage = (string)obj_PersonalHome;
                    }

                    object obj_Title = null;
                    // The Title set here is overwritten by CompleteName.Title below when that
                    // value is non-null.
                    if (contact.TryGetProperty(extPropDefTitle, out obj_Title))
                    {
                        tempcontact.Title = (string)obj_Title;
                    }

                }
                catch (System.Exception) { }
                #endregion

                #region FirstName
                try
                {
                    if (contact.GivenName != null)
                    {
                        tempcontact.FirstName = contact.GivenName;
                    }
                }
                catch { }
                #endregion

                #region MiddleName
                try
                {
                    // MiddleName is written again from CompleteName below when that value is
                    // non-null, so the CompleteName value wins.
                    if (contact.MiddleName != null)
                    {
                        tempcontact.MiddleName = contact.MiddleName;
                    }
                }
                catch { }
                #endregion

                #region AssistantName
                try
                {
                    if (contact.AssistantName != null)
                    {
                        tempcontact.AssistantName = contact.AssistantName;
                    }
                }
                catch { }
                #endregion

                #region Company Name
                try
                {
                    if (contact.CompanyName != null)
                    {
                        tempcontact.CompanyName = contact.CompanyName;
                    }
                }
                catch { }
                #endregion

                #region Complete Name
                try
                {
                    if (contact.CompleteName != null)
                    {
                        // Each part of the complete name is copied only when non-null, so any
                        // field already set above otherwise keeps its value. Surname goes to
                        // LastName, and the Yomi names go to YomiFirstName and YomiLastName.
                        CompleteName tempname = contact.CompleteName;
                        if (tempname.FullName != null)
                        {
                            tempcontact.FullName = tempname.FullName;
                        }

                        if (tempname.Initials != null)
                        {
                            tempcontact.Initials = tempname.Initials;
                        }

                        if (tempname.MiddleName != null)
                        {
                            tempcontact.MiddleName = tempname.MiddleName;
                        }

                        if (tempname.NickName != null)
                        {
                            tempcontact.NickName = tempname.NickName;
                        }

                        if (tempname.Suffix != null)
                        {
                            tempcontact.Suffix = tempname.Suffix;
                        }

                        if (tempname.Surname != null)
                        {
                            tempcontact.LastName = tempname.Surname;
                        }

                        if (tempname.Title != null)
                        {
                            tempcontact.Title = tempname.Title;
                        }

                        if (tempname.YomiGivenName != null)
                        {
                            tempcontact.YomiFirstName = tempname.YomiGivenName;
                        }

                        if (tempname.YomiSurname != null)
                        {
                            tempcontact.YomiLastName = tempname.YomiSurname;
                        }

                    }
                }
                catch { }
                #endregion

                #region Physical Address
                try
                {
                    if (contact.PhysicalAddresses != null)
                    {
                        PhysicalAddressEntry _physicalAddressEntry = null;
                        // Business, Home and Other addresses are handled the same way: a Contains
                        // test, a non-null check through the indexer, then city, country, postal
                        // code, state and street are copied. An exception ends the whole address
                        // block, leaving the later keys unset.
                        PhysicalAddressDictionary _dictionaryPhy = contact.PhysicalAddresses;

                        if (_dictionaryPhy.Contains(PhysicalAddressKey.Business))
                        {
                            if (_dictionaryPhy[PhysicalAddressKey.Business] != null)
                            {
                                _physicalAddressEntry = _dictionaryPhy[PhysicalAddressKey.Business];

                                tempcontact.BusinessAddressCity = _physicalAddressEntry.City;
                                tempcontact.BusinessAddressCountry = _physicalAddressEntry.CountryOrRegion;
                                tempcontact.BusinessAddressPostalCode = _physicalAddressEntry.PostalCode;
                                tempcontact.BusinessAddressState = _physicalAddressEntry.State;
                                tempcontact.BusinessAddressStreet = _physicalAddressEntry.Street;

                            }
                        }
                        _physicalAddressEntry = null;
                        if (_dictionaryPhy.Contains(PhysicalAddressKey.Home))
                        {
                            if (_dictionaryPhy[PhysicalAddressKey.Home] != null)
                            {
                                _physicalAddressEntry = _dictionaryPhy[PhysicalAddressKey.Home];
                                tempcontact.HomeAddressCity = _physicalAddressEntry.City;
                                tempcontact.HomeAddressCountry = _physicalAddressEntry.CountryOrRegion;
                                tempcontact.HomeAddressPostalCode = _physicalAddressEntry.PostalCode;
                                tempcontact.HomeAddressState = _physicalAddressEntry.State;
                                tempcontact.HomeAddressStreet = _physicalAddressEntry.Street;
                            }
                        }

                        _physicalAddressEntry = null;
                        if (_dictionaryPhy.Contains(PhysicalAddressKey.Other))
                        {
                            if (_dictionaryPhy[PhysicalAddressKey.Other] != null)
                            {
                                _physicalAddressEntry = _dictionaryPhy[PhysicalAddressKey.Other];
                                tempcontact.OtherAddressCity = _physicalAddressEntry.City;
                                tempcontact.OtherAddressCountry = _physicalAddressEntry.CountryOrRegion;
                                tempcontact.OtherAddressPostalCode = _physicalAddressEntry.PostalCode;
                                tempcontact.OtherAddressState = _physicalAddressEntry.State;
                                tempcontact.OtherAddressStreet = _physicalAddressEntry.Street;

                            }
                        }
                        _physicalAddressEntry = null;
                    }


                }
                catch { }
                #endregion

                #region EmailAddress
                try
                {
                    if (contact.EmailAddresses != null)
                    {
                        EmailAddressDictionary _email = contact.EmailAddresses;
                        // Up to three addresses are copied by key. The mailbox type is nullable
                        // and stored by enum name. The display name is copied even when null, and
                        // the entry id only when the address has one.
                        if (_email.Contains(EmailAddressKey.EmailAddress1))
                        {
                            if (_email[EmailAddressKey.EmailAddress1] != null)
                            {
                                if (_email[EmailAddressKey.EmailAddress1].Address != null)
                                {
                                    tempcontact.Email1Address = _email[EmailAddressKey.EmailAddress1].Address;
                                }
                                if (_email[EmailAddressKey.EmailAddress1].MailboxType != null)
                                {
                                    if (_email[EmailAddressKey.EmailAddress1].MailboxType != null)
                                    {
                                        tempcontact.Email1AddressType = _email[EmailAddressKey.EmailAddress1].MailboxType.Value.ToString();
                                    }
                                }
                                tempcontact.Email1DisplayName = _email[EmailAddressKey.EmailAddress1].Name;
                                if (_email[EmailAddressKey.EmailAddress1].Id != null)
                                {
                                    tempcontact.Email1EntryID = _email[EmailAddressKey.EmailAddress1].Id.UniqueId;
                                }
                            }
                        }

                        if (_email.Contains(EmailAddressKey.EmailAddress2))
                        {
                            if (_email[EmailAddressKey.EmailAddress2] != null)
                            {
                                if (_email[EmailAddressKey.EmailAddress2].Address != null)
                                {
                                    tempcontact.Email2Address = _email[EmailAddressKey.EmailAddress2].Address;
                                }
                                if (_email[EmailAddressKey.EmailAddress2].MailboxType != null)
                                {
                                    if (_email[EmailAddressKey.EmailAddress2].MailboxType != null)
                                    {
                                        tempcontact.Email2AddressType = _email[EmailAddressKey.EmailAddress2].MailboxType.Value.ToString();
                                    }
                                }
                                tempcontact.Email2DisplayName = _email[EmailAddressKey.EmailAddress2].Name;
                                if (_email[EmailAddressKey.EmailAddress2].Id != null)
                                {
                                    tempcontact.Email2EntryID = _email[EmailAddressKey.EmailAddress2].Id.UniqueId;
                                }
                            }
                        }

                        if (_email.Contains(EmailAddressKey.EmailAddress3))
                        {
                            if (_email[EmailAddressKey.EmailAddress3] != null)
                            {
                                if (_email[EmailAddressKey.EmailAddress3].Address != null)
                                {
                                    tempcontact.Email3Address = _email[EmailAddressKey.EmailAddress3].Address;
                                }
                                if (_email[EmailAddressKey.EmailAddress3].MailboxType != null)
                                {
                                    if (_email[EmailAddressKey.EmailAddress3].MailboxType != null)
                                    {
                                        tempcontact.Email3AddressType = _email[EmailAddressKey.EmailAddress3].MailboxType.Value.ToString();
                                    }
                                }
                                tempcontact.Email3DisplayName = _email[EmailAddressKey.EmailAddress3].Name;
                                if (_email[EmailAddressKey.EmailAddress3].Id != null)
                                {
                                    tempcontact.Email3EntryID = _email[EmailAddressKey.EmailAddress3].Id.UniqueId;
                                }
                            }
                        }
                    }


                }
                catch { }
                #endregion

                #region Companies
                try
                {
                    if (contact.Companies != null)
                    {
                        // Company names are joined with a trailing comma that is kept: "A" and "B"
                        // give "A,B,". The first append works on a null field because null
                        // concatenates as an empty string.
                        foreach (string companyname in contact.Companies)
                        {
                            try
                            {
                                tempcontact.Companies = tempcontact.Companies + companyname + ",";
                            }
                            catch (Exception) { }
                        }
                    }
                }
                catch { }
                #endregion

                #region children
                try
                {
                    if (contact.Children != null)
                    {
                        // Children are joined with ", " and the trailing separator is kept: "A"
                        // and "B" give "A, B, ".
                        foreach (string childname in contact.Children)
                        {
                            try
                            {
                                tempcontact.Children = tempcontact.Children + childname + ", ";
                            }
                            catch (Exception) { }
                        }
                    }
                }
                catch { }
                #endregion

                #region IMadress
                try 
                {
                    // Each IM address lookup has its own try, so a failing key leaves the text as
                    // it was. With all three present, the steps give "a", then "a,b", then
                    // "a,b,c". If the first lookup throws, the field stays null and the next step
                    // gives ",b"; the final Trim then turns ",b,c" into "b,c".
                    tempcontact.IMAddress = contact.ImAddresses[ImAddressKey.ImAddress1];
                }
                catch { }

                try 
                {
                    tempcontact.IMAddress = tempcontact.IMAddress + "," + contact.ImAddresses[ImAddressKey.ImAddress2];
                }
                catch { }

                try
                {
                    tempcontact.IMAddress = tempcontact.IMAddress + "," + contact.ImAddresses[ImAddressKey.ImAddress3];
                }
                catch { }

                try
                {
                    // Trim affects only the ends, so an empty middle value still leaves a doubled
                    // comma inside, as in "a,,c".
                    tempcontact.IMAddress = tempcontact.IMAddress.Trim(new char[] { ',' });
                }
                catch { }
                #endregion

                #region FileAs
                try
                {
                    tempcontact.FileAs = contact.FileAs;
                }
                catch { }
                #endregion

                #region Profession
                try
                {
                    tempcontact.Profession = contact.Profession;
                }
                catch { }
                #endregion

                #region Spouse
                try
                {
                    tempcontact.Spouse = contact.SpouseName;
                }
                catch { }
                #endregion

                #region NetMeetingAlias
                try
                {
                    tempcontact.NetMeetingAlias = contact.Alias;
                }
                catch { }
                #endregion

                #region JobTitle
                try
                {
                    tempcontact.JobTitle = contact.JobTitle;
                }
                catch { }
                #endregion

                #region Department
                try
                {
                    tempcontact.Department = contact.Department;
                }
                catch { }
                #endregion

                #region OfficeLocation
                try
                {
                    tempcontact.OfficeLocation = contact.OfficeLocation;
                }
                catch { }
                #endregion

                #region BusinessHomePage
                try
                {
                    tempcontact.BusinessHomePage = contact.BusinessHomePage;
                }
                catch { }
                #endregion

                #region Item Body

                try
                {
                    if (contact.Body != null && contact.Body.BodyType.ToString().ToUpper() == "HTML")
                    {
                        if (contact.Body != null)
                        {
                            tempcontact.HTMLBody = contact.Body.ToString().TrimStart(new char[] { });
                        }
                    }
                    else if (contact.Body != null)
                    {
                        tempcontact.Body = contact.Body.Text;
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region Item Importance
                try
                {
                    switch (contact.Importance)
                    {
                        case Microsoft.Exchange.WebServices.Data.Importance.High:
                            tempcontact.Importance = 2;
                            break;
                        case Microsoft.Exchange.WebServices.Data.Importance.Low:
                            tempcontact.Importance = 0;
                            break;
                        case Microsoft.Exchange.WebServices.Data.Importance.Normal:
                            tempcontact.Importance = 1;
                            break;
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region Item Category

                try
                {
                    if (contact.Categories != null && contact.Categories.Count > 0)
                    {
                        string strCategory = null;

                        foreach (String category in contact.Categories)
                        {
                            strCategory = (strCategory == null) ? category : strCategory + ";" + category;
                        }

                        if (!String.IsNullOrEmpty(strCategory))
                        {
                            tempcontact.Categories = strCategory;
                        }
                        strCategory = null;
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region Convesation Index
                try
                {
                    if (contact.ConversationId != null)
                    {
                        tempcontact.ConversationIndex = contact.ConversationId.ToString();
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region DateTimeCreated
                try
                {
                    if (contact.DateTimeCreated != DateTime.MaxValue && contact.DateTimeCreated != DateTime.MinValue)
                    {
                        tempcontact.CreationTime = contact.DateTimeCreated;
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region DateTimeReceived
                try
                {
                    if (contact.DateTimeReceived != DateTime.MinValue && contact.DateTimeReceived != DateTime.MaxValue)
                    {
                        tempcontact.ReceivedTime = contact.DateTimeReceived;
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region DateTimeSent
                try
                {
                    if (contact.DateTimeSent != DateTime.MaxValue && contact.DateTimeSent != DateTime.MinValue)
                    {
                        tempcontact.SentOn = contact.DateTimeSent;
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region Item ID
                try
                {
                    if (contact.Id != null)
                    {
                        // EntryID uses Id.ToString(), while the id callback below uses
                        // Id.UniqueId.
                        tempcontact.EntryID = contact.Id.ToString();
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region Is Deleted
                try
                {
                    if (contact.IsDirty)
                    {
                        tempcontact.IsDeleted = contact.IsDirty;
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region LastModifiedTime
                try
                {
                    if (contact.LastModifiedTime != DateTime.MinValue && contact.LastModifiedTime != DateTime.MaxValue)
                    { tempcontact.LastModificationTime = contact.LastModifiedTime; }
                }
                catch (System.Exception) { }
                #endregion

                #region  Size
                try
                {
                    tempcontact.Size = contact.Size;
                }
                catch (System.Exception) { }
                #endregion

                #region Folder Path
                try
                {
                    tempcontact.FoldePath = p_FolderPath;
                }
                catch (System.Exception) { }
                #endregion

                #region ReminderDueBy
                try
                {
                    if (contact.ReminderDueBy != DateTime.MinValue && contact.ReminderDueBy != DateTime.MaxValue)
                    { tempcontact.ReminderTime = contact.ReminderDueBy; }
                }
                catch (System.Exception) { }
                #endregion

                #region Birthday
                try
                {
                    // Birthday is nullable; a null or sentinel value leaves the target unset.
                    if (contact.Birthday != null)
                    {
                        if (contact.Birthday != DateTime.MaxValue && contact.Birthday != DateTime.MinValue)
                        {
                            tempcontact.Birthday = contact.Birthday;
                        }
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region Aniverssary
                try
                {
                    if (contact.WeddingAnniversary != null)
                    {
                        if (contact.WeddingAnniversary != DateTime.MaxValue && contact.WeddingAnniversary != DateTime.MinValue)
                        {
                            tempcontact.Anniversary = (DateTime)contact.WeddingAnniversary;
                        }
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region Phone Number

                // The dictionary is read once. Each key is then tested with Contains and for a
                // non-null value before copying, so absent numbers leave their fields untouched.
                // Any exception ends the whole phone block and leaves the later numbers unset.
                PhoneNumberDictionary _PhoneNo = null ;
                try
                {
                    if (contact.PhoneNumbers != null)
                    {
                        _PhoneNo = contact.PhoneNumbers;
                    }

                    if (_PhoneNo != null)
                    {
                        if (_PhoneNo.Contains(PhoneNumberKey.BusinessPhone2) && _PhoneNo[PhoneNumberKey.BusinessPhone2] != null)
                        {
                            tempcontact.Business2TelephoneNumber = _PhoneNo[PhoneNumberKey.BusinessPhone2];
                        }
                        if (_PhoneNo.Contains(PhoneNumberKey.AssistantPhone) && _PhoneNo[PhoneNumberKey.AssistantPhone] != null)
                        {
                            tempcontact.AssistantTelephoneNumber = _PhoneNo[PhoneNumberKey.AssistantPhone];
                        }
                        if (_PhoneNo.Contains(PhoneNumberKey.BusinessFax) && _PhoneNo[PhoneNumberKey.BusinessFax] != null)
                        {
                            tempcontact.BusinessFaxNumber = _PhoneNo[PhoneNumberKey.BusinessFax];
                        }
                        if (_PhoneNo.Contains(PhoneNumberKey.BusinessPhone) && _PhoneNo[PhoneNumberKey.BusinessPhone] != null)
                        {
                            tempcontact.BusinessTelephoneNumber = _PhoneNo[PhoneNumberKey.BusinessPhone];

                        }
                        if (_PhoneNo.Contains(PhoneNumberKey.Callback) && _PhoneNo[PhoneNumberKey.Callback] != null)
                        {
                            tempcontact.CallbackTelephoneNumber = _PhoneNo[PhoneNumberKey.Callback];
                        }
                        if (_PhoneNo.Contains(PhoneNumberKey.CarPhone) && _PhoneNo[PhoneNumberKey.CarPhone] != null)
                        {
                            tempcontact.CarTelephoneNumber = _PhoneNo[PhoneNumberKey.CarPhone];

                        }
                        if (_PhoneNo.Contains(PhoneNumberKey.CompanyMainPhone) && _PhoneNo[PhoneNumberKey.CompanyMainPhone] != null)
                        {
                            tempcontact.CompanyMainTelephoneNumber = _PhoneNo[PhoneNumberKey.CompanyMainPhone];

                        }
                        if (_PhoneNo.Contains(PhoneNumberKey.HomeFax) && _PhoneNo[PhoneNumberKey.HomeFax] != null)
                        {
                            tempcontact.HomeFaxNumber = _PhoneNo[PhoneNumberKey.HomeFax];

                        }
                        if (_PhoneNo.Contains(PhoneNumberKey.HomePhone) && _PhoneNo[PhoneNumberKey.HomePhone] != null)
                        {
                            tempcontact.HomeTelephoneNumber = _PhoneNo[PhoneNumberKey.HomePhone];
                        }
                        if (_PhoneNo.Contains(PhoneNumberKey.HomePhone2) && _PhoneNo[PhoneNumberKey.HomePhone2] != null)
                        {
                            tempcontact.Home2TelephoneNumber = _PhoneNo[PhoneNumberKey.HomePhone2];
                        }
                        if (_PhoneNo.Contains(PhoneNumberKey.Isdn) && _PhoneNo[PhoneNumberKey.Isdn] != null)
                        {
                            tempcontact.ISDNNumber = _PhoneNo[PhoneNumberKey.Isdn];
                        }
                        if (_PhoneNo.Contains(PhoneNumberKey.MobilePhone) && _PhoneNo[PhoneNumberKey.MobilePhone] != null)
                        {
                            tempcontact.MobileTelephoneNumber = _PhoneNo[PhoneNumberKey.MobilePhone];

                        }
                        if (_PhoneNo.Contains(PhoneNumberKey.OtherFax) && _PhoneNo[PhoneNumberKey.OtherFax] != null)
                        {
                            tempcontact.OtherFaxNumber = _PhoneNo[PhoneNumberKey.OtherFax];

                        }
                        if (_PhoneNo.Contains(PhoneNumberKey.OtherTelephone) && _PhoneNo[PhoneNumberKey.OtherTelephone] != null)
                        {
                            tempcontact.OtherTelephoneNumber = _PhoneNo[PhoneNumberKey.OtherTelephone];

                        }
                        if (_PhoneNo.Contains(PhoneNumberKey.Pager) && _PhoneNo[PhoneNumberKey.Pager] != null)
                        {
                            tempcontact.PagerNumber = _PhoneNo[PhoneNumberKey.Pager];

                        }
                        if (_PhoneNo.Contains(PhoneNumberKey.PrimaryPhone) && _PhoneNo[PhoneNumberKey.PrimaryPhone] != null)
                        {
                            tempcontact.PrimaryTelephoneNumber = _PhoneNo[PhoneNumberKey.PrimaryPhone];

                        }
                        if (_PhoneNo.Contains(PhoneNumberKey.RadioPhone) && _PhoneNo[PhoneNumberKey.RadioPhone] != null)
                        {
                            tempcontact.RadioTelephoneNumber = _PhoneNo[PhoneNumberKey.RadioPhone];

                        }
                        if (_PhoneNo.Contains(PhoneNumberKey.Telex) && _PhoneNo[PhoneNumberKey.Telex] != null)
                        {
                            tempcontact.TelexNumber = _PhoneNo[PhoneNumberKey.Telex];

                        }
                        if (_PhoneNo.Contains(PhoneNumberKey.TtyTddPhone) && _PhoneNo[PhoneNumberKey.TtyTddPhone] != null)
                        {
                            tempcontact.TTYTDDTelephoneNumber = _PhoneNo[PhoneNumberKey.TtyTddPhone];

                        }
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region Mileage
                try
                {
                    if (contact.Mileage != null)
                    {
                        tempcontact.Mileage = contact.Mileage;
                    }
                }
                catch (System.Exception) { }
                #endregion

                #region Manager
                try
                {
                    if (contact.Manager != null)
                    {
                        tempcontact.ManagerName = contact.Manager;
                    }
                }
                catch (System.Exception) { }
                #endregion


                // eveContactfound is shared with contact groups. Without a subscriber nothing is
                // raised and false is returned.
                if (tempcontact != null && eveContactfound != null)
                {
                    eveContactfound.Invoke(tempcontact);
                    isUpdate = true;
                    lock(m_objDownloadedIDLock)
                    if (eventUpdateDownloadedItemsID != null)
                    {
                        if (isUpdate)
                        {
                            // Here the callback receives Id.UniqueId rather than Id.ToString().
                            eventUpdateDownloadedItemsID(isUpdate, contact.Id.UniqueId.ToString());
                        }
                    }
                }
            }
                catch (Exception ex)
                {
                    // Failures in this method are logged under the text "retriveO365MailValues()",
                    // so searches for contact errors in the log must use that name.
                    ExceptionLogger.logError("Class-> "+m_ClassName+"->retriveO365MailValues()::", ex);
                    ExceptionLogger.logError("Stack Trace :: "+ex.StackTrace,null);
                }
                return isUpdate;
        }

        /// <summary>
        /// Retrive Tasks
        /// </summary>
        internal  bool RetriveO365Task(Item p_obj_Item, FolderID folderId, string p_FolderPath, ExchangeService p_ExchnageService, string p_username)
        {
            // Converts a task into a TaskItem and raises eveTaskFound. During loading, only
            // ServiceVersionException is absorbed, and there is no fallback load. Many fields are
            // then read outside any try, so a property that did not load sends the whole
            // conversion to the outer catch and no event fires. Attachments are collected in every
            // mode. The method returns true whenever it reaches its end.
            bool isUpdate = false;
            TaskItem tempTask = null;
            Task o365Task=null;
            try
            {
                // Unlike in the other methods, the stop check also runs before the property set is
                // built.
                if (CommonFlags.IsStop)
                {
                    return false;
                }
                PropertyDefinitionBase[] tempproperty ={
                                                       TaskSchema.ActualWork, 
                                                       ItemSchema.Attachments, 
                                                       TaskSchema.BillingInformation, 
                                                       ItemSchema.Body, 
                                                       ItemSchema.Categories, 
                                                       TaskSchema.Companies, 
                                                       TaskSchema.CompleteDate, 
                                                       ItemSchema.DateTimeCreated, 
                                                       ItemSchema.DateTimeReceived, 
                                                       ItemSchema.DateTimeSent, 
                                                       ItemSchema.DisplayCc, 
                                                       ItemSchema.DisplayTo, 
                                                       TaskSchema.DueDate, 
                                                       ItemSchema.Flag, 
                                                       ItemSchema.HasAttachments, 
                                                       ItemSchema.Id, 
                                                       ItemSchema.Importance, 
                                                       ItemSchema.InReplyTo, 
                                                       ItemSchema.InternetMessageHeaders, 
                                                       TaskSchema.IsComplete, 
                                                       TaskSchema.IsRecurring, 
                                                       ItemSchema.IsReminderSet, 
                                                       ItemSchema.IsResend, 
                                                       ItemSchema.IsSubmitted, 
                                                       TaskSchema.IsTeamTask, 
                                                       ItemSchema.IsUnmodified, 
                                                       ItemSchema.LastModifiedTime, 
                                                       TaskSchema.Mileage, 
                                                       TaskSchema.Mode, 
                                                       ItemSchema.NormalizedBody, 
                                                       TaskSchema.Owner, 
                                                       TaskSchema.PercentComplete, 
                                                       TaskSchema.TotalWork, 
                                                       TaskSchema.Recurrence, 
                                                       ItemSchema.ReminderDueBy, 
                                                       ItemSchema.ReminderMinutesBeforeStart, 
                                                       ItemSchema.RetentionDate, 
                                                       ItemSchema.Sensitivity, 
                                                       ItemSchema.Size, 
                                                       TaskSchema.StartDate, 
                                                       TaskSchema.Status, 
                                                       TaskSchema.StatusDescription, 
                                                       ItemSchema.Subject, 
                                                       ItemSchema.TextBody, 
                                                       ItemSchema.MimeContent,
                                                   };


                PropertySet set = null;
                try
                {
                    // If construction throws, set stays null and is passed to Load unchanged.
                    set = new PropertySet(BasePropertySet.FirstClassProperties, tempproperty);
                }
                catch (System.Exception) { }
                // An item that is not a Task throws InvalidCastException into the outer catch, and
                // false is returned.
                o365Task= (Task)p_obj_Item;

                try
                {
                    if (CommonFlags.IsStop)
                    {
                        return false;
                    }
                    o365Task.Load(set);
                }
                catch (Microsoft.Exchange.WebServices.Data.ServiceVersionException) { }

                // After a ServiceVersionException nothing is reloaded, so the reads below see only
                // the properties the item already had.
                TaskID objTasksID = new TaskID(folderId.m_objMailboxId.m_strReaderID, folderId.m_objMailboxId.m_strMailboxID, folderId.m_strFolderID,  Guid.NewGuid().ToString());
                tempTask = new TaskItem();
                tempTask.m_objIPMClassType = IPMClassType.Task;
                tempTask.Task_ID = objTasksID;


                
                // These reads have no try of their own. An unloaded property throws into the outer
                // catch and the task is dropped. Null or empty text is skipped.
                if (!String.IsNullOrEmpty(o365Task.Subject))
                { tempTask.Subject = o365Task.Subject; }

                if (!String.IsNullOrEmpty(o365Task.DisplayCc))
                { tempTask.CC = o365Task.DisplayCc; }

                if (!String.IsNullOrEmpty(o365Task.DisplayTo))
                { tempTask.To = o365Task.DisplayTo; }

                // The dates are nullable. Null or MinValue leaves the target unset; MaxValue is
                // not filtered here.
                if (o365Task.StartDate != null)
                {
                    if (DateTime.MinValue != o365Task.StartDate)
                    { tempTask.StartDate = (DateTime)o365Task.StartDate; }
                }

                if (o365Task.DueDate != null)
                {
                    if (DateTime.MinValue != o365Task.DueDate)
                    { tempTask.DueDate = (DateTime)o365Task.DueDate; }
                }

                if (o365Task.CompleteDate != null)
                {
                    if (DateTime.MinValue != o365Task.CompleteDate)
                    { tempTask.DateCompleted = (DateTime)o365Task.CompleteDate; }
                }
                try
                {
                    if (o365Task.IsComplete)
                    { tempTask.Complete = true; }
                }
                catch (System.Exception) { }

                if (o365Task.Body != null)
                {
                    // The body type name is compared without case folding. The BodyType.HTML
                    // member's name is "HTML", so HTML bodies match and every other type goes to
                    // Body.
                    if (o365Task.Body.BodyType.ToString() == "HTML")
                    { tempTask.HTMLBody = o365Task.Body.ToString().TrimStart(new char[] { }); }
                    else
                    { tempTask.Body = o365Task.Body.Text; }
                }

                if (o365Task.Categories != null && o365Task.Categories.Count > 0)
                {

                    // Each category is followed by ";" and the trailing one is trimmed: "A" and
                    // "B" give "A;B".
                    foreach (String strCategory in o365Task.Categories)
                    {
                        tempTask.Categories += strCategory + ";";

                    }
                    tempTask.Categories = tempTask.Categories.TrimEnd(new char[] { ';' });
                }

                // Both values are stored as numbers. PercentComplete is a double, and the cast
                // truncates: 37.5 becomes 37.
                tempTask.Importance = (int)o365Task.Importance;
                tempTask.PercentComplete = (int)o365Task.PercentComplete;

                try
                {
                    // When a reminder is set, a real ReminderDueBy is stored; when it is MinValue,
                    // the minutes-before-start value is stored instead. Both are skipped when no
                    // reminder is set.
                    if (o365Task.IsReminderSet)
                    {
                        try
                        {
                            tempTask.ReminderSet = o365Task.IsReminderSet;
                            if (o365Task.ReminderDueBy != null)
                            {
                                if (DateTime.MinValue != o365Task.ReminderDueBy)
                                { tempTask.ReminderTime = o365Task.ReminderDueBy; }
                                else
                                { tempTask.ReminderMinutesBeforeStart = o365Task.ReminderMinutesBeforeStart; }
                            }
                        }
                        catch (System.Exception) { }
                    }
                }
                catch (System.Exception) { }
            
                tempTask.Sensitivity = (int)o365Task.Sensitivity;
                // Status is matched by enum name. A name that matches no case leaves Status at its
                // default.
                switch (o365Task.Status.ToString())
                {
                    case "NotStarted":
                        tempTask.Status = TORTEZA.SysMessagingItems.Status.NOTSTARTED;
                        break;
                    case "InProgress":
                        tempTask.Status = TORTEZA.SysMessagingItems.Status.INPROGRESS;
                        break;
                    case "Completed":
                        tempTask.Status = TORTEZA.SysMessagingItems.Status.COMPLETED;
                        break;
                    case "WaitingOnOthers":
                        tempTask.Status = TORTEZA.SysMessagingItems.Status.WAITINGONOTHERS;
                        break;
                    case "Deferred":
                        tempTask.Status = TORTEZA.SysMessagingItems.Status.DEFERRED;
                        break;
                }

                // ActualWork and TotalWork are nullable and are copied only when present.
                if (o365Task.ActualWork != null)
                { tempTask.ActualWork = (int)o365Task.ActualWork; }
                if (o365Task.TotalWork != null)
                { tempTask.TotalWork = (int)o365Task.TotalWork; }
                if (!String.IsNullOrEmpty(o365Task.BillingInformation))
                {
                    tempTask.BillingInformation = o365Task.BillingInformation;
                }
                if (!String.IsNullOrEmpty(o365Task.Mileage))
                {
                    tempTask.Mileage = o365Task.Mileage;
                }

                // Companies are joined with ";" and the trailing separator is trimmed, the same as
                // categories.
                if (o365Task.Companies != null && o365Task.Companies.Count > 0)
                {
                    foreach (String strCompany in o365Task.Companies)
                    {
                        tempTask.Companies += strCompany + ";";
                    }

                    tempTask.Companies = tempTask.Companies.TrimEnd(new char[] { ';' });
                }
                if (!String.IsNullOrEmpty(o365Task.Owner))
                {
                    tempTask.Owner = o365Task.Owner;
                }

                // Task recurrence uses the same class-name switch as appointments, but stores no
                // Duration and sets no RecurrenceType on the task. IsRecurring and
                // ObjectRecurrence are set after the switch, whichever case ran.
                if (o365Task.Recurrence != null)
                {
                    TORTEZA.SysMessagingItems.Recurrence objO365Recurrence = new TORTEZA.SysMessagingItems.Recurrence();
                    string type = o365Task.Recurrence.GetType().Name;
                    switch (type)
                    {
                        case "DailyPattern":
                            {
                                objO365Recurrence.RecurrencePattern = TORTEZA.SysMessagingItems.RecType.Daily;
                                objO365Recurrence.RecurrenceStartDate = o365Task.Recurrence.StartDate;
                                if (o365Task.Recurrence.EndDate != null)
                                { objO365Recurrence.RecurrenceEndDate = (DateTime)o365Task.Recurrence.EndDate; }

                                TORTEZA.SysMessagingItems.Daily objDaily = new TORTEZA.SysMessagingItems.Daily();
                                try
                                {
                                    Microsoft.Exchange.WebServices.Data.Recurrence.DailyPattern _objO365Recurrence = (Microsoft.Exchange.WebServices.Data.Recurrence.DailyPattern)o365Task.Recurrence;
                                    if (_objO365Recurrence != null)
                                    {
                                        objDaily.Interval = _objO365Recurrence.Interval;
                                        if (_objO365Recurrence.NumberOfOccurrences != null)
                                        { objDaily.Occurrence = (int)_objO365Recurrence.NumberOfOccurrences; }
                                        // As for appointments, this test on a bool always passes,
                                        // so EndDate alone decides between EndBy and EndAfter.
                                        if (_objO365Recurrence.HasEnd != null)
                                        {
                                            if (_objO365Recurrence.EndDate != null)
                                            { objDaily.EndBy = true; }
                                            else
                                            {
                                                objDaily.EndAfter = true;
                                            }
                                        }
                                    }
                                }
                                catch (System.Exception) { }
                                objO365Recurrence.DailyRecurrence = objDaily;

                            }
                            break;
                        case "WeeklyPattern":
                            {
                                objO365Recurrence.RecurrencePattern = TORTEZA.SysMessagingItems.RecType.Weekly;
                                objO365Recurrence.RecurrenceStartDate = o365Task.Recurrence.StartDate;
                                if (o365Task.Recurrence.EndDate != null)
                                { objO365Recurrence.RecurrenceEndDate = (DateTime)o365Task.Recurrence.EndDate; }

                                TORTEZA.SysMessagingItems.Weekly objO365Weekly = new TORTEZA.SysMessagingItems.Weekly();
                                try
                                {
                                    Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern _objO365weeekly = (Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern)o365Task.Recurrence;
                                    if (_objO365weeekly != null)
                                    {
                                        objO365Weekly.Interval = _objO365weeekly.Interval;
                                        if (_objO365weeekly.NumberOfOccurrences != null)
                                        { objO365Weekly.Occurrence = (int)_objO365weeekly.NumberOfOccurrences; }
                                        if (_objO365weeekly.HasEnd != null)
                                        {
                                            if (_objO365weeekly.EndDate != null)
                                            { objO365Weekly.EndBy = true; }
                                            else
                                            {
                                                objO365Weekly.EndAfter = true;
                                            }
                                        }
                                        if (_objO365weeekly.DaysOfTheWeek != null && _objO365weeekly.DaysOfTheWeek.Count > 0)
                                        {
                                            foreach (DayOfTheWeek day in _objO365weeekly.DaysOfTheWeek)
                                            {
                                                objO365Weekly.WeekDays += day.ToString() + ";";
                                            }
                                        }

                                    }
                                }
                                catch (System.Exception) { }

                                objO365Recurrence.WeeklyRecurrence = objO365Weekly;

                            }
                            break;
                        case "MonthlyPattern":
                            {
                                objO365Recurrence.RecurrencePattern = TORTEZA.SysMessagingItems.RecType.RegenMonthly;
                                objO365Recurrence.RecurrenceStartDate = o365Task.Recurrence.StartDate;
                                if (o365Task.Recurrence.EndDate != null)
                                { objO365Recurrence.RecurrenceEndDate = (DateTime)o365Task.Recurrence.EndDate; }

                                TORTEZA.SysMessagingItems.Monthly objMonthly = new TORTEZA.SysMessagingItems.Monthly();
                                try
                                {
                                    Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern objO365Monthly = (Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern)o365Task.Recurrence;
                                    if (objO365Monthly != null)
                                    {
                                        objMonthly.Interval = objO365Monthly.Interval;
                                        if (objO365Monthly.NumberOfOccurrences != null)
                                        { objMonthly.Occurrence = (int)objO365Monthly.NumberOfOccurrences; }
                                        if (objO365Monthly.HasEnd != null)
                                        {
                                            if (objO365Monthly.EndDate != null)
                                            { objMonthly.EndBy = true; }
                                            else
                                            {
                                                objMonthly.EndAfter = true;
                                            }
                                        }

                                        objMonthly.DayOfMonth = objO365Monthly.DayOfMonth.ToString();
                                        objMonthly.RecSubType = TORTEZA.SysMessagingItems.RecSubType.Daily_monthly;
                                    }
                                }
                                catch (System.Exception) { }

                                objO365Recurrence.MonthlyRecurrence = objMonthly;

                            }
                            break;
                        case "RelativeMonthlyPattern":
                            {
                                objO365Recurrence.RecurrencePattern = TORTEZA.SysMessagingItems.RecType.RegenMonthly;
                                objO365Recurrence.RecurrenceStartDate = o365Task.Recurrence.StartDate;
                                if (o365Task.Recurrence.EndDate != null)
                                { objO365Recurrence.RecurrenceEndDate = (DateTime)o365Task.Recurrence.EndDate; }

                                TORTEZA.SysMessagingItems.Monthly objMonthly = new TORTEZA.SysMessagingItems.Monthly();
                                try
                                {
                                    Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern objO365Monthly = (Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern)o365Task.Recurrence;
                                    if (objO365Monthly != null)
                                    {
                                        objMonthly.Interval = objO365Monthly.Interval;
                                        if (objO365Monthly.NumberOfOccurrences != null)
                                        { objMonthly.Occurrence = (int)objO365Monthly.NumberOfOccurrences; }
                                        if (objO365Monthly.HasEnd != null)
                                        {
                                            if (objO365Monthly.EndDate != null)
                                            { objMonthly.EndBy = true; }
                                            else
                                            {
                                                objMonthly.EndAfter = true;
                                            }
                                        }
                                        objMonthly.Week_Day = objO365Monthly.DayOfTheWeek.ToString();
                                        // Unlike the appointment mapping, the task's relative
                                        // monthly pattern also stores the week index, as a number.
                                        objMonthly.Week = (int)objO365Monthly.DayOfTheWeekIndex;
                                        objMonthly.RecSubType = TORTEZA.SysMessagingItems.RecSubType.RegenMonthly;
                                    }
                                }
                                catch (System.Exception) { }
                                objO365Recurrence.MonthlyRecurrence = objMonthly;
                            }
                            break;
                        case "YearlyPattern":
                            {
                                objO365Recurrence.RecurrencePattern = TORTEZA.SysMessagingItems.RecType.Yearly;
                                objO365Recurrence.RecurrenceStartDate = o365Task.Recurrence.StartDate;
                                if (o365Task.Recurrence.EndDate != null)
                                { objO365Recurrence.RecurrenceEndDate = (DateTime)o365Task.Recurrence.EndDate; }

                                TORTEZA.SysMessagingItems.Yearly objYealy = new TORTEZA.SysMessagingItems.Yearly();
                                try
                                {
                                    Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern objO365Yearly = (Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern)o365Task.Recurrence;
                                    if (objO365Yearly != null)
                                    {

                                        if (objO365Yearly.NumberOfOccurrences != null)
                                        { objYealy.Occurrence = (int)objO365Yearly.NumberOfOccurrences; }
                                        if (objO365Yearly.HasEnd != null)
                                        {
                                            if (objO365Yearly.EndDate != null)
                                            { objYealy.EndBy = true; }
                                            else
                                            {
                                                objYealy.EndAfter = true;
                                            }
                                        }
                                        objYealy.DayOfMonth = objO365Yearly.DayOfMonth.ToString();
                                        objYealy.MonthOfYearEnum = objO365Yearly.Month;
                                        objYealy.RecSubType = TORTEZA.SysMessagingItems.RecSubType.Daily_yearly;
                                    }
                                }
                                catch (System.Exception) { }

                                objO365Recurrence.YearlyRecurrence = objYealy;

                            }
                            break;
                        case "RelativeYearlyPattern":
                            {
                                objO365Recurrence.RecurrencePattern = TORTEZA.SysMessagingItems.RecType.Yearly;
                                objO365Recurrence.RecurrenceStartDate = o365Task.Recurrence.StartDate;
                                if (o365Task.Recurrence.EndDate != null)
                                {
                                    objO365Recurrence.RecurrenceEndDate = (DateTime)o365Task.Recurrence.EndDate;
                                }
                                TORTEZA.SysMessagingItems.Yearly objYearly = new TORTEZA.SysMessagingItems.Yearly();

                                try
                                {
                                    Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern objO365Yearly = (Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern)o365Task.Recurrence;
                                    if (objO365Yearly != null)
                                    {
                                        if (objO365Yearly.NumberOfOccurrences != null)
                                        { objYearly.Occurrence = (int)objO365Yearly.NumberOfOccurrences; }
                                        if (objO365Yearly.HasEnd != null)
                                        {
                                            if (objO365Yearly.EndDate != null)
                                            { objYearly.EndBy = true; }
                                            else
                                            {
                                                objYearly.EndAfter = true;
                                            }
                                        }

                                        objYearly.WeekDaysEnum = objO365Yearly.DayOfTheWeek;
                                        objYearly.WeekEnum = objO365Yearly.DayOfTheWeekIndex;
                                        objYearly.MonthOfYearEnum = objO365Yearly.Month;
                                        objYearly.RecSubType = TORTEZA.SysMessagingItems.RecSubType.RegenMonthly;
                                    }
                                }
                                catch (System.Exception) { }
                                objO365Recurrence.YearlyRecurrence = objYearly;

                            }
                            break;
                    }
                    tempTask.IsRecurring = true;
                    tempTask.ObjectRecurrence = objO365Recurrence;
                }
                // Collected in every download mode, as for contacts.
                if ((o365Task.Attachments != null) && (o365Task.Attachments.Count > 0))
                {
                    tempTask.Attachments = new System.Collections.ArrayList();
                    foreach (Attachment attachment in o365Task.Attachments)
                    {
                        if (CommonFlags.IsStop)
                        {
                            break;
                        }
                        try
                        {
                            AttachmentID objAttachID = new AttachmentID(folderId.m_objMailboxId.m_strReaderID, folderId.m_objMailboxId.m_strMailboxID, folderId.m_strFolderID, objTasksID.strTaskID,  Guid.NewGuid().ToString());
                            TORTEZA.SysMessagingItems.Attachment objAttachment = new TORTEZA.SysMessagingItems.Attachment();

                            if (objAttachment != null)
                            {
                                objAttachment.Hidden = attachment.IsInline;
                                objAttachment.LastModificationTime = attachment.LastModifiedTime;
                                objAttachment.PathName = attachment.ContentLocation;
                                objAttachment.FileName = attachment.Name;
                                objAttachment.DisplayName = attachment.Name;
                                objAttachment.FileSize = attachment.Size;
                                objAttachment.Extension = System.IO.Path.GetExtension(attachment.Name);
                                try
                                {
                                    if (String.IsNullOrEmpty(objAttachment.Extension))
                                    {
                                        if (!String.IsNullOrEmpty(attachment.ContentType) && attachment.ContentType.ToLower().Contains("message"))
                                        {
                                            objAttachment.Extension = ".msg";
                                        }
                                    }
                                }
                                catch (Exception) { }


                                FileAttachment objFileAttach = attachment as FileAttachment;
                                objAttachment.Attachment_ID = objAttachID;


                                Office365MailReader.TheradAttachmentData objData = new Office365MailReader.TheradAttachmentData();
                                objData.attachmentName = attachment.Name;
                                objData.tmppath = this.m_DestinationTempPath;
                                objData.objFileAttach = objFileAttach;
                                objData.objAttachID = objAttachID;
                                objData.attachment = objAttachment;
                                objData.username = p_username;
                                string attchmentPath = null;
                                saveattachment(attachment.Name, this.m_DestinationTempPath, objFileAttach, objAttachID, objAttachment, p_username, ref attchmentPath);

                                if (m_downloadParams == null || m_downloadParams.m_objGetParams == null || m_downloadParams.m_objGetParams.AttachFilter == null || !m_downloadParams.m_objGetParams.AttachFilter.ExcludeAll)
                                {
                                    if (File.Exists(attchmentPath))
                                    {
                                        objAttachment.AsArray = File.ReadAllBytes(attchmentPath);
                                        try
                                        {
                                            File.Delete(attchmentPath);
                                        }
                                        catch (Exception) { }
                                    }
                                }
                                else
                                {
                                    // With ExcludeAll the attachment keeps its metadata but no content.
                                    objAttachment.AsArray = null;
                                    if (File.Exists(attchmentPath))
                                    {
                                        try
                                        {
                                            File.Delete(attchmentPath);
                                        }
                                        catch (Exception) { }
                                    }
                                }
                                objFileAttach = null;

                                tempTask.Attachments.Add(objAttachment);
                            }

                        }
                        catch (Exception ex)
                        {
                            ExceptionLogger.logError("Class-> "+m_ClassName+"->RetriveO365Task():: InsideForeach  Attachments :: " ,ex);
                            ExceptionLogger.logError("Stack Trace :: "+ex.StackTrace,null);
                        }
                    }
                }

                if (tempTask != null && eveTaskFound != null)
                {
                    eveTaskFound.Invoke(tempTask);
                    isUpdate = true;
                    lock(m_objDownloadedIDLock)
                    if (eventUpdateDownloadedItemsID != null)
                    {
                        if (isUpdate)
                        {
                            // The callback receives the locally generated TaskID string, not the
                            // Exchange item id, so the value cannot be used to find the task on
                            // the server.
                            eventUpdateDownloadedItemsID(isUpdate, tempTask.Task_ID.strTaskID);
                        }
                    }
                }
                // Set whether or not the event fired, so the method returns true for every task
                // that converts without an exception, even when eveTaskFound has no subscriber.
                isUpdate = true;
            }
            catch (Exception ex)
            {
                // Any exception from an unguarded read lands here. isUpdate is then false unless
                // the event had already fired.
                ExceptionLogger.logError("Class-> "+m_ClassName+"->RetriveO365Task()::" ,ex);
                ExceptionLogger.logError("Stack Trace :: "+ex.StackTrace,null);
            }
            return isUpdate;
        }

        public void Dispose()
        {
            try
            {
            }
            catch (Exception)
            {
            }
        }
        
    }
}
