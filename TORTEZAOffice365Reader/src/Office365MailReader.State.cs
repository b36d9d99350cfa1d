/*
 * Saves the reader's download state to a binary file and restores it, reports the last outcome as
 * a code and message, resumes a download, and returns cached attachments. Serialize writes a fixed
 * sequence of fields and DeSerialize reads them back in exactly that order, so the two must always
 * change together. Resume authenticates again, sets m_isRestart and continues either over the
 * saved user list or over the admin's mailbox. It then turns the shared flags m_IsStop,
 * m_isNetConnection_notavailable and m_ConnectionError into LastErrorCode, which GetLastErrorCode
 * translates into text. Reset clears those flags between runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using TORTEZA.Reader.Reader2;
using TORTEZA.Reader.Reader2.ICloudReader;
using TORTEZA.Reader;
using TORTEZA.MailExaminerCommon;
using TORTEZA.SysMessagingItems;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;

using Microsoft.Exchange.WebServices.Data;
using System.IO;
using System.Collections;

namespace TORTEZA.Office365Reader
{
    partial class Office365MailReader : TORTEZA.Reader.Reader2.ICloudReader.ICloudReader, TORTEZA.Reader.Reader2.IReader2, IReader
    {
        #region Events

        /// <summary>
        /// Occurs when a Note is found while processing.
        /// </summary>
        public event NoteFound eventNoteFound
        {
            // Subscribers are kept in the noteFoundHandler delegate field; add and remove only
            // combine or detach delegates with += and -= and take no lock.
            add
            {
                noteFoundHandler += value;
            }
            remove
            {
                noteFoundHandler -= value;
            }
        }

        /// <summary>
        /// Occurs when a Task is found while processing.
        /// </summary>
        public event TaskFound eventTaskFound
        {
            // Same pattern as eventNoteFound, backed by the taskFoundHandler field.
            add
            {
                taskFoundHandler += value;
            }
            remove
            {
                taskFoundHandler -= value;
            }
        }

        #endregion

        #region Deserialization
        /// <summary>
        /// Restores the state written by Serialize, reading one object per field in the order
        /// Serialize wrote them. It returns false for an empty or missing path and for any read or
        /// cast error. In that case the fields read before the failure keep their new values, so
        /// state can be partly restored. The stream is closed in finally on every path.
        /// </summary>
        public bool DeSerialize(string p_strDeSerialiseFilePath)
        {
            FileStream fileStream = null;

            try
            {
                ExceptionLogger.logError("----In DeSerialize ", null);
                BinaryFormatter formatter = null;

                if (string.IsNullOrEmpty(p_strDeSerialiseFilePath))
                {
                    return false;
                }

                if (!File.Exists(p_strDeSerialiseFilePath))
                {
                    return false;
                }

                fileStream = File.Open(p_strDeSerialiseFilePath, FileMode.Open);

                if (fileStream != null)
                {
                    formatter = new BinaryFormatter();
                    // Each cast must match the exact runtime type Serialize wrote at this
                    // position. For example, m_Foldercount is unboxed as float, so a double stored
                    // there would throw InvalidCastException and the whole restore would return
                    // false.
                    m_GUID = (Guid)formatter.Deserialize(fileStream);
                    // Null strings were written as "", so they come back as empty strings rather
                    // than null.
                    m_AdminUser = (string)formatter.Deserialize(fileStream);
                    // The password was saved protected for the current user (DPAPI).
                    m_AdminPass = Encoding.UTF8.GetString(ProtectedData.Unprotect((byte[])formatter.Deserialize(fileStream), null, DataProtectionScope.CurrentUser));
                    m_UserName = (string)formatter.Deserialize(fileStream);
                    m_isImpersonation = (bool)formatter.Deserialize(fileStream);
                    m_CurrentFolderPath = (string)formatter.Deserialize(fileStream);
                    // When the mailbox was null, Serialize wrote "" in its slot; the as cast turns
                    // that string back into null, so a null mailbox round-trips as null. The same
                    // holds for m_downloadParams on the next line.
                    m_objMailbox = formatter.Deserialize(fileStream) as TORTEZA.SysMessagingItems.Mailbox;
                    m_downloadParams = formatter.Deserialize(fileStream) as DownloadParams;
                    m_O365UserList = (List<string>)formatter.Deserialize(fileStream);
                    m_Foldercount = (float)formatter.Deserialize(fileStream);
                    m_FolderID = (string)formatter.Deserialize(fileStream);
                    m_FolderCompltedCNT = (float)formatter.Deserialize(fileStream);
                    m_DestinationTempPath = (string)formatter.Deserialize(fileStream);
                    m_SysMsgFolderID = (FolderID)formatter.Deserialize(fileStream);
                    m_UserList = (Dictionary<string, MailBoxrEntry>)formatter.Deserialize(fileStream);
                    m_ItemIdList_To_Resume = (Dictionary<string, List<string>>)formatter.Deserialize(fileStream);
                    m_Calendar = (bool)formatter.Deserialize(fileStream);
                    m_Contacts = (bool)formatter.Deserialize(fileStream);
                    m_Mails = (bool)formatter.Deserialize(fileStream);
                    // This is the last value in the stream; any new field must be written last in
                    // Serialize and read after this line.
                    m_O365CompltedUsersList = (List<string>)formatter.Deserialize(fileStream);                    
                }

                return true;
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError(ex.Message, ex);
                return false;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }
        #endregion

        /// <summary>
        /// Writes the resume state field by field after deleting any existing file. Null strings
        /// are written as "", and a null Mailbox or DownloadParams is also written as "". Null
        /// lists, dictionaries and m_SysMsgFolderID are first replaced in the field itself by new
        /// empty instances, so calling Serialize also changes in-memory state from null to empty.
        /// Returns false on an empty path or a write error.
        /// </summary>
        public bool Serialize(string p_strSerialiseFilePath)
        {
            ExceptionLogger.logError("----In Serialize", null);
            try
            {                
                string FunctionName = "Serialize";                
                Stream fileStream = null;                

                BinaryFormatter formatter = null;

                try
                {
                    formatter = new BinaryFormatter();

                    if (string.IsNullOrEmpty(p_strSerialiseFilePath))
                    {
                        ExceptionLogger.logError(m_ClassName + "::Serilize Path Is NULL", null);

                        return false;
                    }

                    if (File.Exists(p_strSerialiseFilePath))
                    {
                        File.Delete(p_strSerialiseFilePath);
                    }

                    fileStream = File.Open(p_strSerialiseFilePath, FileMode.Create);

                    // The GUID goes first and DeSerialize reads it first. Adding, removing or
                    // reordering any write here makes files saved earlier unreadable by
                    // DeSerialize.
                    formatter.Serialize(fileStream, m_GUID);

                    if (!string.IsNullOrEmpty(m_AdminUser))
                    {
                        formatter.Serialize(fileStream, m_AdminUser);
                    }
                    else
                    {
                        formatter.Serialize(fileStream, "");
                    }

                    if (!string.IsNullOrEmpty(m_AdminPass))
                    {
                        // The password goes to disk protected for the current user (DPAPI), not in clear.
                        formatter.Serialize(fileStream, ProtectedData.Protect(Encoding.UTF8.GetBytes(m_AdminPass), null, DataProtectionScope.CurrentUser));
                    }
                    else
                    {
                        // With no password, an empty array is still protected and written, so a
                        // byte[] always sits at this position for DeSerialize to unprotect.
                        formatter.Serialize(fileStream, ProtectedData.Protect(new byte[0], null, DataProtectionScope.CurrentUser));
                    }

                    if (!string.IsNullOrEmpty(m_UserName))
                    {
                        formatter.Serialize(fileStream, m_UserName);
                    }
                    else
                    {
                        formatter.Serialize(fileStream, "");
                    }

                    formatter.Serialize(fileStream, m_isImpersonation);

                    if (!string.IsNullOrEmpty(m_CurrentFolderPath))
                    {
                        formatter.Serialize(fileStream, m_CurrentFolderPath);
                    }
                    else
                    {
                        formatter.Serialize(fileStream, "");
                    }
                    
                    if (m_objMailbox != null)
                    {
                        formatter.Serialize(fileStream, m_objMailbox);
                    }
                    else
                    {
                        // Writing "" keeps this field's slot in the stream so the following fields
                        // stay aligned; DeSerialize's as cast maps it back to null.
                        formatter.Serialize(fileStream, "");
                    }

                    if (m_downloadParams != null)
                    {
                        formatter.Serialize(fileStream, m_downloadParams);
                    }                
                    else
                    {
                        formatter.Serialize(fileStream, "");
                    }
                
                    if (m_O365UserList != null)
                    {
                        formatter.Serialize(fileStream, m_O365UserList);
                    }
                    else
                    {
                        // For example, with m_O365UserList null, the field becomes an empty list
                        // and that list is written, so a later DeSerialize restores Count 0 and
                        // Resume then falls back to the single-mailbox path.
                        m_O365UserList = new List<string>();
                        formatter.Serialize(fileStream, m_O365UserList);
                    }

                    // m_Foldercount and m_FolderCompltedCNT are written as boxed float and must be
                    // read back as float.
                    formatter.Serialize(fileStream, m_Foldercount);

                    if (!string.IsNullOrEmpty(m_FolderID))
                    {
                        formatter.Serialize(fileStream, m_FolderID);
                    }
                    else
                    {
                        formatter.Serialize(fileStream, "");
                    }


                    formatter.Serialize(fileStream, m_FolderCompltedCNT);

                    if (!string.IsNullOrEmpty(m_DestinationTempPath))
                    {
                        formatter.Serialize(fileStream, m_DestinationTempPath);
                    }
                    else
                    {
                        formatter.Serialize(fileStream, "");
                    }

                    if (m_SysMsgFolderID != null)
                    {
                        formatter.Serialize(fileStream, m_SysMsgFolderID);
                    }
                    else
                    {
                        // A null folder ID is replaced by a default FolderID, so DeSerialize's
                        // direct cast never meets a string here.
                        m_SysMsgFolderID = new FolderID();
                        formatter.Serialize(fileStream, m_SysMsgFolderID);
                    }

                    if (m_UserList != null)
                    {
                        formatter.Serialize(fileStream, m_UserList);
                    }
                    else
                    {
                        m_UserList = new Dictionary<string, MailBoxrEntry>();
                        formatter.Serialize(fileStream, m_UserList);
                    }

                    // resume variables serilize
                    if (m_ItemIdList_To_Resume != null)
                    {
                        formatter.Serialize(fileStream, m_ItemIdList_To_Resume);
                    }
                    else
                    {
                        m_ItemIdList_To_Resume = new Dictionary<string, List<string>>();
                        formatter.Serialize(fileStream, m_ItemIdList_To_Resume);
                    }

                    formatter.Serialize(fileStream, m_Calendar);

                    formatter.Serialize(fileStream, m_Contacts);

                    formatter.Serialize(fileStream, m_Mails);

                    if (m_O365CompltedUsersList != null)
                    {
                        formatter.Serialize(fileStream, m_O365CompltedUsersList);
                    }
                    else
                    {
                        m_O365CompltedUsersList = new List<string>();
                        formatter.Serialize(fileStream, m_O365CompltedUsersList);
                    }
                    
                    return true;
                }
                catch (Exception ex)
                {
                    ExceptionLogger.logError(m_ClassName + "::" + FunctionName, ex);
                    return false;
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }

                    // This log runs on every exit, including the early false return for an empty
                    // path, because finally runs after that return.
                    ExceptionLogger.logError(m_ClassName + "Serialize()::Out Serialize Method.", null);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region purely Virtual Function of ICloudReader

        /// <summary>
        /// Translates LastErrorCode into a message and its integer value. NO_ERROR is reported with
        /// the text " Unknown error.". Any value not listed leaves ErrorMsg null and returns 0.
        /// </summary>
        int TORTEZA.Reader.Reader2.ICloudReader.ICloudReader.GetLastErrorCode(out string ErrorMsg)
        {
            ErrorMsg = null;
            int intErrorCode = 0;

            try
            {
                switch (LastErrorCode)
                {
                    case ErrorCode_Messages.DOWNLOAD_COMPLETE:
                        ErrorMsg = " Download completed successfully.";
                        intErrorCode = (int)ErrorCode_Messages.DOWNLOAD_COMPLETE;
                        break;
                    case ErrorCode_Messages.INVALID_CREDENTIALS:
                        ErrorMsg = " Incorrect password or Username entered. Please try again.";
                        intErrorCode = (int)ErrorCode_Messages.INVALID_CREDENTIALS;
                        break;
                    case ErrorCode_Messages.CONNECTION_DISCONNECTED:
                        ErrorMsg = " Server connection disconnected.";
                        intErrorCode = (int)ErrorCode_Messages.CONNECTION_DISCONNECTED;
                        break;
                    case ErrorCode_Messages.NETWORK_UNAVAIL:
                        ErrorMsg = " Network not available.";
                        intErrorCode = (int)ErrorCode_Messages.NETWORK_UNAVAIL;
                        break;
                    case ErrorCode_Messages.STOP_PROCESS_REQUESTED:
                        ErrorMsg = " Downloading stopped forcefully.";
                        intErrorCode = (int)ErrorCode_Messages.STOP_PROCESS_REQUESTED;
                        break;
                    case ErrorCode_Messages.NO_ERROR:
                        ErrorMsg = " Unknown error.";
                        intErrorCode = (int)ErrorCode_Messages.NO_ERROR;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "-> GetLastErrorCode() :: ", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
            }

            return intErrorCode;
        }
        #endregion

        /// <summary>
        /// Function Name:  Resume
        /// Description: This function authenticates again and continues downloading from the saved state.
        /// </summary>
        /// <returns></returns>
        bool TORTEZA.Reader.Reader2.ICloudReader.ICloudReader.Resume()
        {
            // Resume clears only m_IsStop and LastErrorCode. Network and connection flags left
            // over from an earlier run stay set unless IReader.Reset is called first, and the
            // finally block would then report that old status.
            m_IsStop = false;
            m_IsScanning = true;
            bool boolIsSucess = false;

            try
            {
                ExceptionLogger.logError("----In Resume ", null);

                LastErrorCode = ErrorCode_Messages.NO_ERROR;

                // In a restarted process, the fields used from here on, such as m_O365UserList and
                // m_AdminUser, are the values DeSerialize restored.
                boolIsSucess = AuthenticateUser();

                // A non-empty saved user list means the download continues across those users.
                // Otherwise only one mailbox is read, the one named by m_AdminUser.
                if (boolIsSucess == true && (m_O365UserList != null && m_O365UserList.Count > 0))
                {
                    m_isRestart = true;
                    IterateO365UserList();
                }
                else
                {
                    m_isRestart = true;

                    // Reading the mailbox needs both a successful authentication and an existing
                    // m_objExchangeService. If authentication succeeded but the service is null,
                    // control goes to the failure branch below.
                    if (boolIsSucess == true && m_objExchangeService != null)
                    {
                        ReadUserMailboxData(m_AdminUser);
                    }
                    else
                    {
                        // On failure, the internet check decides the cause. No connection sets a
                        // flag that finally turns into NETWORK_UNAVAIL; otherwise the failure is
                        // reported as INVALID_CREDENTIALS.
                        if (CheckInternetConnection() == false)
                        {
                            m_isNetConnection_notavailable = true;
                        }
                        else
                        {
                            LastErrorCode = ErrorCode_Messages.INVALID_CREDENTIALS;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "-> Resume() :: ", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
            }
            finally
            {
                // The finally block picks the status in this order: a stop request, then no
                // network, then a connection error. Only a run that left LastErrorCode at NO_ERROR
                // is marked DOWNLOAD_COMPLETE, so INVALID_CREDENTIALS or a code set during the
                // download is kept.
                if (m_IsStop == true)
                {
                    ExceptionLogger.logError("----Resume Log 1", null);
                    // This branch waits 5 s, holds StopingEvent set for 2 s and then resets it, so
                    // a thread waiting on it has that window to see the signal. Resume returns
                    // false here.
                    Thread.Sleep(5000);
                    ExceptionLogger.logError("----Resume Log 2", null);
                    boolIsSucess = false;
                    ExceptionLogger.logError("----Resume Log 3", null);
                    StopingEvent.Set();
                    ExceptionLogger.logError("----Resume Log 4", null);
                    Thread.Sleep(2000);
                    StopingEvent.Reset();
                    ExceptionLogger.logError("----Resume Log 5", null);
                }
                else if (m_isNetConnection_notavailable == true)
                {
                    // Only the stop and no-network branches force false. A connection error keeps
                    // whatever AuthenticateUser returned.
                    boolIsSucess = false;
                    LastErrorCode = ErrorCode_Messages.NETWORK_UNAVAIL;
                }
                else if (m_ConnectionError == true)
                {
                    LastErrorCode = ErrorCode_Messages.CONNECTION_DISCONNECTED;
                }
                else if (LastErrorCode == ErrorCode_Messages.NO_ERROR)
                {
                    LastErrorCode = ErrorCode_Messages.DOWNLOAD_COMPLETE;
                }
                // This flag is cleared on every exit, including after an exception was caught and
                // logged above.
                m_IsScanning = false;
            }

            ExceptionLogger.logError("----Out Resume ", null);

            return boolIsSucess;
        }

        #region interface functions
        bool IReader.DeSerialize(string p_strDeSerialiseFilePath)
        {
            return this.DeSerialize(p_strDeSerialiseFilePath);
        }

        /// <summary>
        /// Looks up the cached entry by the string from GetUniqueID and returns null when the ID is
        /// not cached. If the entry has a stored path to an existing file, the bytes are loaded
        /// into AsArray on the cached Attachment object itself, so later lookups see them too. A
        /// missing file is logged and the attachment is returned without the bytes. Exceptions are
        /// logged and whatever was assigned so far is returned.
        /// </summary>
        TORTEZA.SysMessagingItems.Attachment IReader.GetAttachment(AttachmentID p_objAttachmentID)
        {
            TORTEZA.SysMessagingItems.Attachment attachment = null;
            string strAttachmentID;
            AttachmentEntry objAttachmentEntry = null;

            try
            {
                strAttachmentID = p_objAttachmentID.GetUniqueID();
                if (m_Attachmnets != null && m_Attachmnets.Count > 0 && m_Attachmnets.ContainsKey(strAttachmentID))
                {
                    try
                    {
                        objAttachmentEntry = m_Attachmnets[strAttachmentID];
                        attachment = objAttachmentEntry.attachment;
                        if (!string.IsNullOrEmpty(objAttachmentEntry.Attachment_Path))
                        {
                            if (File.Exists(objAttachmentEntry.Attachment_Path))
                            {
                                // ReadAllBytes loads the whole file into memory at once; a failure
                                // here is caught by the inner handler and the attachment is
                                // returned without its bytes.
                                attachment.AsArray = File.ReadAllBytes(objAttachmentEntry.Attachment_Path);
                            }
                            else
                            {
                                ExceptionLogger.logError("Class-> " + m_ClassName + "-> GetAttachment() :: Attachment not found " + objAttachmentEntry.Attachment_Path, null);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        ExceptionLogger.logError("Class-> " + m_ClassName + "-> GetAttachment() :: ", ex);
                        ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
                    }
                }
                else
                {
                    ExceptionLogger.logError("Class-> " + m_ClassName + "-> GetAttachment() :: Attachment list is empty.", null);                
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "-> GetAttachment() :: ", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
            }

            return attachment;            

        }

        Guid IReader.GetReaderGuid()
        {
            // After DeSerialize, this returns the GUID restored from the file rather than one set
            // at construction.
            return m_GUID;
        }

        /// <summary>
        /// Clears the stop request, the error code and the network and connection flags, so the
        /// next Resume's finally block starts from a clean status. The download state saved by
        /// Serialize is left as it is.
        /// </summary>
        void IReader.Reset()
        {
            m_IsStop = false;
            LastErrorCode = ErrorCode_Messages.NO_ERROR;
            m_isNetConnection_notavailable = false;
            m_ConnectionError = false;
        }
        #endregion
    }
}
