using System;
using TORTEZA.MailExaminerCommon;
using TORTEZA.SysMessagingItems;

namespace TORTEZA.Reader
{
    public delegate void MailboxFound(object p_objMailbox);
    public delegate void FolderFound(object p_objFolder);
    public delegate void MailFound(object p_objMail);
    public delegate void FolderItemsCompletion(object p_objFolderCompletion);
    public delegate void UpdatePercentage(int p_intPercentage);
    public delegate void CalendarEntry(object p_objAppointment, string p_strSubject, string p_strUserName);
    public delegate void AttachmentFound(object p_objAttachment);
    public delegate void ItemDownloadError(object p_objItem);
    public delegate void ContactEntry(object p_objContact);
    public delegate void Documentdownload(object p_objDocument);
    public delegate void NetworkFailure(object p_objError);
    public delegate void SetLastErrorCode(object p_objErrorCode);

    /// <summary>
    /// What a scan reads.
    /// </summary>
    [Serializable]
    public class ScanParams
    {
        public CheckItemType m_ObjScanObjectList;
    }

    /// <summary>
    /// A reader: scans a source and hands on what it finds through its events.
    /// </summary>
    public interface IReader
    {
        Guid m_ReaderGuid { get; set; }
        string m_strDestFolderPath { get; set; }
        string m_strSrcFilePath { get; set; }

        event MailboxFound eGetMailbox;
        event FolderFound eGetFolder;
        event MailFound eGetMail;
        event FolderItemsCompletion eFolderItemsCompletion;
        event UpdatePercentage eGetPercentage;

        /// <summary>
        /// Reads everything the parameters ask for; returns when done or stopped.
        /// </summary>
        bool Scan(ScanParams p_objScanParams);
        bool StopProcess();
        bool Serialize(string p_strSerialiseFilePath);
        bool DeSerialize(string p_strDeSerialiseFilePath);
        SysMessagingItems.Attachment GetAttachment(AttachmentID p_objAttachmentID);
        Guid GetReaderGuid();
        void Reset();
    }
}

namespace TORTEZA.Reader.Reader2
{
    public delegate void CalendarFound(object p_objAppointment);
    public delegate void ContactFound(object p_objContact);
    public delegate void DistributionListFound(object p_objDistList);
    public delegate void TaskFound(object p_objTask);
    public delegate void JournalFound(object p_objJournal);
    public delegate void NoteFound(object p_objNote);

    /// <summary>
    /// A reader that also hands on contacts, distribution lists, appointments and tasks.
    /// </summary>
    public interface IReader2 : IReader
    {
        event ContactFound eventContactFound;
        event DistributionListFound eventDistListFound;
        event CalendarFound eventCalendarFound;
        event TaskFound eventTaskFound;
    }

    /// <summary>
    /// Creates a reader from a saved state.
    /// </summary>
    public class CreateParam
    {
        public string m_strDeSerialiseFilePath;
    }
}

namespace TORTEZA.Reader.Reader2.ICloudReader
{
    public delegate void DocumentFailure(object p_objDocument);
    public delegate void DocumentFound(object p_objDocument);
    public delegate void MailboxCompletion(object p_objMailboxCompletion);

    /// <summary>
    /// The reader's error codes. The parts name them differently; names that mean the same share
    /// one value, and the values are the numbers the migration manager reads: 0 none, 1 network
    /// not available, 2 completed, 3 disconnected, 4 login failed, 5 stopped.
    /// </summary>
    public enum ErrorCode_Messages
    {
        NO_ERROR = 0,
        DEFAULT_INITIAL = NO_ERROR,
        UNKNOWN_ERROR = NO_ERROR,
        NETWORK_UNAVAIL = 1,
        NETWORK_NOT_AVAILABLE = NETWORK_UNAVAIL,
        NETWORK_ERROR = NETWORK_UNAVAIL,
        e_NetConnection_NotAvailable = NETWORK_UNAVAIL,
        DOWNLOAD_COMPLETE = 2,
        DOWNLOAD_SUCESSFULL = DOWNLOAD_COMPLETE,
        SUCCESS = DOWNLOAD_COMPLETE,
        Completed = DOWNLOAD_COMPLETE,
        CONNECTION_DISCONNECTED = 3,
        NETWORK_DISCONNECTED_EXCPETION = CONNECTION_DISCONNECTED,
        GENERAL_ERROR = CONNECTION_DISCONNECTED,
        Error_INCOMPLETE_MAILBOX_DOWNLOAD = CONNECTION_DISCONNECTED,
        Network_Not_Available = CONNECTION_DISCONNECTED,
        INVALID_CREDENTIALS = 4,
        USERNAME_PASSWORD_WRONG = INVALID_CREDENTIALS,
        CONNECTION_ERROR = INVALID_CREDENTIALS,
        Login_Authentication_Failed = INVALID_CREDENTIALS,
        STOP_PROCESS_REQUESTED = 5,
        EXTRACTION_FORCESTOP = STOP_PROCESS_REQUESTED,
        STOP = STOP_PROCESS_REQUESTED,
        Stopped = STOP_PROCESS_REQUESTED,
        /// <summary>
        /// The account has no mailbox.
        /// </summary>
        Error_Invalid_ExchangeServer_MailboxUserName = 6,
        Invalid_Account_Name = Error_Invalid_ExchangeServer_MailboxUserName,
        e_Demo_Limit_Reached_Item = 7
    }

    /// <summary>
    /// A reader of hosted mailboxes.
    /// </summary>
    public interface ICloudReader : IReader2
    {
        event MailboxCompletion eventMailboxCompletion;

        /// <summary>
        /// The last error code as a number, with its message.
        /// </summary>
        int GetLastErrorCode(out string ErrorMsg);

        /// <summary>
        /// Carries on a stopped scan where it stopped.
        /// </summary>
        bool Resume();
    }

    /// <summary>
    /// What every cloud reader is created from.
    /// </summary>
    public class CreateCloudParams
    {
    }

    /// <summary>
    /// An Office 365 reader: the admin account, whether it impersonates the users of the list,
    /// the temporary folder, and whether the demo limits apply.
    /// </summary>
    public class O365CreateParams : CreateCloudParams
    {
        public string o365AdminID, O365AdminPassword, m_strDestinationPath;
        public bool userImpersonation, m_IsDemoVersion;
        public System.Collections.Generic.List<string> o365UserList;
    }

    /// <summary>
    /// Creates readers; a reader is created only with its key.
    /// </summary>
    public abstract class ICloudReaderFactory
    {
        public abstract ICloudReader CreateInstance(CreateCloudParams p_objCreateInstanceParams, string p_strkey);
        public abstract IReader2 CreateInstance(CreateParam p_objCreateInstanceParams, string p_strkey);
    }
}
