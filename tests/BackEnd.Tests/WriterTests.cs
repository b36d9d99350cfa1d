/*
 * Runs the Office365 EWS mailbox writer end to end against the mailboxes of a Mailboxes fixture,
 * which also supplies the temporary folder handed to the writer. Each test makes the writer
 * through its factory, registers source folders with AddFolder, then adds items with AddItem.
 * Saves are reported later through OnExportSuccess, so the reports are collected in a list shared
 * under a lock, and the test spins until the expected count is reached before binding the
 * destination folders through EWS and reading the items back. The last test adds items the writer
 * cannot save, checks that it pauses and keeps them, then calls Resume and counts the saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Exchange.WebServices.Data;
using Office365EWSWriter;
using TORTEZA.SysMessagingItems;
using TORTEZA.Writer;
using TORTEZA.Writer.IMailboxWriter;
using TORTEZA.Writer.SysWriterCommon;
using Xunit;
using Folder = TORTEZA.SysMessagingItems.Folder;
using EwsFolder = Microsoft.Exchange.WebServices.Data.Folder;
using Recurrence = TORTEZA.SysMessagingItems.Recurrence;

namespace BackEnd.Tests
{
    /// <summary>
    /// The writer, made by its factory, gets folders and items as the reader hands them on and
    /// saves them in the destination mailbox, read back here through the EWS API.
    /// </summary>
    public class WriterTests : IDisposable
    {
        /// <summary>
        /// Owns the mailboxes and the temporary folder; disposed with the test instance.
        /// </summary>
        private readonly Mailboxes m_mailboxes = new Mailboxes();
        private readonly string m_temp;
        /// <summary>
        /// Filled from the writer's callback and read by the test thread, so every access locks the
        /// list.
        /// </summary>
        private readonly List<ItemInfo> m_saved = new List<ItemInfo>();

        public WriterTests()
        {
            m_temp = m_mailboxes.Temp;
        }

        public void Dispose()
        {
            m_mailboxes.Dispose();
        }

        /// <summary>The writer the WriterManager makes: the admin writes Alice's items into Bob's mailbox.</summary>
        private ImailBoxWriter2 CreateWriter()
        {
            // Admin credentials plus the destination account's name with impersonation on;
            // CreateInstance returns the plain interface, and the cast reaches OnExportSuccess and
            // Resume.
            IMailboxWriter writer = new Office365EWSFactory().CreateInstance(new CreateMailboxWriterParams
            {
                tempPath = m_temp,
                ISOffice365UserImpersonation = true,
                userInfo = new ExchangeUserCredentials { UserAdmin = new NetworkCredential(Mailboxes.Admin, Mailboxes.AdminPassword), SamAccountName = Mailboxes.Bob }
            });
            Assert.NotNull(writer);
            ((ImailBoxWriter2)writer).OnExportSuccess += p_info => { lock (m_saved) { m_saved.Add(p_info); } };
            return (ImailBoxWriter2)writer;
        }

        /// <summary>A folder as the reader reports it: full path below the source mailbox, and its kind.</summary>
        private static Folder SourceFolder(string p_name, FolderType p_type)
        {
            // A new GUID per call gives each folder its own ID.
            return new Folder(new FolderID("reader", "mailbox", Guid.NewGuid().ToString()), Mailboxes.Admin, "parent", p_name)
            {
                // The verbatim @"\\" is two backslashes while Destination's "\\" is one, so the
                // destination path is this one minus a leading backslash; "Inbox" gives
                // \\<source>\Top of Information Store\Inbox here.
                m_folderPath = @"\\" + Mailboxes.Alice + @"\Top of Information Store\" + p_name,
                m_FolderType = p_type
            };
        }

        /// <summary>Adds the items and waits until the writer has reported that many saved.</summary>
        private void Write(IMailboxWriter p_writer, Folder p_folder, params GenericMessageItem[] p_items)
        {
            int l_expected;
            // The target is taken before adding, under the lock, so reports arriving during the
            // adds count toward it; with 2 saved and 3 items the wait is for 5.
            lock (m_saved) { l_expected = m_saved.Count + p_items.Length; }
            foreach (GenericMessageItem l_item in p_items)
            {
                // True means the item was accepted, not saved; the resume test gets true for items
                // that then fail.
                Assert.True(p_writer.AddItem(p_folder, new CreateParams { objGenericMsgItem = l_item }));
            }
            WaitSaved(l_expected);
        }

        private void WaitSaved(int p_count)
        {
            // Polls under the lock for up to 60 seconds; >= lets later extra reports pass, and a
            // timeout fails with "items not saved".
            Assert.True(SpinWait.SpinUntil(() => { lock (m_saved) { return m_saved.Count >= p_count; } }, TimeSpan.FromSeconds(60)), "items not saved");
        }

        /// <summary>The destination folder of a source folder: the source's tree is rebuilt under Bob's top folder.</summary>
        private static EwsFolder Destination(string p_name)
        {
            // Binds by path in the destination mailbox, where the source tree is rebuilt.
            return Mailboxes.Bind(Mailboxes.Bob, "\\" + Mailboxes.Alice + "\\Top of Information Store\\" + p_name);
        }

        private static List<Item> ItemsOf(EwsFolder p_folder)
        {
            // First 100 items from offset 0; every test writes fewer.
            return p_folder.FindItems(new ItemView(100, 0)).Items.ToList();
        }

        /// <summary>A mail as the reader leaves it in Mode.SELECTED_ITEMS: its MIME in a .eml file of the temporary folder.</summary>
        private Mail MailFromEml(Folder p_folder, string p_subject)
        {
            // A GUID name keeps each mail's file apart in the shared temporary folder.
            string l_eml = Path.Combine(m_temp, Guid.NewGuid() + ".eml");
            // A minimal message: headers, an empty CRLF line, then a plain-text body; the subject
            // goes into the headers so the saved mail can be found by it.
            File.WriteAllText(l_eml, "From: Ann <ann@fabrikam.com>\r\nTo: bob@fabrikam.com\r\nSubject: " + p_subject +
                "\r\nDate: Mon, 01 Apr 2024 10:00:00 +0000\r\nMIME-Version: 1.0\r\nContent-Type: text/plain; charset=us-ascii\r\n\r\nThe figures are in.\r\n");
            // The MailID carries the folder's ID; Importance 2 is read back as High and UnRead
            // true as IsRead false.
            return new Mail
            {
                m_objMailID = new MailID("reader", "mailbox", p_folder.m_objFolderID.m_strFolderID, Guid.NewGuid().ToString()),
                m_strEMLFilePath = l_eml,
                m_strFolderPath = p_folder.m_folderPath,
                Subject = p_subject,
                Importance = 2,
                UnRead = true
            };
        }

        [Fact]
        public void MailsArriveInTheFolderOfTheirPath()
        {
            // Credentials of another kind make no writer, rather than one without connections.
            Assert.Null(new Office365EWSFactory().CreateInstance(new CreateMailboxWriterParams { tempPath = m_temp, userInfo = new NetworkCredential(Mailboxes.Admin, Mailboxes.AdminPassword) }));
            ImailBoxWriter2 writer = CreateWriter();
            Folder inbox = SourceFolder("Inbox", FolderType.ecMail);
            // The folder is registered before its items, so they have somewhere to go.
            Assert.True(writer.AddFolder(inbox));
            Mail fromEml = MailFromEml(inbox, "Quarterly figures");
            // Without its .eml the mail goes field by field; its HTML names its charset inline.
            Mail fromFields = new Mail
            {
                m_strEMLFilePath = Path.Combine(m_temp, "gone.eml"),
                m_strFolderPath = inbox.m_folderPath,
                Subject = "Menu",
                To = "bob@fabrikam.com",
                ByteArrHtmlBody = System.Text.Encoding.UTF8.GetBytes("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /></head><body>Caf\u00e9 cr\u00e8me</body></html>")
            };
            // Its body only as RTF, the mail keeps the text.
            Mail fromRtf = new Mail { m_strEMLFilePath = Path.Combine(m_temp, "gone.eml"), m_strFolderPath = inbox.m_folderPath, Subject = "Minutes", RTFBody = @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0 Minutes of the meeting.\par}" };
            // One call for all three, so the wait is for three reports.
            Write(writer, inbox, fromEml, fromFields, fromRtf);

            List<EmailMessage> mails = ItemsOf(Destination("Inbox")).Cast<EmailMessage>().ToList();
            EmailMessage figures = mails.Single(m => m.Subject == "Quarterly figures");
            Assert.Contains("The figures are in.", figures.Body.Text);
            Assert.Equal("ann@fabrikam.com", figures.From.Address);
            Assert.False(figures.IsRead);
            Assert.Equal(Importance.High, figures.Importance);
            // Once saved, the mail's .eml is deleted.
            Assert.False(File.Exists(fromEml.m_strEMLFilePath));
            // The accented letters survive because the bytes are UTF-8 and the HTML declares
            // utf-8.
            Assert.Contains("Caf\u00e9 cr\u00e8me", mails.Single(m => m.Subject == "Menu").Body.Text);
            MessageBody minutes = mails.Single(m => m.Subject == "Minutes").Body;
            // The RTF is turned into plain text, stored as a text body; Trim drops surrounding
            // whitespace before comparing.
            Assert.Equal("Minutes of the meeting.", minutes.Text.Trim());
            Assert.Equal(BodyType.Text, minutes.BodyType);
            // Each report carries the item's type, subject and source folder path.
            Assert.Contains(m_saved, i => i.Type == ItemType.Mail && i.Subject == "Quarterly figures" && i.FolderPath == inbox.m_folderPath);
        }

        [Fact]
        public void ContactsAndDistributionListsArriveInAContactsFolder()
        {
            ImailBoxWriter2 writer = CreateWriter();
            Folder contacts = SourceFolder("Contacts", FolderType.ecContacts);
            Assert.True(writer.AddFolder(contacts));
            ContactItem contact = new ContactItem
            {
                FoldePath = contacts.m_folderPath,
                Subject = "Ann Lee",
                FirstName = "Ann",
                LastName = "Lee",
                CompanyName = "Fabrikam",
                Email1Address = "ann@fabrikam.com",
                Email1DisplayName = "Ann Lee",
                BusinessTelephoneNumber = "+1 555 0100",
                BusinessAddressCity = "Springfield",
                Birthday = new DateTime(1980, 5, 17)
            };
            // The reader names the list (DLName) and its members; a member without an address is skipped.
            DistListItem list = new DistListItem
            {
                FolderPath = contacts.m_folderPath,
                DLName = "Project team",
                Members = new ArrayList
                {
                    new DistListEntry { Name = "Ann Lee", EmailID = "ann@fabrikam.com" },
                    new DistListEntry { Name = "Bob Ray", EmailID = "bob@fabrikam.com" }
                }
            };
            // One call for both items; the wait is for two reports.
            Write(writer, contacts, contact, list);

            EwsFolder folder = Destination("Contacts");
            // The folder is made as a contacts folder because the source folder is of type
            // ecContacts.
            Assert.Equal("IPF.Contact", folder.FolderClass);
            List<Item> items = ItemsOf(folder);
            // Single also checks that exactly one contact and one group were saved.
            Contact saved = items.OfType<Contact>().Single();
            Assert.Equal("Ann", saved.GivenName);
            Assert.Equal("Lee", saved.Surname);
            Assert.Equal("Fabrikam", saved.CompanyName);
            Assert.Equal("ann@fabrikam.com", saved.EmailAddresses[EmailAddressKey.EmailAddress1].Address);
            Assert.Equal("+1 555 0100", saved.PhoneNumbers[PhoneNumberKey.BusinessPhone]);
            Assert.Equal("Springfield", saved.PhysicalAddresses[PhysicalAddressKey.Business].City);
            Assert.Equal(new DateTime(1980, 5, 17), saved.Birthday);
            ContactGroup group = items.OfType<ContactGroup>().Single();
            Assert.Equal("Project team", group.DisplayName);
            // Sorted so the comparison does not depend on the order the group returns its members
            // in.
            Assert.Equal(new[] { "Ann Lee <ann@fabrikam.com>", "Bob Ray <bob@fabrikam.com>" }, group.Members.Select(m => m.AddressInformation.Name + " <" + m.AddressInformation.Address + ">").OrderBy(a => a));
            // A distribution list is reported with its DLName as subject.
            Assert.Contains(m_saved, i => i.Type == ItemType.DistributionList && i.Subject == "Project team");
        }

        [Fact]
        public void AppointmentsAndTasksKeepTheirRecurrence()
        {
            ImailBoxWriter2 writer = CreateWriter();
            Folder calendar = SourceFolder("Calendar", FolderType.ecCalendar);
            Folder tasks = SourceFolder("Tasks", FolderType.ecTask);
            Assert.True(writer.AddFolder(calendar));
            Assert.True(writer.AddFolder(tasks));
            DateTime start = new DateTime(2024, 4, 15, 9, 0, 0);
            // Names as the reader's appointment part sets them: RecType.Month, RecSubType.Day (by day of month).
            AppointmentItem meeting = new AppointmentItem
            {
                FolderPath = calendar.m_folderPath,
                Subject = "Budget review",
                Location = "Room 4",
                Start = start,
                End = start.AddHours(1),
                IsRecurring = true,
                RecurrenceObject = new Recurrence
                {
                    RecurrencePattern = RecType.Month,
                    RecurrenceStartDate = start.Date,
                    MonthlyRecurrence = new Monthly { Interval = 1, DayOfMonth = "15", RecSubType = RecSubType.Day, EndAfter = true, Occurrence = 6 }
                }
            };
            // Names as the reader's task part sets them: RecType.YEARLY, RecSubType.REL_DOM, Status.WaitingForSomeone.
            TaskItem task = new TaskItem
            {
                FolderPath = tasks.m_folderPath,
                Subject = "Renew licence",
                StartDate = start,
                DueDate = start.AddDays(7),
                Status = Status.WaitingForSomeone,
                PercentComplete = 50,
                IsRecurring = true,
                ObjectRecurrence = new Recurrence
                {
                    RecurrencePattern = RecType.YEARLY,
                    RecurrenceStartDate = start.Date,
                    YearlyRecurrence = new Yearly { RecSubType = RecSubType.REL_DOM, DayOfMonth = "3", MonthOfYearEnum = Month.March, NoEndDate = true }
                }
            };
            // One call per folder, each waiting for its own report.
            Write(writer, calendar, meeting);
            Write(writer, tasks, task);

            EwsFolder calendarFolder = Destination("Calendar");
            // The source folder type ecCalendar gives an appointment folder.
            Assert.Equal("IPF.Appointment", calendarFolder.FolderClass);
            Appointment appointment = ItemsOf(calendarFolder).Cast<Appointment>().Single();
            Assert.Equal("Budget review", appointment.Subject);
            Assert.Equal("Room 4", appointment.Location);
            Assert.Equal(start, appointment.Start);
            // IsType fails unless the month-by-day-of-month setting became a MonthlyPattern.
            Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern monthly = Assert.IsType<Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern>(appointment.Recurrence);
            // DayOfMonth "15", a string, becomes 15; EndAfter with Occurrence 6 gives six
            // occurrences.
            Assert.Equal(15, monthly.DayOfMonth);
            Assert.Equal(6, monthly.NumberOfOccurrences);

            EwsFolder taskFolder = Destination("Tasks");
            Assert.Equal("IPF.Task", taskFolder.FolderClass);
            Task savedTask = ItemsOf(taskFolder).Cast<Task>().Single();
            // Status.WaitingForSomeone is stored as WaitingOnOthers.
            Assert.Equal(TaskStatus.WaitingOnOthers, savedTask.Status);
            Assert.Equal(50.0, savedTask.PercentComplete);
            // REL_DOM with DayOfMonth "3" and March becomes a yearly pattern on March 3.
            Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern yearly = Assert.IsType<Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern>(savedTask.Recurrence);
            Assert.Equal(Month.March, yearly.Month);
            Assert.Equal(3, yearly.DayOfMonth);
        }

        [Fact]
        public void AnItemThatCannotBeSavedIsKeptAndSavedByResume()
        {
            ImailBoxWriter2 writer = CreateWriter();
            // Cast to the concrete writer to reach its engine, whose m_IsPaused flag shows a
            // failed save.
            Office365Engine engine = ((Office365EWSWriter.Office365EWSWriter)writer).m_objOffice365Engine;
            // Adds an item that fails, and waits until the writer has marked itself paused inside
            // the lock it keeps the item under.
            Action<Folder, GenericMessageItem> keep = (p_folder, p_item) =>
            {
                // Cleared before each add, so the wait below sees the pause caused by this item
                // only.
                engine.m_IsPaused = false;
                Assert.True(writer.AddItem(p_folder, new CreateParams { objGenericMsgItem = p_item }));
                Assert.True(SpinWait.SpinUntil(() => engine.m_IsPaused, TimeSpan.FromSeconds(60)));
                // An empty lock waits until the writer leaves its lock, by which time the item is
                // kept.
                lock (writer) { }
            };
            // The folder is not made yet, so the mails have nowhere to go: the writer keeps them,
            // also the one whose .eml is gone.
            Folder later = SourceFolder("Later", FolderType.ecMail);
            // The "Later" folder is not added yet, so this mail cannot be saved.
            Mail mail = MailFromEml(later, "Kept for later");
            keep(later, mail);
            keep(later, new Mail { m_strEMLFilePath = Path.Combine(m_temp, "gone.eml"), m_strFolderPath = later.m_folderPath, Subject = "Kept without its file", Body = "Plain." });
            // An appointment as the reader makes it has no ICS file.
            Folder calendar = SourceFolder("Calendar", FolderType.ecCalendar);
            // Its folder is not added yet either, so it fails like the mails.
            AppointmentItem meeting = new AppointmentItem { FolderPath = calendar.m_folderPath, Subject = "Kept too", Start = new DateTime(2024, 5, 2, 14, 0, 0), End = new DateTime(2024, 5, 2, 15, 0, 0) };
            keep(calendar, meeting);
            // A mail whose .eml another program holds is kept, and its .eml stays.
            Folder inbox = SourceFolder("Inbox", FolderType.ecMail);
            // The Inbox is added, so here the failure comes only from the locked file.
            Assert.True(writer.AddFolder(inbox));
            Mail held = MailFromEml(inbox, "Held");
            // FileShare.None keeps any other handle from opening the file while the stream lives.
            using (new FileStream(held.m_strEMLFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                keep(inbox, held);
            }
            // Nothing reached the destination before Resume.
            Assert.Empty(m_saved);
            // The kept mail's file is deleted, yet after Resume the saved mail still has the
            // file's text, so the writer has its content already.
            Assert.False(File.Exists(mail.m_strEMLFilePath));
            // The file the writer could not open is left in place.
            Assert.True(File.Exists(held.m_strEMLFilePath));

            // The missing folders are added before Resume, so the kept items now have a
            // destination.
            Assert.True(writer.AddFolder(later));
            Assert.True(writer.AddFolder(calendar));
            Assert.True(writer.Resume());
            // All four kept items are saved; the list was empty, so the target is 4.
            WaitSaved(4);

            List<EmailMessage> mails = ItemsOf(Destination("Later")).Cast<EmailMessage>().ToList();
            Assert.Equal(new[] { "Kept for later", "Kept without its file" }, mails.Select(m => m.Subject).OrderBy(s => s));
            Assert.Contains("The figures are in.", mails.Single(m => m.Subject == "Kept for later").Body.Text);
            // The held mail is saved from its file once the stream is closed.
            Assert.Contains("The figures are in.", ItemsOf(Destination("Inbox")).Cast<EmailMessage>().Single(m => m.Subject == "Held").Body.Text);
            Assert.Equal("Kept too", ItemsOf(Destination("Calendar")).Single().Subject);

            // What fails after a Resume is kept too, and the next Resume saves it once.
            Folder tasks = SourceFolder("Tasks", FolderType.ecTask);
            // Kept after a Resume, again because its folder is not added yet.
            keep(tasks, new TaskItem { FolderPath = tasks.m_folderPath, Subject = "Kept last" });
            Assert.True(writer.AddFolder(tasks));
            Assert.True(writer.Resume());
            // Five saves: the four earlier ones plus this task.
            WaitSaved(5);
            // A two-second wait in which no sixth report may arrive, showing the second Resume did
            // not save the earlier four again.
            Assert.False(SpinWait.SpinUntil(() => { lock (m_saved) { return m_saved.Count > 5; } }, TimeSpan.FromSeconds(2)));
            // Single also checks the task was written once.
            Assert.Equal("Kept last", ItemsOf(Destination("Tasks")).Single().Subject);
        }
    }
}
