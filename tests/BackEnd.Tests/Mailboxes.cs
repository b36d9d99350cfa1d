using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Exchange.WebServices.Data;

namespace BackEnd.Tests
{
    /// <summary>
    /// A fresh mailbox store (EWS_STORE) in a temporary folder, with an administrator who may
    /// impersonate the mailboxes of contoso.com and two users, and the sample items of a mailbox.
    /// Dispose removes the store. Shared by the reader, writer and migration tests.
    /// </summary>
    internal sealed class Mailboxes : IDisposable
    {
        internal const string Admin = "admin@contoso.com", AdminPassword = "Admin-pw1";
        internal const string Alice = "alice@contoso.com", AlicePassword = "Alice-pw1";
        internal const string Bob = "bob@contoso.com", BobPassword = "Bob-pw1";

        // The sample items' values.
        internal const string MailSubject = "Quarterly figures", MailSender = "carol@fabrikam.com", AttachmentName = "figures.txt", AttachmentText = "Q1 12\r\nQ2 15\r\n";
        internal const string ContactGivenName = "Dave", ContactSurname = "Miller", ContactEmail = "dave@fabrikam.com", ContactPhone = "+1 555 0100";
        internal const string ListName = "Project team", ListMember = "erin@fabrikam.com";
        internal const string AppointmentSubject = "Weekly review", TaskSubject = "File the report";
        internal static readonly DateTime MailSent = new DateTime(2021, 3, 2, 9, 30, 0), AppointmentStart = new DateTime(2021, 3, 1, 10, 0, 0), TaskDue = new DateTime(2021, 3, 31);

        /// <summary>The store folder.</summary>
        internal readonly string Store;
        /// <summary>A temporary folder for the reader and the writer (TEMP_FOLDER), inside the store's parent.</summary>
        internal readonly string Temp;
        private readonly string m_root;

        internal Mailboxes()
        {
            m_root = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"));
            Store = Path.Combine(m_root, "store");
            Temp = Path.Combine(m_root, "temp");
            Directory.CreateDirectory(Temp);
            Environment.SetEnvironmentVariable("EWS_STORE", Store);
            MailStore.AddUser(Admin, AdminPassword, true);
            MailStore.AddUser(Alice, AlicePassword, false);
            MailStore.AddUser(Bob, BobPassword, false);
        }

        /// <summary>A service acting on the mailbox, without sign-in.</summary>
        internal static ExchangeService Service(string p_mailbox)
        {
            return ExchangeService.ForMailbox(p_mailbox);
        }

        /// <summary>The id of a folder below "Top of Information Store", e.g. "\\Inbox".</summary>
        internal static FolderId FolderOf(string p_mailbox, string p_path)
        {
            return new FolderId(MailStore.FolderByPath(p_mailbox, p_path).Id);
        }

        /// <summary>Binds a folder below "Top of Information Store" for reading back.</summary>
        internal static Folder Bind(string p_mailbox, string p_path)
        {
            Folder folder = Folder.Bind(Service(p_mailbox), WellKnownFolderName.MsgFolderRoot);
            foreach (string name in p_path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                folder = folder.FindFolders(new FolderView(1000)).First(f => string.Equals(f.DisplayName, name, StringComparison.OrdinalIgnoreCase));
            }
            return folder;
        }

        /// <summary>The 8-bit charset of the sample mail's body.</summary>
        internal static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        /// <summary>Imports a mail given as MIME into a folder, as UTF-8 bytes or in the given encoding.</summary>
        internal static void ImportMime(string p_mailbox, string p_path, string p_mime, Encoding p_encoding = null)
        {
            new EmailMessage(Service(p_mailbox)) { MimeContent = new MimeContent("UTF-8", (p_encoding ?? Encoding.UTF8).GetBytes(p_mime)) }.Save(FolderOf(p_mailbox, p_path));
        }

        /// <summary>A mail to the mailbox as MIME, sent at the given time, with the given body part.</summary>
        internal static string Mime(string p_mailbox, string p_subject, DateTime p_sent, string p_contentTypeAndBody = "Content-Type: text/plain; charset=utf-8\r\n\r\nHello.\r\n")
        {
            return "From: " + MailSender + "\r\nTo: " + p_mailbox + "\r\nSubject: " + p_subject + "\r\nDate: " + p_sent.ToString("ddd, dd MMM yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)
                + " +0000\r\nMIME-Version: 1.0\r\n" + p_contentTypeAndBody;
        }

        /// <summary>
        /// Fills the sample items: in the Inbox a mail with an 8-bit ISO-8859-1 body and a text
        /// attachment, in Contacts a contact and a distribution list, in Calendar an appointment
        /// recurring every Monday ten times, in Tasks a task in progress.
        /// </summary>
        internal static void FillSamples(string p_mailbox)
        {
            ExchangeService service = Service(p_mailbox);
            ImportMime(p_mailbox, "\\Inbox", Mime(p_mailbox, MailSubject, MailSent, "Content-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n"
                + "--b1\r\nContent-Type: text/plain; charset=iso-8859-1\r\nContent-Transfer-Encoding: 8bit\r\n\r\nThe figures are attached. Grüße\r\n"
                + "--b1\r\nContent-Type: text/plain; name=\"" + AttachmentName + "\"\r\nContent-Disposition: attachment; filename=\"" + AttachmentName + "\"\r\n\r\n" + AttachmentText + "--b1--\r\n"), Latin1);

            Contact contact = new Contact(service) { GivenName = ContactGivenName, Surname = ContactSurname, CompanyName = "Fabrikam" };
            contact.EmailAddresses[EmailAddressKey.EmailAddress1] = ContactEmail;
            contact.PhoneNumbers[PhoneNumberKey.BusinessPhone] = ContactPhone;
            contact.Save(FolderOf(p_mailbox, "\\Contacts"));

            ContactGroup list = new ContactGroup(service) { DisplayName = ListName };
            list.Members.Add(new GroupMember("Erin", ListMember, "SMTP"));
            list.Save(FolderOf(p_mailbox, "\\Contacts"));

            Appointment appointment = new Appointment(service) { Subject = AppointmentSubject, Location = "Room 4", Start = AppointmentStart, End = AppointmentStart.AddHours(1) };
            appointment.Recurrence = new Recurrence.WeeklyPattern(AppointmentStart.Date, 1, DayOfTheWeek.Monday) { NumberOfOccurrences = 10 };
            appointment.Save(FolderOf(p_mailbox, "\\Calendar"), SendInvitationsMode.SendToNone);

            new Task(service) { Subject = TaskSubject, StartDate = TaskDue.AddDays(-10), DueDate = TaskDue, Status = TaskStatus.InProgress, PercentComplete = 50 }.Save(FolderOf(p_mailbox, "\\Tasks"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EWS_STORE", null);
            try
            {
                Directory.Delete(m_root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
