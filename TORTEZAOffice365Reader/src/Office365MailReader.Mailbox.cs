/*
 * Reads an Office 365 mailbox through EWS and reports what it finds through events.
 * ReadUserMailboxData caches the mailbox in m_UserList, binds the root folder, counts folders
 * once, registers the root folder entry and hands off to Getsubfolders. It raises the mailbox
 * completion event on every exit path. Mail and calendar callbacks stop forwarding items once the
 * demo counters reach their limits, and saveattachment writes attachment content to a uniquely
 * named temp file. Resume clears m_IsStop and re-runs the walk with m_isRestart set. m_UserList,
 * m_IsStop, the counters and LastErrorCode are shared across all these methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Runtime.CompilerServices;
using TORTEZA.SysMessagingItems;
using TORTEZA.MailExaminerCommon;
using TORTEZA.Reader;
using TORTEZA.Reader.Reader2;
using TORTEZA.Reader.Reader2.ICloudReader;

namespace TORTEZA.Office365Reader
{
    internal partial class Office365MailReader : ICloudReader
    {
        #region  "Reader2.ICloudReader Members"

        /// <summary>
        /// Saves one attachment under tmppath, reads its bytes into attachment.AsArray, returns the
        /// path through AttchmentPath and passes the entry to _eventUpdateAttachmentEntry. Every
        /// exception is logged and swallowed, so if the failure comes before the path is assigned,
        /// AttchmentPath keeps the caller's value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void saveattachment(string attachmentName, string tmppath, Microsoft.Exchange.WebServices.Data.FileAttachment objFileAttach, AttachmentID objAttachID, Attachment attachment, string p_username, ref string AttchmentPath)
        {
            string _strAttachmentID = null;
            AttachmentEntry objAttachmentEntry = new AttachmentEntry();

            try
            {

                string ext = System.IO.Path.GetExtension(attachmentName);
                // Only the extension of the original name is kept. For example, "report.pdf" is
                // stored as "<new guid>.pdf", so two attachments with the same name never share a
                // file.
                string attachmentFileName = Guid.NewGuid().ToString() + ext;

                if (!System.IO.Directory.Exists(tmppath))
                {
                    System.IO.Directory.CreateDirectory(tmppath);
                }

                // From here on tmppath holds the full file path rather than the directory. The
                // backslash separator assumes Windows-style paths.
                tmppath = tmppath + "\\" + attachmentFileName;

                // On a collision, "_n" is appended to the name from the previous try, not to the
                // original name. For example, with x.pdf taken the next try is x_1.pdf; if that
                // also exists, the next is x_1_2.pdf, because the base name now comes from x_1.
                if (System.IO.File.Exists(tmppath))
                {

                    string uniqueName = tmppath;
                    int fileNameCnt = 1;

                    while (System.IO.File.Exists(uniqueName))
                    {
                        string preFileName = System.IO.Path.GetFileNameWithoutExtension(uniqueName);
                        preFileName = preFileName + "_" + fileNameCnt;
                        string prefilepath = uniqueName.Substring(0, uniqueName.LastIndexOf('\\'));

                        uniqueName = prefilepath + "\\" + preFileName + ext;
                        fileNameCnt++;

                    }

                    tmppath = uniqueName;
                }


                // EWS FileAttachment.Load(path) downloads the content and writes it to this file.
                objFileAttach.Load(tmppath);

                // Bytes are read back only if the file is there; otherwise AsArray keeps whatever
                // it held before.
                if (System.IO.File.Exists(tmppath))
                {
                    attachment.AsArray = System.IO.File.ReadAllBytes(tmppath);
                }

                // The ID from objAttachID is the key under which the entry, holding both the path
                // and the attachment, is passed on.
                _strAttachmentID = objAttachID.GetUniqueID();
                objAttachmentEntry.Attachment_Path = tmppath;
                AttchmentPath = tmppath;
                objAttachmentEntry.attachment = attachment;
                this._eventUpdateAttachmentEntry(_strAttachmentID, objAttachmentEntry);
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->saveattachment() :: ", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
            }
            finally
            {
                objAttachmentEntry = null;
            }



        }


        /// <summary>
        /// Forwards a calendar item to the entry handler and then the found handler. In demo mode,
        /// once m_CalCount reaches m_DemoItemCount, it sets m_IsCalCompelte and drops the item. For
        /// example, with a limit of 10, items 1 to 10 are forwarded and the 11th only sets the
        /// flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void f_objDownloadMail_eveCalendarFound(AppointmentItem Appointment)
        {
            try
            {
                Object objCalendarItem = new Object();
                objCalendarItem = Appointment;
                if (m_IsDemo && m_CalCount >= m_DemoItemCount)
                {
                    this.m_IsCalCompelte = true;
                    return;
                }

                // The count goes up before the handlers run, so an item whose handler throws still
                // counts toward the demo limit.
                this.m_CalCount++;

                // The entry handler gets the subject and m_UserName along with the item. The found
                // handler gets the same object reference.
                if (this.calendarEntryHandler != null)
                    this.calendarEntryHandler(objCalendarItem, Appointment.Subject, m_UserName);
                if (this.calendarFoundHandler != null)
                    this.calendarFoundHandler(objCalendarItem);

            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->_eventUpdateAttachmentEntry()::  ", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
            }
        }

        /// <summary>
        /// Forwards a copy of the mail. Handlers receive the clone in obj, while the caller's
        /// instance is disposed in the finally block on every path, including the demo-limit return
        /// and exceptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void f_objDownloadMail_eGetMail(Mail p_obj)
        {
            Mail obj = null;

            try
            {
                // The clone is made before the demo check, so items over the limit are still
                // cloned and then discarded.
                obj = new Mail();
                obj.Clone(p_obj);

                //========[ This only for Demo Version ]=========================
                if (m_IsDemo && m_MailCount >= m_DemoMailCount)
                    return;
                //===============================================================


                this.m_MailCount++;

                if (this.mailFoundHandler != null)
                    this.mailFoundHandler(obj);

            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->f_objDownloadMail_eGetMail()::  ", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
            }
            finally
            {
                // A failure while disposing is ignored so that cleanup never raises into the
                // caller.
                try
                {
                    p_obj.Dispose();
                }
                catch
                {
                }
                p_obj = null;
                obj = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _eventUpdateAttachmentEntry(string p_AttacmentID, AttachmentEntry p_AttachmentEntry)
        {
            try
            {
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->_eventUpdateAttachmentEntry()::  ", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
            }
            finally
            {
                p_AttacmentID = null;
                p_AttachmentEntry = null;
            }
        }

        /// <summary>
        /// Records the result of one item. On success the message ID is added to m_CompletedList
        /// under a lock, which serialises concurrent callers. On failure LastErrorCode changes only
        /// when m_ConnectionError is already set; other failures leave it untouched. A null ID
        /// throws on ToString and is logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _eventO365ItemStatus(bool status, string strEmailMSGID)
        {
            try
            {

                if (status == true)
                {
                    lock (m_CompletedList)
                    {
                        m_CompletedList.Add(strEmailMSGID.ToString());
                    }

                }
                else
                {
                    if (m_ConnectionError)
                    {
                        LastErrorCode = ErrorCode_Messages.Error_INCOMPLETE_MAILBOX_DOWNLOAD;
                    }
                }


            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->_eventO365ItemStatus()::  ", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
            }
        }

        /// <summary>
        /// Entry point for one user's mailbox. It reads the parallelism setting, resolves or
        /// creates the cached MailBoxrEntry, checks connectivity, binds the root folder, registers
        /// it, then walks subfolders through Getsubfolders unless m_IsStop is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadUserMailboxData(string p_O365UserID)
        {
            ExceptionLogger.logError("In ReadUserMailboxData", null);

            Microsoft.Exchange.WebServices.Data.Folder objRootFolder = null;

            string strParentFolderID = null;
            string strFolderName = null;
            string strFolderPath = null;
            MailBoxrEntry objMailBoxrEntry = null;
            FolderEntry objFolderEntry = null;

            try
            {

                try
                {
                    // MaxDegreeOfParallelism is raised to 2 if it is 1 or lower, and falls back to
                    // 20 if it is missing or not numeric, since both cases throw here. For
                    // example, "1" gives 2, "8" gives 8 and an absent key gives 20.
                    m_MaxThreadCount = Convert.ToInt32(ConfigurationManager.AppSettings["MaxDegreeOfParallelism"].ToString());

                    if (m_MaxThreadCount <= 1)
                    {
                        m_MaxThreadCount = 2;
                    }
                }
                catch
                {
                    m_MaxThreadCount = 20;
                }

                if (m_UserList != null)
                {
                    ExceptionLogger.logError("User List count is ::" + m_UserList.Count.ToString(), null);
                }

                if (m_objExchangeService != null)
                {

                    // A user already in m_UserList reuses its stored mailbox and raises no
                    // mailbox-found event. A new user goes through GenerateReaderAndMailboxId, and
                    // m_objMailbox is announced and then cached under p_O365UserID. As a result,
                    // repeat calls such as a Resume report each mailbox only once.
                    if (m_UserList.ContainsKey(p_O365UserID))
                    {
                        m_objMailbox = m_UserList[p_O365UserID].mailbox;
                    }
                    else
                    {
                        GenerateReaderAndMailboxId(p_O365UserID);

                        if (this.mailboxFoundHandler != null)
                            this.mailboxFoundHandler(m_objMailbox);

                        objMailBoxrEntry = new MailBoxrEntry();
                        objMailBoxrEntry.mailbox = m_objMailbox;
                        m_UserList.Add(p_O365UserID, objMailBoxrEntry);
                    }

                    // Without connectivity the method sets the flag and returns. The finally block
                    // still raises the completion event.
                    if (!CheckInternetConnection())
                    {
                        m_isNetConnection_notavailable = true;
                        return;
                    }

                    // MsgFolderRoot is tried first, and a ServiceVersionException falls back to
                    // the Root folder. Any other bind failure leaves objRootFolder null, so the
                    // folder walk below is skipped; a connection-loss exception also sets
                    // m_ConnectionError and returns.
                    try
                    {
                        if (!m_IsStop)
                            objRootFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(m_objExchangeService, Microsoft.Exchange.WebServices.Data.WellKnownFolderName.MsgFolderRoot);
                    }
                    catch (Microsoft.Exchange.WebServices.Data.ServiceVersionException)
                    {
                        try
                        {
                            if (!m_IsStop)
                                objRootFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(m_objExchangeService, Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Root);
                        }
                        catch (Exception ex)
                        {
                            ExceptionLogger.logError("Class-> " + m_ClassName + "->ReadUserMailboxData::======ServiceVersionException=====:: ", ex);
                            ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
                            if (IsConnectionDisconnectedExcpetion(ex))
                            {
                                m_ConnectionError = true;
                                return;
                            }
                        }
                    }
                    catch (Microsoft.Exchange.WebServices.Data.ServiceRemoteException ex)
                    {
                        ExceptionLogger.logError("Class-> " + m_ClassName + "->ReadUserMailboxData:: ServiceRemoteException ::", ex);
                        ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
                        // The remote error is recognised only by matching this exact message text.
                        // Any other remote error is logged without changing LastErrorCode.
                        if (ex.Message.Contains("The SMTP address has no mailbox associated with it."))
                        {
                            LastErrorCode = ErrorCode_Messages.Error_Invalid_ExchangeServer_MailboxUserName;
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionLogger.logError("Class-> " + m_ClassName + "->ReadUserMailboxData::  ", ex);
                        ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
                        if (IsConnectionDisconnectedExcpetion(ex))
                        {
                            m_ConnectionError = true;
                            return;
                        }
                    }

                    TORTEZA.SysMessagingItems.FolderID objFolderId = null;

                    // The root is processed only when it has child folders, so an empty mailbox
                    // produces no folder events.
                    if (objRootFolder != null && objRootFolder.ChildFolderCount > 0)
                    {
                        // Folders are counted only on the first, non-restart pass. The increment
                        // afterwards adds the root itself to the total, which also keeps later
                        // calls from counting again.
                        if (!m_isRestart && m_Foldercount == 0)
                        {
                            this.getFolderCount(objRootFolder);
                            m_Foldercount++;
                        }
                        try
                        {
                            // FolderList is found through m_UserList keyed by
                            // m_objMailbox.m_strMailboxName, while entries above are added under
                            // p_O365UserID. The lookup therefore needs these two strings to match;
                            // otherwise KeyNotFoundException is caught below.
                            if (m_UserList[m_objMailbox.m_strMailboxName].FolderList.ContainsKey(objRootFolder.Id.ToString()) == false)
                            {
                                string strReaderID = this.m_GUID.ToString();
                                string MailboxID = m_objMailbox.m_objMailboxID.m_strMailboxID;
                                Guid FolderGUID = Guid.NewGuid();
                                // The folder ID combines the reader GUID, the mailbox ID and a
                                // fresh GUID, so each newly registered folder gets a new ID.
                                objFolderId = new TORTEZA.SysMessagingItems.FolderID(strReaderID, MailboxID, FolderGUID.ToString());

                                strParentFolderID = m_objMailbox.m_objMailboxID.m_strMailboxID;
                                strFolderName = objRootFolder.DisplayName;
                                // For a mailbox "m" with root "R", the path is \\m\R\, a UNC-style
                                // prefix followed by the display name and a trailing backslash.
                                strFolderPath = "\\\\" + m_objMailbox.m_strMailboxName + "\\" + objRootFolder.DisplayName + "\\";

                                if (objFolderId != null && !string.IsNullOrEmpty(strParentFolderID) && !string.IsNullOrEmpty(strFolderName))
                                {
                                    TORTEZA.SysMessagingItems.Folder FolderObj = new TORTEZA.SysMessagingItems.Folder(objFolderId, this.m_AdminUser, strParentFolderID, strFolderName);
                                    FolderObj.m_folderPath = strFolderPath;

                                    objFolderEntry = new FolderEntry();
                                    objFolderEntry.Folder_id = objRootFolder.Id.ToString();
                                    objFolderEntry.FolderPath = strFolderPath;
                                    objFolderEntry.Folder_ID = objFolderId;

                                    // The key is checked again before Add so that an entry already
                                    // present does not make Add throw.
                                    if (m_UserList[m_objMailbox.m_strMailboxName].FolderList.ContainsKey(objRootFolder.Id.ToString()) == false)
                                    {
                                        m_UserList[m_objMailbox.m_strMailboxName].FolderList.Add(objRootFolder.Id.ToString(), objFolderEntry);
                                    }

                                    if (this.folderFoundHandler != null)
                                        this.folderFoundHandler(FolderObj);
                                }
                            }
                            else
                            {
                                // On a repeat pass the stored Folder_ID is reused and no
                                // folder-found event is raised, so subfolders keep the same parent
                                // ID they had on the first pass.
                                strFolderName = objRootFolder.DisplayName;
                                objFolderId = m_UserList[m_objMailbox.m_strMailboxName].FolderList[objRootFolder.Id.ToString()].Folder_ID;
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionLogger.logError("Class-> " + m_ClassName + "-> ReadUserMailboxData() :: FolderEvent:: ", ex);
                            ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
                        }

                        // Getsubfolders receives the EWS ID of the root, the bound folder, its
                        // display name and the ID string of the registered folder as parent.
                        if (!m_IsStop)
                            Getsubfolders(objRootFolder.Id.ToString(), objRootFolder, strFolderName, objFolderId.m_strFolderID);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "-> ReadUserMailboxData() :: ", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
            }
            finally
            {
                ExceptionLogger.logError("Out ReadUserMailboxData", null);

                // This runs after normal completion, early returns and caught errors alike,
                // reporting the user ID with the hash code of LastErrorCode.
                ClsMailboxCompletion objMailboxCompletion = new ClsMailboxCompletion();
                objMailboxCompletion.UserName = p_O365UserID;
                objMailboxCompletion.ErrorCode = LastErrorCode.GetHashCode();

                if (this.mailboxCompletionHandler != null)
                    this.mailboxCompletionHandler(objMailboxCompletion);
            }
        }

        /// <summary>
        /// Recursively adds to m_Foldercount every folder whose FolderClass is non-empty and not in
        /// the excluded list. Excluded or classless folders are not counted, but their children are
        /// still searched. For example, an IPF.Note folder with two IPF.Note children adds 3; a
        /// classless folder with one IPF.Note child adds 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getFolderCount(Microsoft.Exchange.WebServices.Data.Folder f_ParentFolder)
        {

            try
            {
                //Set the folderview
                Microsoft.Exchange.WebServices.Data.FolderView objView = new Microsoft.Exchange.WebServices.Data.FolderView(int.MaxValue);

                if (m_IsStop)
                {
                    return;
                }

                Microsoft.Exchange.WebServices.Data.FindFoldersResults objSubFolders = f_ParentFolder.FindFolders(objView);


                foreach (Microsoft.Exchange.WebServices.Data.Folder objSubfolder in objSubFolders)
                {
                    try
                    {
                        if (objSubfolder.FolderClass != "IPF.Configuration" && objSubfolder.FolderClass != "IPF.Journal" && objSubfolder.FolderClass != "IPF.Files" && objSubfolder.FolderClass != "IPF.StickyNote" && objSubfolder.FolderClass != "IPF.Contact.MOC.ImContactList" && objSubfolder.FolderClass != "IPF.Contact.GalContacts" && objSubfolder.FolderClass != "IPF.Contact.RecipientCache" && objSubfolder.FolderClass != "IPF.Contact.MOC.QuickContacts" && objSubfolder.FolderClass != "" && objSubfolder.FolderClass != null)
                        {

                            // The break ends only this level's loop. Outer levels stop at their
                            // next counted folder or at the check before their next query.
                            if (m_IsStop)
                            {
                                break;
                            }
                            m_Foldercount++;
                            //Folder has subfolders then count them too
                            if (objSubfolder.ChildFolderCount > 0)
                            {
                                getFolderCount(objSubfolder);
                            }

                        }
                        else if (objSubfolder.ChildFolderCount > 0)
                        {
                            getFolderCount(objSubfolder);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Clears m_IsStop and authenticates again. With a user list it iterates every user;
        /// otherwise it reads the admin mailbox. Both paths set m_isRestart so that
        /// ReadUserMailboxData skips the folder count. If authentication fails without a user list,
        /// the invalid mailbox user error is set. The return value is m_IsStop, which is true only
        /// if a stop was requested while the run was going on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Resume()
        {
            m_IsStop = false;
            try
            {
                bool bSucceeded = AuthenticateUser();
                if (bSucceeded == true && m_O365UserList != null && m_O365UserList.Count > 0)
                {
                    m_isRestart = true;
                    IterateO365UserList();
                }
                else
                {
                    m_isRestart = true;
                    if (bSucceeded == true && m_objExchangeService != null)
                    {
                        ReadUserMailboxData(m_AdminUser);
                    }
                    else
                    {
                        LastErrorCode = ErrorCode_Messages.Error_Invalid_ExchangeServer_MailboxUserName;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "-> Resume() :: ", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
            }

            return m_IsStop;

        }

        /// <summary>
        /// Each public event adds or removes subscribers on a private delegate field. The raising
        /// methods check that field for null before invoking it, so an event without subscribers is
        /// skipped.
        /// </summary>
        public event TORTEZA.Reader.Reader2.ICloudReader.DocumentFailure eventDocumentFailure
        {
            add { documentFailureHandler += value; }
            remove { documentFailureHandler -= value; }
        }

        public event TORTEZA.Reader.Reader2.ICloudReader.DocumentFound eventDocumentFound
        {
            add { documentFoundHandler += value; }
            remove { documentFoundHandler -= value; }
        }

        public event TORTEZA.Reader.Reader2.ICloudReader.MailboxCompletion eventMailboxCompletion
        {
            add { mailboxCompletionHandler += value; }
            remove { mailboxCompletionHandler -= value; }
        }

        public event TORTEZA.Reader.Reader2.CalendarFound eventCalendarFound
        {
            add { calendarFoundHandler += value; }
            remove { calendarFoundHandler -= value; }
        }

        public event TORTEZA.Reader.Reader2.ContactFound eventContactFound
        {
            add { contactFoundHandler += value; }
            remove { contactFoundHandler -= value; }
        }

        public event TORTEZA.Reader.Reader2.DistributionListFound eventDistListFound
        {
            add { distributionListFoundHandler += value; }
            remove { distributionListFoundHandler -= value; }
        }

        public event TORTEZA.Reader.Reader2.JournalFound eventJournalFound
        {
            add { journalFoundHandler += value; }
            remove { journalFoundHandler -= value; }
        }
        #endregion
    }
}
