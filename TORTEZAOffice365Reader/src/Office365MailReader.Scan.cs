/*
 * Scans Office 365 mailboxes through Exchange Web Services. It reads either the signed-in account
 * alone or, under impersonation, every user in m_O365UserList. Scan copies the item-type choices
 * and folder filter from its parameters, signs in, and then either reads the one mailbox or walks
 * the user list, where each user gets a fresh connection before ReadUserMailboxData runs. Results
 * come back as the return value, LastErrorCode and mailbox-completion events. StopProcess and Scan
 * coordinate through the shared m_IsStop, m_IsScanning and StopingEvent fields. The rest exposes
 * interface properties and event accessors that forward to private fields.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Threading;
using TORTEZA.Reader;
using Microsoft.Exchange.WebServices.Data;
using TORTEZA.MailExaminerCommon;
using TORTEZA.Reader.Reader2.ICloudReader;
using TORTEZA.Reader.Reader2;
using System.Runtime.CompilerServices;
using System.Net;

namespace TORTEZA.Office365Reader
{
    partial class Office365MailReader : ICloudReader
    {

        /// <summary>
        /// Visits the users in list order and skips any already in m_O365CompltedUsersList, so a
        /// resumed run does not read a finished mailbox twice. A user joins that list after a
        /// failed connection or after a full read, but only while no stop was requested, so a user
        /// cut short by a stop is visited again on the next run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void IterateO365UserList()
        {
            #region
            try
            {
                if (m_O365UserList != null && m_O365UserList.Count > 0)
                {
                    bool isConnect;
                    
                    foreach (string o365User in m_O365UserList)
                    {
                        try
                        {
                            // Resetting the code per user means the value left after the loop
                            // reflects only the last user visited. Clearing m_UserName keeps a
                            // failure before connecting from showing the previous user's name.
                            LastErrorCode = ErrorCode_Messages.DEFAULT_INITIAL;
                            m_UserName = null;
                            // A lost network ends the whole loop instead of skipping one user;
                            // Scan's finally block turns this flag into NETWORK_ERROR.
                            if (!CheckInternetConnection())
                            {
                                m_isNetConnection_notavailable = true;
                                break;
                            }
                            if (m_IsStop)
                                break;
                            if (m_O365CompltedUsersList.Contains(o365User))
                                continue;
                            m_UserName = o365User;
                            isConnect = ConnectToO365UserMailbox(o365User);

                            // A failed connection is reported at once under this user's name, and
                            // the loop then moves on to the next user.
                            if (!isConnect)
                            {
                                LastErrorCode = ErrorCode_Messages.CONNECTION_ERROR;
                                ////Event to investigator- Mailbox Completion
                                ClsMailboxCompletion objmailcompete = new ClsMailboxCompletion();
                                objmailcompete.UserName = o365User;
                           
                                objmailcompete.ErrorCode = (int)LastErrorCode;
                                if (mailboxCompletionHandler != null)
                                    mailboxCompletionHandler(objmailcompete);
                                // The Contains test cannot be false here because the earlier check
                                // already skipped listed users; only the stop condition decides
                                // whether this user is recorded.
                                if (!m_O365CompltedUsersList.Contains(o365User) && !m_IsStop)
                                    m_O365CompltedUsersList.Add(o365User);

                            }
                            else if (isConnect && m_objExchangeService != null)
                            {

                                // On a restart the counters from the earlier run are kept, so
                                // counting carries on. Otherwise each user starts from zero, and
                                // in demo mode the completion flags are cleared so the demo limits
                                // apply per user.
                                if (!m_isRestart)
                                {
                                    if (m_IsDemo)
                                    {///reset demo boolean values.
                                        m_IsCalCompelte = false;
                                        m_IsContactComplete = false;
                                        m_IsMailComplete = false;
                                        m_IsTaskComplete = false;
                                        m_IsAllDemoLimitCompleted = false;
                                    }
                                    #region Global Declaration for New User Reset
                                    m_MailCount = 0;
                                    m_CalCount = 0;
                                    m_ContactCount = 0;
                                    m_TaskCount = 0;
                                    #endregion
                                }
                                ReadUserMailboxData(o365User);
                                // A user counts as done only when reading returned without a stop
                                // request.
                                if (!m_IsStop)
                                    m_O365CompltedUsersList.Add(o365User);
                            }
                        }
                        catch (Exception exForeach)
                        {
                            // Any exception for one user is only logged, and the loop continues
                            // with the next user.
                            ExceptionLogger.logError("Class-> " + m_ClassName + "-> IterateO365UserList() ::Foreach " + "", exForeach);
                            ExceptionLogger.logError("Stack Trace :: " + exForeach.StackTrace);
                        }
                    }

                    // After a run that was not stopped, any code other than the five listed is
                    // folded back to DEFAULT_INITIAL, which Scan then reports as SUCCESS. For
                    // example, a last user ending with SUCCESS leads to SUCCESS, while one ending
                    // with CONNECTION_ERROR keeps that code.
                    if (!m_IsStop && LastErrorCode != ErrorCode_Messages.STOP && LastErrorCode != ErrorCode_Messages.GENERAL_ERROR && LastErrorCode != ErrorCode_Messages.NETWORK_ERROR && LastErrorCode != ErrorCode_Messages.CONNECTION_ERROR && LastErrorCode != ErrorCode_Messages.DEFAULT_INITIAL)
                        LastErrorCode = ErrorCode_Messages.DEFAULT_INITIAL;
                }
            }
            catch (Exception exIterateO365UserList)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "-> IterateO365UserList() :: ", exIterateO365UserList);
                ExceptionLogger.logError("Stack Trace :: " + exIterateO365UserList.StackTrace);
            }
            #endregion
        }

        ////Synchronous
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool InternetConnection()
        {
            // The network counts as available when a DNS lookup of a fixed public host succeeds;
            // any exception, including a failed lookup, gives false. Only name resolution is
            // tested, not a connection to Exchange.
            try
            {
                Dns.GetHostEntry("www.google.com");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Wraps InternetConnection so any exception is logged and reported as no connection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool CheckInternetConnection()
        {
            #region
            bool isConnected = false;
            try
            {
                if (InternetConnection())
                {
                    isConnected = true;
                }
            }
            catch (Exception exCheckInternetConnection)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "-> CheckInternetConnection() :: ", exCheckInternetConnection);
            }
            return isConnected;
            #endregion
        }

        /// <summary>
        /// Reuses one Office365Engine for all users. A connection counts only when Authenticate
        /// returns a service and the engine recorded no failed username. Every attempt uses the
        /// Exchange2013 version and the current impersonation flag, and exceptions give false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ConnectToO365UserMailbox(string p_O365User)
        {
            bool isConnect = false;
            try
            {
                if (m_ObjOffice365Engine == null)
                {
                    m_ObjOffice365Engine = new Office365Engine();                   
                }
                // Clearing this first keeps a failure recorded for an earlier user from being read
                // as this user's failure.
                m_ObjOffice365Engine.m_failedUsername = null;
                if (m_objExchangeService != null)
                {
                    // Dropping the old service means that if Authenticate throws, the field stays
                    // null, and IterateO365UserList's null check then keeps the previous user's
                    // service from being used.
                    m_objExchangeService = null;
                }
                
                m_objExchangeService = m_ObjOffice365Engine.Authenticate(p_O365User, m_AdminUser, m_AdminPass, Office365Engine.ExchangeServerVersion.Exchange2013, m_isImpersonation);
                if (m_objExchangeService != null && m_ObjOffice365Engine.m_failedUsername==null)
                    isConnect = true;
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "-> ConnectToO365UserMailbox() :: ", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace);
            }
            return isConnect;
        }
        #region IReader Members
        /// <summary>
        /// Runs one scan and returns true only if sign-in succeeded and no stop was requested. The
        /// finally block sets the final LastErrorCode and releases a waiting StopProcess.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IReader.Scan(ScanParams p_objScanParams)
        {
            bool isSuccess = false;
            ExceptionLogger.logError("----In Scan");
            try
            {
                // While this is true, StopProcess keeps waiting; the finally block clears it on
                // every exit path.
                m_IsScanning = true;
                    #region
                    // The cast needs the caller to pass a DownloadParams; any other type throws
                    // and is caught by the handler below.
                    m_downloadParams = (DownloadParams)p_objScanParams;
                    // Get/Set desired item selection specifications.
                    m_Calendar = p_objScanParams.m_ObjScanObjectList.bCkhCalendar;
                    m_Contacts = p_objScanParams.m_ObjScanObjectList.bCkhContact;
                    m_Mails = p_objScanParams.m_ObjScanObjectList.bCkhMail;
                    m_Tasks = p_objScanParams.m_ObjScanObjectList.bCkhTask;
                    // In demo mode the mail limit comes from Maildemolimit and the general item
                    // limit from Contactdemolimit. This overwrites any value set earlier through
                    // SetDemoDownloadCount.
                    if (m_IsDemo)
                    {
                        m_DemoMailCount = m_downloadParams.demolimit.Maildemolimit;
                        m_DemoItemCount = m_downloadParams.demolimit.Contactdemolimit;
                    }
                    if (!m_isImpersonation)
                    {///Individual Office 365 Mailbox Scan 
                        // The folder list is replaced only when it is non-empty. A null or empty
                        // list keeps any earlier m_IncludeFolders while the include flag is still
                        // set.
                        if (m_downloadParams.IsIncludeFolders)
                        {
                            if (m_downloadParams.IncludeFoldrList != null && m_downloadParams.IncludeFoldrList.Count > 0)
                                m_IncludeFolders = m_downloadParams.IncludeFoldrList;
                            m_IsIncludeFolders = m_downloadParams.IsIncludeFolders;
                        }
                        isSuccess = AuthenticateUser();

                        // Setting this makes the m_strSrcFilePath property return the admin
                        // account for the rest of the scan.
                        m_UserName = m_AdminUser;
                        if (isSuccess && m_objExchangeService != null)
                        {
                            ReadUserMailboxData(m_AdminUser);
                        }
                        else
                        {
                            // A failed sign-in is sorted into a lost network or a refused
                            // connection; only the latter sets CONNECTION_ERROR here.
                            if (!CheckInternetConnection())
                            {
                                m_isNetConnection_notavailable = true;
                            }
                            else
                            {
                                LastErrorCode = ErrorCode_Messages.CONNECTION_ERROR;
                            }
                        }

                    }
                    else
                    {////Global Administator : Scan for all new Office 365 Mailboxes
                    // The folder filter is set up once here and applies to every user the loop
                    // reads.
                    if (m_downloadParams.IsIncludeFolders)
                    {
                        if (m_downloadParams.IncludeFoldrList != null && m_downloadParams.IncludeFoldrList.Count > 0)
                            m_IncludeFolders = m_downloadParams.IncludeFoldrList;
                        m_IsIncludeFolders = m_downloadParams.IsIncludeFolders;
                    }

                    // Here sign-in only checks the admin credentials; each user then gets its own
                    // connection. isSuccess stays true even when some users fail to connect.
                    isSuccess = AuthenticateUser();
                        if (isSuccess)
                        {
                            IterateO365UserList();
                        }
                        else
                        {
                            if (!CheckInternetConnection())
                            {
                                m_isNetConnection_notavailable = true;
                            }
                            else
                            {
                                LastErrorCode = ErrorCode_Messages.CONNECTION_ERROR;
                            }
                        }
                    }
                    #endregion
            }
            catch (Exception exScan)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "-> IterateOfficeFolder() :: ", exScan);
                ExceptionLogger.logError("Stack Trace :: " + exScan.StackTrace);
            }
            finally
            {
                // On a stop the result is forced to false. The event is set to release
                // StopProcess, the 2-second pause gives its wait time to wake, and Reset puts the
                // event back to unsignalled.
                if (m_IsStop)
                {
                    ExceptionLogger.logError("----Scan Log 1");
                    Thread.Sleep(5000);
                    ExceptionLogger.logError("----Scan Log 2");
                    isSuccess = false;
                    ExceptionLogger.logError("----Scan Log 3");
                    ExceptionLogger.logError("----Scan Log 4");
                    StopingEvent.Set();
                    Thread.Sleep(2000);
                    ExceptionLogger.logError("----Scan Log 5");
                    StopingEvent.Reset();
                    ExceptionLogger.logError("----Scan Log 6");
                }
                else
                {
                    // A lost network outranks m_ConnectionError. A code still at DEFAULT_INITIAL
                    // becomes SUCCESS, and any other code is kept.
                    if (m_isNetConnection_notavailable)
                    {
                        isSuccess = false;
                        LastErrorCode = ErrorCode_Messages.NETWORK_ERROR;
                    }
                    else
                        if (m_ConnectionError)
                        {
                            LastErrorCode = ErrorCode_Messages.GENERAL_ERROR;
                        }
                        else if (LastErrorCode == ErrorCode_Messages.DEFAULT_INITIAL)///just to be safe
                            LastErrorCode = ErrorCode_Messages.SUCCESS;
                }

                // Raised for the administrator's own failed sign-in only. A CONNECTION_ERROR
                // left by the last user in the list was already reported under that user.
                if (LastErrorCode == ErrorCode_Messages.CONNECTION_ERROR && !isSuccess)
                {
                    ////Event to investigator- Mailbox Completion
                    ClsMailboxCompletion objmailcompete = new ClsMailboxCompletion();
                    objmailcompete.UserName =m_AdminUser;

                    objmailcompete.ErrorCode = (int)LastErrorCode;
                    if (mailboxCompletionHandler != null)
                        mailboxCompletionHandler(objmailcompete);
                }
                // Clearing this last also ends StopProcess's loop if it missed the event signal.
                m_IsScanning = false;
            }
            ExceptionLogger.logError("----out Scan");
            return isSuccess;
        }

        /// <summary>
        /// Forwards the interface call to the class's own Serialize method with the same path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IReader.Serialize(String p_strSerialiseFilePath)
        {
            return Serialize(p_strSerialiseFilePath);
        }

        /// <summary>
        /// Only the first call while no stop is pending does any work; later calls return at once.
        /// Every call returns true, whether or not the wait ended normally.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IReader.StopProcess()
        {
            try
            {
                // The flag is never cleared in this code, so once set, a second call skips the
                // wait entirely.
                if (!m_IsStop)
                {
                    // The event is made before the flag is set, so a scan that sees the flag
                    // always finds this event to signal.
                    StopingEvent = new ManualResetEvent(false);
                    ExceptionLogger.logError("----StopProcess Log 1");
                    m_IsStop = true;
                    ExceptionLogger.logError("----StopProcess Log 2");
                    // Blocks the caller until the finally block of Scan or Resume signals this
                    // event, and no longer once no scan runs, as none is left to signal it.
                    while (m_IsScanning && !StopingEvent.WaitOne(500))
                    {
                    }
                    ExceptionLogger.logError("----StopProcess Log 3");
                }
            }
            catch (Exception exIreaderStopProcess)
            {
                ExceptionLogger.logError("----StopProcess () :: ", exIreaderStopProcess);
            }
            return true;
        }
        /// <summary>
        /// Maps the interface's property names onto the class's own fields.
        /// </summary>
        Guid IReader.m_ReaderGuid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_GUID; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_GUID = value; }
        }
        String IReader.m_strDestFolderPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_DestinationTempPath; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_DestinationTempPath = value; }
        }
        /// <summary>
        /// The source path is the current mailbox user, which Scan and IterateO365UserList
        /// overwrite during a run.
        /// </summary>
        String IReader.m_strSrcFilePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_UserName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_UserName = value; }
        }


        /// <summary>
        /// Each event accessor adds or removes handlers on a private delegate field. That field is
        /// null while nothing is subscribed, so callers must check it before invoking, as the
        /// completion event is checked above.
        /// </summary>
        public event FolderItemsCompletion eFolderItemsCompletion
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add { folderItemsCompletion += value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove { folderItemsCompletion -= value; }
        }

        
        public event AttachmentFound eGetAttachment
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add { attachmentFoundHandler += value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove { attachmentFoundHandler -= value; }
        }

        public event FolderFound eGetFolder
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add { folderFoundHandler += value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove { folderFoundHandler -= value; }
        }

        public event MailFound eGetMail
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add { mailFoundHandler += value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove { mailFoundHandler -= value; }
        }

        public event MailboxFound eGetMailbox
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add { mailboxFoundHandler += value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove { mailboxFoundHandler -= value; }
        }

       
        public event UpdatePercentage eGetPercentage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add { updatePercentageHandler += value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove { updatePercentageHandler -= value; }
        }


        public event TaskFound eTaskFound
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add { taskFoundNotifier += value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove { taskFoundNotifier -= value; }
        }

        public event ItemDownloadError eventItemDownloadError
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add { itemDownloadErrorHandler += value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove { itemDownloadErrorHandler -= value; }
        }
        /// <summary>
        /// Sets the general demo item limit; Scan overwrites it from its parameters in demo mode,
        /// so only a call made after Scan starts has lasting effect.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetDemoDownloadCount(int p_Count)
        {
            m_DemoItemCount = p_Count;
        }

        public event CalendarEntry eveCalendarEntry
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add { calendarEntryHandler += value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove { calendarEntryHandler -= value; }
        }

        public event ContactEntry eveContactEntry
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add { contactEntryHandler += value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove { contactEntryHandler -= value; }
        }

        public event Documentdownload eveDocumentdownload
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add { documentDownloadHandler += value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove { documentDownloadHandler -= value; }
        }

        /// <summary>
        /// Subscribers are told through this delegate field when the network fails.
        /// </summary>
        public event NetworkFailure eveNetworkFailure
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add { networkFailureHandler += value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove { networkFailureHandler -= value; }
        }
        

        /// <summary>
        /// Lets subscribers receive error codes through the setLastErrorCode field.
        /// </summary>
        public event SetLastErrorCode eveSetLastErrorCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add { setLastErrorCodeHandler += value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove { setLastErrorCodeHandler -= value; }
        }
        #endregion
    }
}
