/*
 * Defines the item records and their ids. GenericMessageItem holds the record type and the
 * attachment list, and each kind of item adds its own fields and id. Every id derives from
 * ItemIDBase, whose constructor builds the FolderID and its MailboxID from the reader, mailbox and
 * folder ids, so each id starts out naming where its item sits. AttachmentID joins all its parts
 * into one key. All records are serializable bags of fields, which Mail.Clone copies one by one
 * through reflection.
 */
using System;
using System.Collections;
using System.Reflection;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// The record type of an item. Names that mean the same kind share one value.
    /// </summary>
    public enum IPMClassType
    {
        /// <summary>
        /// PRIV shares 0 with Mail, so a switch may use only one of the two as a case label;
        /// listing both would not compile, since they are duplicates.
        /// </summary>
        Mail = 0,
        PRIV = Mail,
        Contact = 1,
        Ipm_Msg_Contact = Contact,
        DistList = 2,
        Appointment = 3,
        /// <summary>
        /// IPM_TASK shares 4 with Task, and ToString on 4 may give either name, so compare values
        /// rather than names.
        /// </summary>
        Task = 4,
        IPM_TASK = Task
    }

    /// <summary>
    /// Where an item sits: the reader, mailbox and folder it was read from. Each item's id
    /// derives from it and adds the item's own id.
    /// </summary>
    [Serializable]
    public abstract class ItemIDBase
    {
        public FolderID m_objFolderID;

        /// <summary>
        /// Only subclasses call this. The three strings go unchecked into a new FolderID and
        /// MailboxID, and each subclass keeps the item's own id in a field of its own.
        /// </summary>
        protected ItemIDBase(string p_strReaderID, string p_strMailboxID, string p_strFolderID)
        {
            m_objFolderID = new FolderID(p_strReaderID, p_strMailboxID, p_strFolderID);
        }
    }

    [Serializable]
    public class MailID : ItemIDBase
    {
        public string m_strMailID;

        public MailID(string p_strReaderID, string p_strMailboxID, string p_strFolderID, string p_strMailID)
            : base(p_strReaderID, p_strMailboxID, p_strFolderID)
        {
            m_strMailID = p_strMailID;
        }
    }

    [Serializable]
    public class ContactID : ItemIDBase
    {
        public string strContactID;

        public ContactID(string p_strReaderID, string p_strMailboxID, string p_strFolderID, string p_strContactID)
            : base(p_strReaderID, p_strMailboxID, p_strFolderID)
        {
            strContactID = p_strContactID;
        }
    }

    [Serializable]
    public class DistributionListID : ItemIDBase
    {
        public string strDistributionListID;

        public DistributionListID(string p_strReaderID, string p_strMailboxID, string p_strFolderID, string p_strDistributionListID)
            : base(p_strReaderID, p_strMailboxID, p_strFolderID)
        {
            strDistributionListID = p_strDistributionListID;
        }
    }

    [Serializable]
    public class AppointmentID : ItemIDBase
    {
        public string strCalendarID;

        public AppointmentID(string p_strReaderID, string p_strMailboxID, string p_strFolderID, string p_strCalendarID)
            : base(p_strReaderID, p_strMailboxID, p_strFolderID)
        {
            strCalendarID = p_strCalendarID;
        }
    }

    [Serializable]
    public class TaskID : ItemIDBase
    {
        public string strTaskID;

        public TaskID(string p_strReaderID, string p_strMailboxID, string p_strFolderID, string p_strTaskID)
            : base(p_strReaderID, p_strMailboxID, p_strFolderID)
        {
            strTaskID = p_strTaskID;
        }
    }

    [Serializable]
    public class JournalID : ItemIDBase
    {
        public JournalID(string p_strReaderID, string p_strMailboxID, string p_strFolderID)
            : base(p_strReaderID, p_strMailboxID, p_strFolderID)
        {
        }
    }

    /// <summary>
    /// Identifies an attachment of an item.
    /// </summary>
    [Serializable]
    public class AttachmentID : ItemIDBase
    {
        public string m_strItemID;
        public string m_strAttachmentID;

        public AttachmentID(string p_strReaderID, string p_strMailboxID, string p_strFolderID, string p_strItemID, string p_strAttachmentID)
            : base(p_strReaderID, p_strMailboxID, p_strFolderID)
        {
            m_strItemID = p_strItemID;
            m_strAttachmentID = p_strAttachmentID;
        }

        /// <summary>
        /// The key that tells this attachment from every other: all its parts joined.
        /// </summary>
        public string GetUniqueID()
        {
            // Nulls join as empty text: reader "R1", mailbox null, folder "F", item "I7" and
            // attachment "2" give "R1__F_I7_2". The constructor always sets the FolderID and
            // MailboxID, so this chain is null only if a caller clears the public fields.
            return m_objFolderID.m_objMailboxId.m_strReaderID + "_" + m_objFolderID.m_objMailboxId.m_strMailboxID + "_" + m_objFolderID.m_strFolderID + "_" + m_strItemID + "_" + m_strAttachmentID;
        }
    }

    /// <summary>
    /// A file attached to an item, with its content.
    /// </summary>
    [Serializable]
    public class Attachment
    {
        public AttachmentID Attachment_ID;
        public string PathName, FileName, DisplayName, Extension;
        public int FileSize;
        public bool Hidden;
        public DateTime LastModificationTime;
        public byte[] AsArray;
    }

    /// <summary>
    /// Base of every item the reader hands on and the writer saves.
    /// </summary>
    [Serializable]
    public abstract class GenericMessageItem : IDisposable
    {
        /// <summary>
        /// Nothing here sets it, so a new item holds 0, which reads as Mail, until the code that
        /// fills the item assigns its kind.
        /// </summary>
        public IPMClassType m_objIPMClassType;
        public ArrayList Attachments;

        /// <summary>
        /// Lets go of the attachments' content; files the item names are left where they are.
        /// </summary>
        public virtual void Dispose()
        {
            // Only this item's reference is dropped. Attachment objects that another list holds,
            // such as a Clone's copy, stay usable, and a second call changes nothing more.
            Attachments = null;
        }
    }

    [Serializable]
    public class Mail : GenericMessageItem
    {
        public MailID m_objMailID;
        /// <summary>
        /// m_strEMLFilePath names the .eml file a mail becomes in SELECTED_ITEMS mode.
        /// </summary>
        public string m_strEMLFilePath, m_strFolderPath;
        public string Subject, HTMLBody, RTFBody, Body, Categories, ConversationIndex, To, CC, BCC, SenderEmailAddress, SenderName;
        /// <summary>
        /// MD5 can hold what MailManipulator.GetMD5Value returns, which is built from Subject,
        /// SenderEmailAddress, To, CC, BCC, SentOn, InternetMessageID and Body, so changing any of
        /// these changes the value.
        /// </summary>
        public string TransportMessageHeader, ReplyTo, EntryID, Parent, InternetMessageID, MD5;
        public byte[] ByteArrHtmlBody;
        public int InternetCodepage, Importance, Sensitivity, Size, FlagStatus;
        public DateTime CreationTime, ReceivedDateTime, SentOn, LastModificationTime, ReminderTime, FlagDueBy;
        public bool UnRead, IsDeleted;

        /// <summary>
        /// Copies every field of p_objMail into this mail, with a list of its own for the
        /// attachments, so that disposing p_objMail leaves this copy whole.
        /// </summary>
        public void Clone(Mail p_objMail)
        {
            // With these flags GetFields also returns the public fields Mail inherits, so
            // Attachments and m_objIPMClassType are copied here too. The copy is shallow: ids,
            // byte arrays and lists are shared with p_objMail. A null p_objMail throws a
            // TargetException at the first field.
            foreach (FieldInfo field in typeof(Mail).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                field.SetValue(this, field.GetValue(p_objMail));
            }
            // This must follow the loop, which has just copied the shared list reference. new
            // ArrayList copies the element references, so the Attachment objects stay shared,
            // while adding to, removing from or clearing either list leaves the other whole.
            Attachments = p_objMail.Attachments == null ? null : new ArrayList(p_objMail.Attachments);
        }
    }

    [Serializable]
    public class ContactItem : GenericMessageItem
    {
        public ContactID Contact_ID;
        public string Subject, Hobby, School, Location, PersonalHomePage, Title, FirstName, MiddleName, AssistantName, CompanyName, FullName, Initials;
        public string NickName, Suffix, LastName, YomiFirstName, YomiLastName;
        public string BusinessAddressCity, BusinessAddressCountry, BusinessAddressPostalCode, BusinessAddressState, BusinessAddressStreet;
        public string HomeAddressCity, HomeAddressCountry, HomeAddressPostalCode, HomeAddressState, HomeAddressStreet;
        public string OtherAddressCity, OtherAddressCountry, OtherAddressPostalCode, OtherAddressState, OtherAddressStreet;
        public string Email1Address, Email1AddressType, Email1DisplayName, Email1EntryID;
        public string Email2Address, Email2AddressType, Email2DisplayName, Email2EntryID;
        public string Email3Address, Email3AddressType, Email3DisplayName, Email3EntryID;
        public string Companies, Children, IMAddress, FileAs, Profession, Spouse, NetMeetingAlias, JobTitle, Department, OfficeLocation, BusinessHomePage;
        public string HTMLBody, RTFBody, Body, Categories, ConversationIndex, EntryID, FoldePath, Mileage, ManagerName;
        public string AssistantTelephoneNumber, BusinessFaxNumber, BusinessTelephoneNumber, Business2TelephoneNumber, CallbackTelephoneNumber;
        public string CarTelephoneNumber, CompanyMainTelephoneNumber, HomeFaxNumber, HomeTelephoneNumber, Home2TelephoneNumber, ISDNNumber;
        public string MobileTelephoneNumber, OtherFaxNumber, OtherTelephoneNumber, PagerNumber, PrimaryTelephoneNumber, RadioTelephoneNumber;
        public string TelexNumber, TTYTDDTelephoneNumber;
        public int Importance, Size;
        public DateTime CreationTime, ReceivedTime, SentOn, LastModificationTime, ReminderTime, Anniversary;
        /// <summary>
        /// Birthday is nullable, so a contact without a birthday holds null; the other dates left
        /// unset hold DateTime.MinValue.
        /// </summary>
        public DateTime? Birthday;
        public bool IsDeleted;
    }

    /// <summary>
    /// One member of a distribution list.
    /// </summary>
    [Serializable]
    public class DistListEntry
    {
        public string Name, EmailID;
    }

    [Serializable]
    public class DistListItem : GenericMessageItem
    {
        public DistributionListID DistList_ID;
        public string DLName, HTMLBody, RTFBody, Body, Categories, EntryID, FileAs, FolderPath, IPMClass, CC, To, Subject;
        public DateTime CreationTime, FlagDueBy, ReceivedTime;
        /// <summary>
        /// MemberCount is set apart from Members; nothing here keeps it equal to Members.Count.
        /// </summary>
        public int FlagStatus, Importance, MemberCount, Size;
        public ArrayList Members;
    }

    [Serializable]
    public class AppointmentItem : GenericMessageItem
    {
        public AppointmentID Appointment_ID;
        /// <summary>
        /// For an appointment, GetMD5Value uses only Subject, Location, Start, End and Duration, so
        /// copies that differ in other fields still give one hash.
        /// </summary>
        public string Subject, Location, MeetingWorkspaceURL, TimeZone, EntryID, FolderPath, MD5, RequiredAttendees, OptionalAttendees;
        public string HTMLBody, RTFBody, Body, Categories, ConversationIndex, StartTimeZone, EndTimeZone, StartTimeZoneOffset, EndTimeZoneOffset;
        public string To, CC, SenderEmailAddress, SenderName, ICSPath;
        public bool ReminderSet, AllDayEvent, IsRecurring, IsDeleted, ResponseRequested;
        /// <summary>
        /// RecurrenceType: 0 daily, 1 weekly, 2 monthly, 3 yearly.
        /// </summary>
        public int ReminderMinutesBeforeStart, Duration, FlagStatus, Sensitivity, BusyStatus, Size, Importance, RecurrenceType;
        public DateTime ReminderTime, ReplyTime, FlagDueBy, CreationTime, ReceivedTime, SentOn, Start, End, LastModificationTime;
        public Recurrence RecurrenceObject;
    }

    [Serializable]
    public class TaskItem : GenericMessageItem
    {
        public TaskID Task_ID;
        public string Subject, CC, To, HTMLBody, RTFBody, Body, Categories, BillingInformation, Mileage, Companies, Owner, FolderPath;
        public DateTime StartDate, CommonStart, DueDate, DateCompleted, ReminderTime;
        public bool Complete, ReminderSet, IsRecurring;
        public int Importance, PercentComplete, ReminderMinutesBeforeStart, Sensitivity, ActualWork, TotalWork;
        public Status Status;
        public Recurrence ObjectRecurrence;
    }

    [Serializable]
    public class JournalItem : GenericMessageItem
    {
        /// <summary>
        /// A journal item holds only its id, which carries the folder location and no item id of
        /// its own.
        /// </summary>
        public JournalID Journal_ID;
    }

    /// <summary>
    /// NoteItem adds nothing to the base and has no id class, so a note carries only its record
    /// type and attachments.
    /// </summary>
    [Serializable]
    public class NoteItem : GenericMessageItem
    {
    }
}
