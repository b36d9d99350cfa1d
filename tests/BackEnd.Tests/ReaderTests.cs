/*
 * Drives the mailbox reader the way the program does: Office365Factory builds it from
 * O365CreateParams and the reader key, and every event it raises is recorded in order into a Scan
 * list. Run subscribes the handlers, lets a test add its own, then calls Scan and keeps the
 * boolean result. Params builds the download settings with every item kind ticked and the demo
 * caps. The tests check event order and item content, the date ranges, the include list, the demo
 * caps, a wrong password, stop with resume and saving the reader's state, and a folder that
 * vanishes mid-scan.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using TORTEZA.MailExaminerCommon;
using TORTEZA.Office365Reader;
using TORTEZA.Reader.Reader2.ICloudReader;
using TORTEZA.SysMessagingItems;
using Xunit;
using Folder = TORTEZA.SysMessagingItems.Folder;

namespace BackEnd.Tests
{
    /// <summary>
    /// The reader (TORTEZAOffice365Reader) as the program drives it: made by Office365Factory with the reader key,
    /// scanning a mailbox of the stand-in in SELECTED_ITEMS mode behind the demo limits.
    /// </summary>
    public class ReaderTests
    {
        /// <summary>The OFFICE365_READER_KEY text: the key the reader checks.</summary>
        private const string ReaderKey = "{01B5D572-D8B6-4ae0-95A2-01AA812F54B4}";

        /// <summary>What a scan handed on, in order: (event, argument).</summary>
        private sealed class Scan : List<KeyValuePair<string, object>>
        {
            /// <summary>
            /// The reader under test, kept so that a test can call GetLastErrorCode, Resume or
            /// StopProcess after the scan.
            /// </summary>
            internal ICloudReader Reader;
            /// <summary>
            /// What Scan returned: true on a finished scan, false after a login failure or a stop.
            /// </summary>
            internal bool Result;

            /// <summary>
            /// Filters the recorded arguments by runtime type, keeping event order; the tests read
            /// the percentages back this way with All&lt;int&gt;.
            /// </summary>
            internal List<T> All<T>()
            {
                return this.Select(e => e.Value).OfType<T>().ToList();
            }

            internal int IndexOf(object p_value)
            {
                // Compares object references, so it finds the exact instance that was handed on.
                return FindIndex(e => e.Value == p_value);
            }
        }

        /// <summary>
        /// Reads all four item kinds in SELECTED_ITEMS mode with empty filters. Maildemolimit caps
        /// mails, and the test of the caps shows Contactdemolimit capping each of the other kinds
        /// too.
        /// </summary>
        private static DownloadParams Params(int p_mailLimit = 25, int p_itemLimit = 25)
        {
            return new DownloadParams
            {
                m_ObjScanObjectList = new CheckItemType { bCkhMail = true, bCkhCalendar = true, bCkhContact = true, bCkhTask = true },
                m_objMode = Mode.SELECTED_ITEMS,
                m_objGetParams = new GetParams { ObjectFilter = new FilterOption(), AttachFilter = new AttachFilter() },
                demolimit = new DemoLimit { Maildemolimit = p_mailLimit, Contactdemolimit = p_itemLimit },
            };
        }

        /// <summary>
        /// Makes the reader as the program does (the administrator impersonating the users, or a
        /// user signing in to the own mailbox), subscribes to its events and scans.
        /// </summary>
        private static Scan Run(Mailboxes p_boxes, bool p_impersonation, DownloadParams p_params, string p_password = null, params string[] p_users)
        {
            // Same as the other overload, without an extra subscription step.
            return Run(p_boxes, p_impersonation, p_params, p_password, null, p_users);
        }

        private static Scan Run(Mailboxes p_boxes, bool p_impersonation, DownloadParams p_params, string p_password, Action<Scan> p_subscribe, params string[] p_users)
        {
            // With impersonation the admin signs in for the listed users; otherwise the source
            // user signs in to the own mailbox. A given password replaces the right one, and .eml
            // files are written below Temp.
            O365CreateParams create = new O365CreateParams
            {
                o365AdminID = p_impersonation ? Mailboxes.Admin : Mailboxes.Alice,
                O365AdminPassword = p_password ?? (p_impersonation ? Mailboxes.AdminPassword : Mailboxes.AlicePassword),
                userImpersonation = p_impersonation,
                o365UserList = p_users.ToList(),
                m_strDestinationPath = p_boxes.Temp,
                m_IsDemoVersion = true,
            };
            Scan scan = new Scan { Reader = new Office365Factory().CreateInstance(create, ReaderKey) };
            // Handlers may be raised from several threads, and List<T> is not thread-safe, so each
            // add takes the lock.
            Action<string, object> add = (name, value) => { lock (scan) scan.Add(new KeyValuePair<string, object>(name, value)); };
            scan.Reader.eGetMailbox += o => add("mailbox", o);
            scan.Reader.eGetFolder += o => add("folder", o);
            scan.Reader.eGetMail += o => add("mail", o);
            scan.Reader.eventContactFound += o => add("contact", o);
            scan.Reader.eventDistListFound += o => add("list", o);
            scan.Reader.eventCalendarFound += o => add("calendar", o);
            scan.Reader.eventTaskFound += o => add("task", o);
            scan.Reader.eFolderItemsCompletion += o => add("completion", o);
            scan.Reader.eGetPercentage += o => add("percentage", o);
            scan.Reader.eventMailboxCompletion += o => add("done", o);
            // Test handlers subscribe after the recording ones and so run after them; in the
            // resume test a task is therefore recorded before the stop begins.
            p_subscribe?.Invoke(scan);
            // Blocks until the scan ends or is stopped.
            scan.Result = scan.Reader.Scan(p_params);
            return scan;
        }

        private static Folder FolderNamed(Scan p_scan, string p_name)
        {
            // Single throws unless exactly one announced folder has the name.
            return p_scan.All<Folder>().Single(f => f.m_strFolderName == p_name);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ScanHandsOnTheMailboxItsFoldersAndItemsThenCompletionsAndPercentages(bool p_impersonation)
        {
            using (Mailboxes boxes = new Mailboxes())
            {
                Mailboxes.FillSamples(Mailboxes.Alice);
                // A monthly recurring task with no end date, beside the sample task.
                new Task(Mailboxes.Service(Mailboxes.Alice)) { Subject = "Pay the rent", Recurrence = new Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern(Mailboxes.TaskDue, 1, 1) }
                    .Save(Mailboxes.FolderOf(Mailboxes.Alice, "\\Tasks"));
                Scan scan = Run(boxes, p_impersonation, Params(), null, Mailboxes.Alice);
                string message;
                // A finished scan reports code 2 with this message, which begins with a space; a
                // failed login reports 4.
                Assert.Equal(2, scan.Reader.GetLastErrorCode(out message));
                Assert.Equal(" Download completed successfully.", message);
                Assert.True(scan.Result);

                // The mailbox is the first thing handed on.
                Mailbox mailbox = Assert.IsType<Mailbox>(scan[0].Value);
                Assert.Equal(Mailboxes.Alice, mailbox.m_strMailboxName);
                Folder inbox = FolderNamed(scan, "Inbox");
                Assert.Equal("\\\\" + Mailboxes.Alice + "\\Top of Information Store\\Inbox", inbox.m_folderPath);
                Assert.Equal(FolderType.ecMail, inbox.m_FolderType);
                Assert.Equal(FolderType.ecContacts, FolderNamed(scan, "Contacts").m_FolderType);
                Assert.Equal(FolderType.ecCalendar, FolderNamed(scan, "Calendar").m_FolderType);
                Assert.Equal(FolderType.ecTask, FolderNamed(scan, "Tasks").m_FolderType);

                Mail mail = scan.All<Mail>().Single();
                Assert.Equal(Mailboxes.MailSubject, mail.Subject);
                Assert.Equal(Mailboxes.MailSender, mail.SenderEmailAddress);
                Assert.Equal(Mailboxes.MailSent, mail.SentOn);
                Assert.Equal(inbox.m_objFolderID.m_strFolderID, mail.m_objMailID.m_objFolderID.m_strFolderID);
                // The .eml keeps the MIME bytes, here an 8-bit ISO-8859-1 body.
                string eml = Mailboxes.Latin1.GetString(File.ReadAllBytes(mail.m_strEMLFilePath));
                Assert.Contains("filename=\"" + Mailboxes.AttachmentName + "\"", eml);
                Assert.Contains("Grüße", eml);

                ContactItem contact = scan.All<ContactItem>().Single();
                Assert.Equal(new[] { Mailboxes.ContactGivenName, Mailboxes.ContactSurname, Mailboxes.ContactEmail, Mailboxes.ContactPhone },
                    new[] { contact.FirstName, contact.LastName, contact.Email1Address, contact.BusinessTelephoneNumber });
                DistListItem list = scan.All<DistListItem>().Single();
                Assert.Equal(Mailboxes.ListName, list.DLName);
                // Members is non-generic, hence Cast<object>; the list holds one entry with the
                // member's address.
                Assert.Equal(Mailboxes.ListMember, ((DistListEntry)list.Members.Cast<object>().Single()).EmailID);

                AppointmentItem appointment = scan.All<AppointmentItem>().Single();
                Assert.Equal(Mailboxes.AppointmentSubject, appointment.Subject);
                Assert.Equal(Mailboxes.AppointmentStart, appointment.Start);
                Assert.True(appointment.IsRecurring);
                // The sample appointment repeats weekly on Monday and ends after 10 occurrences.
                Assert.Equal(RecType.Weekly, appointment.RecurrenceObject.RecurrencePattern);
                Assert.Equal("Monday;", appointment.RecurrenceObject.WeeklyRecurrence.WeekDays);
                Assert.Equal(10, appointment.RecurrenceObject.WeeklyRecurrence.Occurrence);
                Assert.True(appointment.RecurrenceObject.WeeklyRecurrence.EndAfter);

                TaskItem task = scan.All<TaskItem>().Single(t => t.Subject == Mailboxes.TaskSubject);
                Assert.Equal(Mailboxes.TaskDue, task.DueDate);
                Assert.Equal(Status.InProgress, task.Status);
                Assert.Equal(50, task.PercentComplete);
                Monthly rent = scan.All<TaskItem>().Single(t => t.Subject == "Pay the rent").ObjectRecurrence.MonthlyRecurrence;
                // The rent task repeats monthly with no end date and no occurrence count.
                Assert.True(rent.NoEndDate && !rent.EndAfter);

                // Each folder is announced before its items, and completed after them with its
                // count; a rising percentage follows each completion.
                foreach (object item in new object[] { mail, contact, list, appointment, task })
                {
                    // Each item is tied to its folder's completion and folder by folder ID string;
                    // Single shows that each folder is announced and completed once.
                    ClsFolderCompletion completion = scan.All<ClsFolderCompletion>().Single(c => c.m_objFolderID.m_strFolderID == IdOf(item).m_strFolderID);
                    Folder folder = scan.All<Folder>().Single(f => f.m_objFolderID.m_strFolderID == completion.m_objFolderID.m_strFolderID);
                    Assert.True(scan.IndexOf(folder) < scan.IndexOf(item) && scan.IndexOf(item) < scan.IndexOf(completion));
                    // The entry right after each folder completion is a percentage.
                    Assert.Equal("percentage", scan[scan.IndexOf(completion) + 1].Key);
                }
                // The Contacts folder counts 2: the contact and the distribution list.
                Assert.Equal(2u, scan.All<ClsFolderCompletion>().Single(c => c.m_objFolderID.m_strFolderID == contact.Contact_ID.m_objFolderID.m_strFolderID).m_uiFolderItemsCnt);
                List<int> percentages = scan.All<int>();
                // Percentages never fall: the recorded list equals its sorted copy.
                Assert.Equal(percentages.OrderBy(p => p), percentages);
                // The mailbox completion is the last thing handed on.
                ClsMailboxCompletion done = Assert.IsType<ClsMailboxCompletion>(scan.Last().Value);
                Assert.Equal(Mailboxes.Alice, done.UserName);
            }
        }

        /// <summary>
        /// Returns the folder ID from any of the five item kinds; any other object fails the cast
        /// to TaskItem.
        /// </summary>
        private static FolderID IdOf(object p_item)
        {
            Mail mail = p_item as Mail;
            ContactItem contact = p_item as ContactItem;
            DistListItem list = p_item as DistListItem;
            AppointmentItem appointment = p_item as AppointmentItem;
            return mail != null ? mail.m_objMailID.m_objFolderID : contact != null ? contact.Contact_ID.m_objFolderID
                : list != null ? list.DistList_ID.m_objFolderID : appointment != null ? appointment.Appointment_ID.m_objFolderID : ((TaskItem)p_item).Task_ID.m_objFolderID;
        }

        [Fact]
        public void DateRangesLeaveOutAppointmentsAndMailsOutsideThem()
        {
            using (Mailboxes boxes = new Mailboxes())
            {
                Mailboxes.FillSamples(Mailboxes.Alice);
                // A mail and an appointment later than the samples, both outside the ranges set
                // below.
                Mailboxes.ImportMime(Mailboxes.Alice, "\\Inbox", Mailboxes.Mime(Mailboxes.Alice, "Next year", new DateTime(2022, 3, 2)));
                new Appointment(Mailboxes.Service(Mailboxes.Alice)) { Subject = "Next year", Start = new DateTime(2022, 3, 1, 10, 0, 0), End = new DateTime(2022, 3, 1, 11, 0, 0) }
                    .Save(Mailboxes.FolderOf(Mailboxes.Alice, "\\Calendar"), SendInvitationsMode.SendToNone);
                DownloadParams range = Params();
                // Calendar and mail each get a single-instant range; only the sample appointment
                // and the sample mail may be handed on.
                range.m_objGetParams.ObjectFilter.ObjDateCalFrom = new DateTime(2021, 3, 1);
                range.m_objGetParams.ObjectFilter.ObjDateCalTo = new DateTime(2021, 3, 1);
                range.m_objGetParams.ObjectFilter.ObjDateMailFrom = new DateTime(2021, 3, 2);
                range.m_objGetParams.ObjectFilter.ObjDateMailTo = new DateTime(2021, 3, 2);
                Scan scan = Run(boxes, true, range, null, Mailboxes.Alice);
                Assert.Equal(new[] { Mailboxes.AppointmentSubject }, scan.All<AppointmentItem>().Select(a => a.Subject));
                Assert.Equal(new[] { Mailboxes.MailSubject }, scan.All<Mail>().Select(m => m.Subject));
            }
        }

        [Fact]
        public void IncludeListLimitsTheFoldersRead()
        {
            using (Mailboxes boxes = new Mailboxes())
            {
                Mailboxes.FillSamples(Mailboxes.Alice);
                DownloadParams include = Params();
                include.IsIncludeFolders = true;
                // The include entry is upper case and ends in a backslash; no users are passed,
                // and the source user signs in to the own mailbox.
                include.IncludeFoldrList = new ArrayList { ("\\\\" + Mailboxes.Alice + "\\Top of Information Store\\Contacts\\").ToUpper() };
                Scan scan = Run(boxes, false, include);
                // Only the root and Contacts folders are announced, and only contact and list
                // items are handed on.
                Assert.Equal(new[] { "Top of Information Store", "Contacts" }, scan.All<Folder>().Select(f => f.m_strFolderName));
                Assert.Equal(new[] { "contact", "list" }, scan.Where(e => e.Key == "contact" || e.Key == "list" || e.Key == "mail" || e.Key == "calendar" || e.Key == "task").Select(e => e.Key).OrderBy(k => k));
            }
        }

        [Fact]
        public void DemoLimitsCapTheItemsOfEachMailbox()
        {
            using (Mailboxes boxes = new Mailboxes())
            {
                foreach (string user in new[] { Mailboxes.Alice, Mailboxes.Bob })
                {
                    Mailboxes.FillSamples(user);
                    // A second mail in each mailbox, so the mail cap of 1 has something to leave
                    // out.
                    Mailboxes.ImportMime(user, "\\Inbox", Mailboxes.Mime(user, "Second", Mailboxes.MailSent));
                }
                // Caps of 1 across both mailboxes under one admin.
                Scan scan = Run(boxes, true, Params(1, 1), null, Mailboxes.Alice, Mailboxes.Bob);
                // Per mailbox: one mail, one of the contact and the list, one appointment, one task.
                foreach (Mailbox mailbox in scan.All<Mailbox>())
                {
                    // Items are grouped by the mailbox ID within their folder ID; a list counts as
                    // a contact, so the contact and the list together yield only one.
                    IEnumerable<string> kinds = scan.Where(e => e.Value is GenericMessageItem && IdOf(e.Value).m_objMailboxId.m_strMailboxID == mailbox.m_objMailboxID.m_strMailboxID)
                        .Select(e => e.Key == "list" ? "contact" : e.Key);
                    Assert.Equal(new[] { "calendar", "contact", "mail", "task" }, kinds.OrderBy(k => k));
                }
                Assert.Equal(2, scan.All<Mailbox>().Count);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WrongPasswordEndsTheScanWithLoginFailed(bool p_impersonation)
        {
            using (Mailboxes boxes = new Mailboxes())
            {
                Mailboxes.FillSamples(Mailboxes.Alice);
                // Both sign-in ways fail with code 4, a false result, and no mailbox or mail
                // handed on.
                Scan scan = Run(boxes, p_impersonation, Params(), "wrong", Mailboxes.Alice);
                string message;
                Assert.Equal(4, scan.Reader.GetLastErrorCode(out message));
                Assert.False(scan.Result);
                Assert.Empty(scan.All<Mailbox>());
                Assert.Empty(scan.All<Mail>());
            }
        }
    
        [Fact]
        public void ResumeAfterAStopHandsOnTheRestOnceAndKeepsTheDateRange()
        {
            using (Mailboxes boxes = new Mailboxes())
            {
                Mailboxes.FillSamples(Mailboxes.Alice);
                ExchangeService service = Mailboxes.Service(Mailboxes.Alice);
                new Appointment(service) { Subject = "Next year", Start = new DateTime(2022, 3, 1, 10, 0, 0), End = new DateTime(2022, 3, 1, 11, 0, 0) }
                    .Save(Mailboxes.FolderOf(Mailboxes.Alice, "\\Calendar"), SendInvitationsMode.SendToNone);
                // A task folder below the Inbox is read before the calendar.
                new TasksFolder(service) { DisplayName = "Chores" }.Save(Mailboxes.FolderOf(Mailboxes.Alice, "\\Inbox"));
                foreach (string chore in new[] { "Chore 1", "Chore 2" })
                {
                    new Task(service) { Subject = chore }.Save(Mailboxes.FolderOf(Mailboxes.Alice, "\\Inbox\\Chores"));
                }
                DownloadParams range = Params();
                // A single-instant calendar range that leaves out the "Next year" appointment.
                range.m_objGetParams.ObjectFilter.ObjDateCalFrom = range.m_objGetParams.ObjectFilter.ObjDateCalTo = new DateTime(2021, 3, 1);
                // Save the state of the reader before it scans (no user, folder or mailbox yet),
                // and stop (which waits for the scan to end) as the first task is handed on.
                string state = Path.Combine(boxes.Temp, "reader.state");
                System.Threading.Thread stopping = null;
                Scan scan = Run(boxes, true, range, null, s =>
                {
                    // State is saved before scanning, when the reader holds no user, folder or
                    // mailbox yet.
                    Assert.True(s.Reader.Serialize(state));
                    // At the first task, StopProcess is started on its own thread, since it waits
                    // for the scan to end and would block the scan's thread if called here. The
                    // Sleep holds the scan for half a second so the stop lands mid-scan.
                    s.Reader.eventTaskFound += o =>
                    {
                        if (stopping == null)
                        {
                            (stopping = new System.Threading.Thread(() => s.Reader.StopProcess())).Start();
                            System.Threading.Thread.Sleep(500);
                        }
                    };
                }, Mailboxes.Alice);
                // Waits until the stop has returned, so the scan has ended.
                stopping.Join();
                Assert.False(scan.Result);
                // The calendar is not reached before the stop, since the Chores task folder comes
                // first.
                Assert.Empty(scan.All<AppointmentItem>());

                Assert.True(scan.Reader.Resume());
                string message;
                Assert.Equal(2, scan.Reader.GetLastErrorCode(out message));
                // Resume hands on each remaining task once, including any already handed on before
                // the stop, and the kept date range still leaves out "Next year".
                Assert.Equal(new[] { "Chore 1", "Chore 2", Mailboxes.TaskSubject }, scan.All<TaskItem>().Select(t => t.Subject).OrderBy(t => t));
                Assert.Equal(new[] { Mailboxes.AppointmentSubject }, scan.All<AppointmentItem>().Select(a => a.Subject));
                Assert.Single(scan.All<Mail>());
                Assert.Single(scan.All<ContactItem>());
                // A stop once no scan runs returns at once.
                Assert.True(System.Threading.Tasks.Task.Run(() => scan.Reader.StopProcess()).Wait(TimeSpan.FromSeconds(30)));

                // The saved state reads back whole, with the password, which is not on disk in clear.
                ICloudReader restored = (ICloudReader)new Office365Factory().CreateInstance(new TORTEZA.Reader.Reader2.CreateParam { m_strDeSerialiseFilePath = state }, ReaderKey);
                // A second reader, built from the saved state's path, reads the file back.
                Assert.True(restored.DeSerialize(state));
                Assert.Equal(boxes.Temp, restored.m_strDestFolderPath);
                // The admin password comes back in a private field read by reflection.
                Assert.Equal(Mailboxes.AdminPassword, restored.GetType().GetField("m_AdminPass", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(restored));
                // The password's text does not appear in the saved file.
                Assert.DoesNotContain(Mailboxes.AdminPassword, File.ReadAllText(state));
            }
        }

        [Fact]
        public void AFolderRemovedDuringTheScanIsLeftAndTheRestIsRead()
        {
            using (Mailboxes boxes = new Mailboxes())
            {
                Mailboxes.FillSamples(Mailboxes.Alice);
                ExchangeService service = Mailboxes.Service(Mailboxes.Alice);
                new Microsoft.Exchange.WebServices.Data.Folder(service) { DisplayName = "Old", FolderClass = "IPF.Note" }.Save(Mailboxes.FolderOf(Mailboxes.Alice, "\\Inbox"));
                new Microsoft.Exchange.WebServices.Data.Folder(service) { DisplayName = "Older", FolderClass = "IPF.Note" }.Save(Mailboxes.FolderOf(Mailboxes.Alice, "\\Inbox\\Old"));
                // The file that holds the Old folder in the store's directory; deleting it removes
                // the folder while the scan runs.
                string old = Path.Combine(boxes.Store, Mailboxes.Alice, "folders", Mailboxes.FolderOf(Mailboxes.Alice, "\\Inbox\\Old").UniqueId + ".folder");
                // The folder goes away on the server once the reader has announced it, so its
                // items and its subfolders can no longer be listed.
                Scan scan = null;
                // Task.Run with a 60-second limit turns a hang into a failed assert; the handler
                // deletes Old once it has been announced.
                Assert.True(System.Threading.Tasks.Task.Run(() => scan = Run(boxes, true, Params(), null, s => s.Reader.eGetFolder += o =>
                {
                    if (((Folder)o).m_strFolderName == "Old")
                    {
                        File.Delete(old);
                    }
                }, Mailboxes.Alice)).Wait(TimeSpan.FromSeconds(60)));
                // The scan still succeeds and hands on the Inbox mail and the task, leaving out
                // Old and Older.
                Assert.True(scan.Result);
                Assert.Single(scan.All<Mail>());
                Assert.Single(scan.All<TaskItem>());
            }
        }
    }
}
