/*
 * Connects to Office 365 mailboxes through Exchange Web Services and holds the state that a
 * mailbox scan shares. One constructor checks a fixed key and then copies admin credentials,
 * target users, destination path and demo flag from O365CreateParams. The other constructor checks
 * the same key and then restores state from a serialized file. AuthenticateUser walks Exchange
 * server versions from 2013 down to 2007 SP1 through tryAuthentication, which logs in via
 * Office365Engine and probes folder binds, and the service it gets is kept in
 * m_objExchangeService. Engine events for rejected credentials or unknown users fill two per-user
 * lists, each id stored once.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using TORTEZA.MailExaminerCommon;
using TORTEZA.Reader;
using TORTEZA.Reader.Reader2;
using TORTEZA.Reader.Reader2.ICloudReader;
using SysMessagingItems = TORTEZA.SysMessagingItems;

namespace TORTEZA.Office365Reader
{
    internal partial class Office365MailReader : ICloudReader, IReader2, IReader
    {
        private ManualResetEvent StopingEvent;
        private string m_AdminUser;
        private string m_AdminPass;
        private string m_UserName;
        private string folderID;
        private string m_CurrentFolderPath;
        private SysMessagingItems.FolderID m_SysMsgFolderID;
        private string m_ClassName;
        public int m_intThreadCounter;
        public ManualResetEvent m_ManualResetEvent;
        public ManualResetEvent m_ManualAttachResetEvent;
        /// <summary>
        /// Keyed by string. Both constructors create it empty.
        /// </summary>
        public Dictionary<string, AttachmentEntry> m_Attachmnets;
        /// <summary>
        /// Filled only by m_ObjOffice365Engine_InvalidCredentialsEvent, which adds each user id at
        /// most once.
        /// </summary>
        public List<string> m_wrongUserPasswordList;
        /// <summary>
        /// Filled only by m_ObjOffice365Engine_UserNotFoundEvent, which adds each user id at most
        /// once.
        /// </summary>
        public List<string> m_userNotFoundList;
        public List<string> m_O365UserList;
        public List<string> m_O365CompltedUsersList;
        public ArrayList m_IncludeFolders;
        private List<string> m_CompletedList;
        public string m_DestinationTempPath;
        public string m_FromFilterDate;
        public string m_ToFilterDate;
        /// <summary>
        /// Created by the CreateCloudParams constructor. The CreateParam constructor does not
        /// assign it itself.
        /// </summary>
        public Dictionary<string, MailBoxrEntry> m_UserList;
        public Dictionary<string, List<string>> m_ItemIdList_To_Resume;
        public bool m_IsIncludeFolders;
        public bool m_isLogin;
        /// <summary>
        /// Defaults to true in both constructors. The cloud-params constructor overwrites it with
        /// userImpersonation, and it is passed through to every Authenticate call.
        /// </summary>
        public bool m_isImpersonation;
        public bool m_isRestart;
        public bool m_isNetConnection_notavailable;
        private bool m_ConnectionError;
        internal bool m_Calendar;
        internal bool m_Contacts;
        internal bool m_Mails;
        internal bool m_Tasks;
        internal bool m_IsDemo;
        private bool m_IsAllDemoLimitCompleted;
        internal bool m_Isdemoversion;
        private bool m_IsCalCompelte;
        private bool m_IsMailComplete;
        private bool m_IsContactComplete;
        private bool m_IsTaskComplete;
        private int m_MailCount;
        private int m_CalCount;
        private int m_ContactCount;
        private int m_TaskCount;
        /// <summary>
        /// Both constructors set this to 20.
        /// </summary>
        internal int m_MaxThreadCount;
        public int m_Completed;
        private float m_Foldercount;
        private float m_FolderCompltedCNT;
        public ErrorCode_Messages LastErrorCode;
        private DownloadParams m_downloadParams;
        private Office365Engine m_ObjOffice365Engine;
        /// <summary>
        /// Written by AuthenticateUserOfGivenVersion whenever it calls Authenticate. A non-null
        /// value is what that method counts as a successful login.
        /// </summary>
        private ExchangeService m_objExchangeService;
        private SysMessagingItems.Mailbox m_objMailbox;
        internal int m_DemoItemCount;
        internal int m_DemoMailCount;
        /// <summary>
        /// Generated once per instance in the cloud-params constructor. It becomes the first part
        /// of every MailboxID that GenerateReaderAndMailboxId builds.
        /// </summary>
        internal Guid m_GUID;
        private object ObjLock;
        private bool m_IsStop;
        private volatile bool m_IsScanning;
        private DocumentFailure documentFailureHandler;
        private DocumentFound documentFoundHandler;
        private MailboxCompletion mailboxCompletionHandler;
        private CalendarFound calendarFoundHandler;
        private ContactFound contactFoundHandler;
        private DistributionListFound distributionListFoundHandler;
        private JournalFound journalFoundHandler;
        private NoteFound noteFoundHandler;
        private TaskFound taskFoundHandler;
        private FolderItemsCompletion folderItemsCompletion;
        private AttachmentFound attachmentFoundHandler;
        private FolderFound folderFoundHandler;
        private MailFound mailFoundHandler;
        private MailboxFound mailboxFoundHandler;
        private UpdatePercentage updatePercentageHandler;
        private TaskFound taskFoundNotifier;
        private ItemDownloadError itemDownloadErrorHandler;
        private CalendarEntry calendarEntryHandler;
        private ContactEntry contactEntryHandler;
        private Documentdownload documentDownloadHandler;
        private NetworkFailure networkFailureHandler;
        private SetLastErrorCode setLastErrorCodeHandler;
        /// <summary>
        /// Plain get and set over the folderID field, with no validation.
        /// </summary>
        public string m_FolderID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return folderID;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                folderID = value;
            }
        }

        /// <summary>
        /// Builds a reader from cloud parameters. The key is checked before any parameter is read,
        /// so a wrong or empty key throws and leaves the instance unconfigured.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Office365MailReader(CreateCloudParams p_objCreateInstanceParams, string p_strkey)
        {
            m_ClassName = "Office365MailReader";
            m_Attachmnets = new Dictionary<string, AttachmentEntry>();
            m_wrongUserPasswordList = new List<string>();
            m_userNotFoundList = new List<string>();
            m_O365UserList = new List<string>();
            m_O365CompltedUsersList = new List<string>();
            m_isImpersonation = true;
            m_MaxThreadCount = 20;
            ObjLock = new object();
            if (string.IsNullOrEmpty(p_strkey))
            {
                throw new ArgumentNullException(p_strkey);
            }
            // Only this exact literal is accepted. Any other non-empty key throws a plain
            // Exception.
            if (!"{01B5D572-D8B6-4ae0-95A2-01AA812F54B4}".Equals(p_strkey))
            {
				throw new Exception();
            }
            m_UserList = new Dictionary<string, MailBoxrEntry>();
            m_ItemIdList_To_Resume = new Dictionary<string, List<string>>();
            // Explicit cast, so a CreateCloudParams that is not an O365CreateParams throws
            // InvalidCastException here.
            var o = (O365CreateParams) p_objCreateInstanceParams;
            m_AdminUser = o.o365AdminID;
            m_AdminPass = o.O365AdminPassword;
            m_isImpersonation = o.userImpersonation;
            // Replaces the empty list created above with the list object from the parameters,
            // which is a shared reference and not a copy.
            m_O365UserList = o.o365UserList;
            m_DestinationTempPath = o.m_strDestinationPath;
            m_IsDemo = o.m_IsDemoVersion;
            m_GUID = Guid.NewGuid();
            if (m_ObjOffice365Engine == null)
            {
                m_ObjOffice365Engine = new Office365Engine();
            }
        }

        /// <summary>
        /// Same key checks as the other constructor. This one sets no admin credentials, user
        /// dictionary or m_GUID itself, so with an empty deserialize path none of them is assigned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Office365MailReader(CreateParam p_oParams, string p_strkey)
        {
            m_ClassName = "Office365MailReader";
            m_Attachmnets = new Dictionary<string, AttachmentEntry>();
            m_wrongUserPasswordList = new List<string>();
            m_userNotFoundList = new List<string>();
            m_O365UserList = new List<string>();
            m_O365CompltedUsersList = new List<string>();
            m_isImpersonation = true;
            m_MaxThreadCount = 20;
            ObjLock = new object();
            if (string.IsNullOrEmpty(p_strkey))
            {
                throw new ArgumentNullException(p_strkey);
            }
            if (!"{01B5D572-D8B6-4ae0-95A2-01AA812F54B4}".Equals(p_strkey))
            {
				throw new Exception();
            }
            if (m_ObjOffice365Engine == null)
            {
                m_ObjOffice365Engine = new Office365Engine();
            }
            // State is restored only when a file path is supplied. The engine already exists at
            // this point.
            if (!string.IsNullOrEmpty(p_oParams.m_strDeSerialiseFilePath))
            {
                DeSerialize(p_oParams.m_strDeSerialiseFilePath);
            }
        }

        /// <summary>
        /// Builds m_objMailbox for one Office 365 user. Errors are logged and swallowed, so callers
        /// can't tell a failure from success.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GenerateReaderAndMailboxId(string p_O365UserID)
        {
            SysMessagingItems.MailboxID objMailboxID = null;
            try
            {
                // An empty user id or an empty admin password returns early and leaves any earlier
                // m_objMailbox in place.
                if (string.IsNullOrEmpty(p_O365UserID))
                {
                    return;
                }
                if (string.IsNullOrEmpty(m_AdminPass))
                {
                    return;
                }
                // The pair combines the reader's fixed GUID with a fresh one. Two calls for the
                // same user therefore give different mailbox ids, for example readerGuid/guidA and
                // then readerGuid/guidB.
                objMailboxID = new SysMessagingItems.MailboxID(m_GUID.ToString(), Guid.NewGuid().ToString());
                m_objMailbox = new SysMessagingItems.Mailbox(objMailboxID, p_O365UserID);
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->GenerateReaderAndMailboxId()", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Logs in with one Exchange version and reports success as whether m_objExchangeService is
        /// non-null afterwards. Exceptions are logged and return false without touching m_isLogin.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AuthenticateUserOfGivenVersion(Office365Engine.ExchangeServerVersion p_version)
        {
            try
            {
                if (m_ObjOffice365Engine == null)
                {
                    m_ObjOffice365Engine = new Office365Engine();
                }
                // Handlers are removed before they are added. AuthenticateUser calls this once per
                // version tried, and without the removal each retry would add another
                // subscription, so each user id event would run the handler several times.
                m_ObjOffice365Engine.InvalidCredentialsEvent -= m_ObjOffice365Engine_InvalidCredentialsEvent;
                m_ObjOffice365Engine.UserNotFoundEvent -= m_ObjOffice365Engine_UserNotFoundEvent;
                m_ObjOffice365Engine.InvalidCredentialsEvent += m_ObjOffice365Engine_InvalidCredentialsEvent;
                m_ObjOffice365Engine.UserNotFoundEvent += m_ObjOffice365Engine_UserNotFoundEvent;
                // Both branches need a non-empty admin user and password. Only the impersonation
                // flag differs in what the engine receives.
                if (m_isImpersonation)
                {
                    if (!string.IsNullOrEmpty(m_AdminUser) && !string.IsNullOrEmpty(m_AdminPass) &&
                        !string.IsNullOrEmpty(m_AdminUser))
                    {
                        m_objExchangeService = m_ObjOffice365Engine.Authenticate(m_AdminUser, m_AdminUser, m_AdminPass,
                            p_version, m_isImpersonation);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(m_AdminUser) && !string.IsNullOrEmpty(m_AdminPass))
                    {
                        m_objExchangeService = m_ObjOffice365Engine.Authenticate(m_AdminUser, m_AdminUser, m_AdminPass,
                            p_version, m_isImpersonation);
                    }
                }
                if (m_objExchangeService != null)
                {
                    // Lets the service reuse its HTTP connection across the many requests a scan
                    // makes.
                    m_objExchangeService.KeepAlive = true;
                    m_isLogin = true;
                    return m_isLogin;
                }
                // Stores false in m_isLogin and returns it in one step.
                return m_isLogin = false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->AuthenticateUser()", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// The return value means "try an older version", while p_result carries the login result.
        /// The two differ: a login can succeed with p_result true and still ask for an older
        /// version when both folder binds throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool tryAuthentication(Office365Engine.ExchangeServerVersion p_version, out bool p_result)
        {
            var tryOlderVersion = false;
            p_result = false;
            try
            {
                // AuthenticateUserOfGivenVersion catches its own exceptions and returns false. A
                // rejected login therefore reaches the caller as p_result false with tryOlderVersion false, and
                // the chain stops there.
                p_result = AuthenticateUserOfGivenVersion(p_version);
                if (p_result && m_objExchangeService != null)
                {
                    // Probes the connection by binding the message folder root. A throw here goes
                    // to the catch block, which decides whether the version is usable.
                    Folder.Bind(m_objExchangeService, WellKnownFolderName.MsgFolderRoot);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->tryAuthentication() :: ", ex);
                ExceptionLogger.logError("Class-> " + m_ClassName + "->tryAuthentication()Stack Trace :: " + ex.StackTrace);
                try
                {
                    // This is a second probe against the plain root folder. If it succeeds, the
                    // connection works for this version and the search stops. If it fails, tryOlderVersion
                    // becomes true and an older version is tried.
                    Folder.Bind(m_objExchangeService, WellKnownFolderName.Root);
                    // Root binding worked, so this version is kept even though MsgFolderRoot
                    // failed.
                    tryOlderVersion = false;
                }
                catch (Exception exRoot)
                {
                    ExceptionLogger.logError("Class-> " + m_ClassName + "->tryAuthentication() ::====WellKnownFolderName.Root==== ", exRoot);
                    ExceptionLogger.logError("Class-> " + m_ClassName + "->tryAuthentication()Stack Trace :: " + exRoot.StackTrace);
                    tryOlderVersion = true;
                }
            }
            return tryOlderVersion;
        }

        /// <summary>
        /// Returns whether the final version attempt logged in. The engine event handlers fill the
        /// per-user error lists along the way.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AuthenticateUser()
        {
            var isLoggedIn = false;
            var tryOlderVersion = false;
            try
            {
                // Versions are tried from newest to oldest. tryAuthentication returns true only
                // when neither the message root nor the root folder could be bound, which means
                // "try the next version". Any other outcome stops the chain, and isLoggedIn keeps the login
                // result of the last version tried.
                tryOlderVersion = tryAuthentication(Office365Engine.ExchangeServerVersion.Exchange2013, out isLoggedIn);
                // Example: 2013 logs in but both binds throw, so tryOlderVersion is true. 2010 SP2
                // then logs in and binds MsgFolderRoot, so the chain stops with isLoggedIn true.
                if (tryOlderVersion)
                {
                    ExceptionLogger.logError(":::::::::Authenticating with ExchangeServerVersion.Exchange2010_SP2::::::::");
                    tryOlderVersion = tryAuthentication(Office365Engine.ExchangeServerVersion.Exchange2010_SP2, out isLoggedIn);
                    if (tryOlderVersion)
                    {
                        ExceptionLogger.logError(":::::::::Authenticating with ExchangeServerVersion.Exchange2010_SP1::::::::");
                        tryOlderVersion = tryAuthentication(Office365Engine.ExchangeServerVersion.EXCHANGE2010SP1, out isLoggedIn);
                        if (tryOlderVersion)
                        {
                            ExceptionLogger.logError(":::::::::Authenticating with ExchangeServerVersion.Exchange2010::::::::");
                            tryOlderVersion = tryAuthentication(Office365Engine.ExchangeServerVersion.EXCHANGE2010, out isLoggedIn);
                        }
                        // This check runs on tryOlderVersion after the EXCHANGE2010 attempt. 2007 SP1 is reached
                        // only when every newer version failed both binds.
                        if (tryOlderVersion)
                        {
                            ExceptionLogger.logError(":::::::::Authenticating with ExchangeServerVersion.EXCHANGE2007SP1::::::::");
                            tryOlderVersion = tryAuthentication(Office365Engine.ExchangeServerVersion.EXCHANGE2007SP1, out isLoggedIn);
                        }
                    }
                }
            }
            catch (ServiceVersionException ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName, ex);
            }
            // isLoggedIn reports whether the last login attempt succeeded, not which version was kept.
            // m_objExchangeService holds the service from the last successful Authenticate call.
            if (!isLoggedIn)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName +
                                         " :::: Final authentication failed.tried all exchange versions.");
            }
            return isLoggedIn;
        }

        /// <summary>
        /// Engine callback for an unknown user. Records the id once, and a null list is skipped
        /// instead of throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void m_ObjOffice365Engine_UserNotFoundEvent(string office365UserId)
        {
            try
            {
                if (m_userNotFoundList != null && !m_userNotFoundList.Contains(office365UserId))
                {
                    m_userNotFoundList.Add(office365UserId);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->m_ObjOffice365Engine_UserNotFoundEvent()", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Engine callback for rejected credentials. Records the id once, and a null list is
        /// skipped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void m_ObjOffice365Engine_InvalidCredentialsEvent(string office365UserId)
        {
            try
            {
                if (m_wrongUserPasswordList != null && !m_wrongUserPasswordList.Contains(office365UserId))
                {
                    m_wrongUserPasswordList.Add(office365UserId);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->m_ObjOffice365Engine_InvalidCredentialsEvent()",
                    ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace);
            }
        }
    }
}
