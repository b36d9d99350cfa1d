/*
 * Uploads folders and message items into an Exchange mailbox through EWS, running each item upload
 * on a thread-pool worker with a capped number in flight. AddFolder creates the folder chain for a
 * backslash path through Office365Engine and caches each FolderId by path. ThreadPoolCallBack
 * resolves an item's folder from that cache, so a folder must be added before its items. Items the
 * engine fails to save are written, with their file bytes, to this instance's .dat file, and the
 * engine is marked paused. Resume reads that file back: each record has its file restored and goes
 * through AddItem again, and completion is raised once the count of reread items handled equals
 * the count the engine reports.
 */
using TORTEZA.Writer;
using TORTEZA.SysFile;
using TORTEZA.SysMessagingItems;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using System.Collections;
using System.Net.NetworkInformation;
using TORTEZA.Writer.IMailboxWriter;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using System.Configuration;
using System.Net;


namespace Office365EWSWriter
{
    public class Office365EWSWriter : ImailBoxWriter2
    {
        //Globals
        public static Logger.ExceptionLogger m_objLogFile = new Logger.ExceptionLogger("");
        public ExchangeService m_objExhangeService;
        public Office365Engine m_objOffice365Engine;
        /// <summary>
        /// Made once per instance; it becomes the ReaderID of every ItemInfo reported and is
        /// returned by GetWriterID.
        /// </summary>
        internal Guid m_writerGUID;
        /// <summary>
        /// Keys are built by AddFolder as one backslash followed by "\name" for each level.
        /// GetFolderID looks up an item's m_folderPath verbatim, so an item resolves only when that
        /// string equals one of these keys.
        /// </summary>
        private Dictionary<string, FolderId> m_objFolderColl;
        /// <summary>
        /// Set by every finishing worker. AutoResetEvent releases a single waiter per Set, and a
        /// Set with no waiter stays signalled until the next WaitOne.
        /// </summary>
        private AutoResetEvent m_objResetEvent;
        /// <summary>
        /// Number of queued or running workers; it is only changed through Interlocked.
        /// </summary>
        private int m_intThreadCount;
        /// <summary>
        /// Alternates between 0 and 1 on each queued item, choosing which m_objArrParams entry
        /// supplies the ExchangeService for that item.
        /// </summary>
        private int m_intNextSlot;
         #region writer events

        public new event UserAuthentication eve_UserAuthentication;
        public new event ExportCompleted OnExportCompleted;

        #endregion

         /// <summary>
         /// Only the ExchangeService of each of the two entries is read when items are queued;
         /// entry 0's service is also the one AddFolder uses.
         /// </summary>
         public ThreadParams[] m_objArrParams;

        /// <summary>
        /// Failed items of this instance are saved to and reread from this file.
        /// </summary>
        private string SerializeobjPath;
        Queue m_objQueue = new Queue();
        private bool m_IsPaused;
        /// <summary>
        /// Holds the result of the most recent save of a failed item; DeSerialize rereads only when
        /// it is true.
        /// </summary>
        private bool m_isItemSerialised;
        /// <summary>
        /// Target count for completion: copied from the engine when rereading starts and compared
        /// with m_noOfExpoertedSerItem by the workers.
        /// </summary>
        private int m_noOfSerItem;
        private int m_noOfExpoertedSerItem;
        private List<string[]> m_SkippedMailList = new List<string[]>();
        /// <summary>
        /// Default used when the configured value cannot be read.
        /// </summary>
        private int m_MaxThreadCount = 3;

        public Office365EWSWriter()
        {
            m_objFolderColl = new Dictionary<string, FolderId>();
            m_objArrParams = new ThreadParams[2];
            try
            {
                // A failure to create the folder is ignored; the .dat path below is built either
                // way.
                if (!Directory.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "SerializedObjects" + "\\"))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "SerializedObjects" + "\\");
                }
            }
            catch (Exception ex)
            {
            }
            // A new GUID per construction gives each writer instance a file of its own.
            SerializeobjPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "SerializedObjects" + "\\" + Guid.NewGuid().ToString() + ".dat";
            this.m_writerGUID = Guid.NewGuid();
            m_objOffice365Engine = new Office365Engine();
            this.m_objResetEvent = new AutoResetEvent(false);
            this.m_objResetEvent.Reset();
            try
            {
                // Example: "1" or "0" becomes 2, "8" becomes 5, "4" stays 4; a missing key throws
                // on ToString and leaves 3. Because AddItem blocks once its increment reaches this
                // value, at most one less than it runs at once: 3 allows 2 workers, the range 2–5
                // allows 1–4.
                this.m_MaxThreadCount = Convert.ToInt32(ConfigurationManager.AppSettings["MaxThreadCount"].ToString());
                if (this.m_MaxThreadCount <= 1)
                {
                    this.m_MaxThreadCount = 2;
                }
                if (this.m_MaxThreadCount > 5)
                {
                    this.m_MaxThreadCount = 5;
                }
            }
            catch (Exception ex)
            {
                this.m_MaxThreadCount = 3;    
            }
        }

        /// <summary>
        /// Returns what the engine reports for stopping, or false if that call throws.
        /// </summary>
        public bool StopMailboxWriter()
        {
            bool isRetVal = false;
            try
            {
                isRetVal = m_objOffice365Engine.StopExportProcess();

            }
            catch (Exception ex)
            {

            }
            return isRetVal;
        }
        
              
        public Object GetSkippedMailList()
        {
            return m_SkippedMailList;
        }
        /// <summary>
        /// DeSerialize catches its own exceptions, so the true returned here does not mean any
        /// items were reread.
        /// </summary>
        public bool Resume()
        {
            string strMethodName = "Serialize";
            try
            {
                this.DeSerialize(SerializeobjPath);
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("Office365EWSWriter", strMethodName, ex);
                return false;
            }
        }

        /// <summary>
        /// Writes nothing and returns false; failed items are saved through the engine inside
        /// ThreadPoolCallBack instead.
        /// </summary>
        public bool Serialize(string SerializeobjPath)
        {
            return false;
        }
        /// <summary>
        /// When no failed item was saved, there is nothing to reread and completion is raised at
        /// once on the caller's thread.
        /// </summary>
        public bool DeSerialize(string SerializeobjPath)
        {
            string strMethodName = "DeSerialize";
            bool isRetVal = false;
            try
            {
                if (m_isItemSerialised)
                {
                    // The handler is attached before loading, so each item read back goes through
                    // ExportSerializdsItem and then AddItem again. It is detached first, so a later
                    // Resume does not attach it twice.
                    m_objOffice365Engine.eve_ExportDeserialisedObj -= new Office365Engine.ExportDeserialisedObj(ExportSerializdsItem);
                    m_objOffice365Engine.eve_ExportDeserialisedObj += new Office365Engine.ExportDeserialisedObj(ExportSerializdsItem);
                    // Taken before rereading starts, since reread items reach the workers'
                    // completion check against this count.
                    m_noOfSerItem = m_objOffice365Engine.m_noOfSerItem;
                    isRetVal = m_objOffice365Engine.DeSerializeObjects(SerializeobjPath);
                }
                else
                {
                    RaiseExportCompleted();
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("Office365EWSWriter", strMethodName, ex);
            }
            return isRetVal;
        }


        /// <summary>
        /// Handles one record read back from the .dat file. Nothing is done once the engine reports
        /// the export stopped. Otherwise the item's temporary file is recreated at its stored path
        /// from the saved bytes, and the item is queued again.
        /// </summary>
        private void ExportSerializdsItem(SerializeParams p_objSerializeParams)
        {
            FileStream oFileStream = null;
            try
            {
                if (!this.m_objOffice365Engine.isExportStopped)
                {
                    TORTEZA.SysMessagingItems.GenericMessageItem objGenericMessageItem = p_objSerializeParams.GenericMessageItem;
                    TORTEZA.SysMessagingItems.Folder objFolder = p_objSerializeParams.SysFolderObj;
                    string strItemType;
                    try
                    {
                        // Item kinds are matched on the upper-cased full type name. Only Mail and
                        // AppointmentItem have a file written back, and only when their record
                        // holds its bytes; other items are requeued without one.
                        strItemType = objGenericMessageItem.GetType().ToString().ToUpperInvariant();
                        switch (strItemType)
                        {
                            case "TORTEZA.SYSMESSAGINGITEMS.MAIL":
                                if (p_objSerializeParams.TempEmlBytes != null)
                                    oFileStream = new FileStream(((Mail)objGenericMessageItem).m_strEMLFilePath, FileMode.Create, FileAccess.Write);
                                break;
                            case "TORTEZA.SYSMESSAGINGITEMS.APPOINTMENTITEM":
                                if (p_objSerializeParams.TempEmlBytes != null)
                                    oFileStream = new FileStream(((AppointmentItem)objGenericMessageItem).ICSPath, FileMode.Create, FileAccess.Write);
                                break;
                            case "TORTEZA.SYSMESSAGINGITEMS.CONTACTITEM":
                                break;
                            case "TORTEZA.SYSMESSAGINGITEMS.TASKITEM":
                                break;
                            case "TORTEZA.SYSMESSAGINGITEMS.JOURNALITEM":
                                break;
                            case "TORTEZA.SYSMESSAGINGITEMS.DISTLISTITEM":
                                break;
                            case "TORTEZA.SYSMESSAGINGITEMS.NOTEITEM":
                                break;

                            default:
                                break;
                        }
                        if (oFileStream != null)
                        {
                            // Create mode truncates any existing file at that path before the
                            // saved bytes are written.
                            oFileStream.Write(p_objSerializeParams.TempEmlBytes, 0, p_objSerializeParams.TempEmlBytes.Length);
                            oFileStream.Close();

                        }
                    }
                    catch (Exception ex)
                    {
                        m_objLogFile.LogError("Office365EWSWriter", "-> ExportSerializdsItem: ", ex);
                        // A write that failed left the file open; it is closed here.
                        if (oFileStream != null)
                            oFileStream.Close();
                    }
                    CreateParams objCreateParams = new CreateParams();
                    objCreateParams.objGenericMsgItem = objGenericMessageItem;
                    // AddItem may block here until a worker frees a slot, holding up the engine
                    // while it raises the next record.
                    AddItem(objFolder,objCreateParams);                    
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("Office365EWSWriter", "-> ExportSerializdsItem: ", ex);
            }
        }

        /// <summary>
        /// Makes up to three attempts. Each attempt splits the path again and walks it from the
        /// top, reusing cached ids and creating missing levels, and levels made in a failed attempt
        /// stay cached, so a retry resumes after them. The result is true only when this call
        /// created at least one folder: an empty path returns false at once, and a path whose
        /// levels are all cached already also ends false after three passes.
        /// </summary>
        public bool AddFolder(TORTEZA.SysMessagingItems.Folder p_objFolder)
        {
            string methodName = "AddFolder";
            bool result = false;
            Microsoft.Exchange.WebServices.Data.Folder folder = null;
            char[] delimitter = { '\\' };
            string[] strFolderNames = null;
            Microsoft.Exchange.WebServices.Data.FolderId objFolderId = null;
            int iCount;
            try
            {
                if (string.IsNullOrEmpty(p_objFolder.m_folderPath))
                {
                    return result;
                }
                for (iCount = 1; iCount <= 3; iCount++)
                {
                    try
                    {
                        if (result == true)
                            break;
                        strFolderNames = p_objFolder.m_folderPath.Split(delimitter, StringSplitOptions.RemoveEmptyEntries);
                        string strPath = "\\";
                        objFolderId = null;
                        foreach (string strFolderName in strFolderNames)
                        {
                            // Example: for "Inbox\Sub" the loop builds keys of two backslashes
                            // then "Inbox", and then that key plus "\Sub".
                            strPath += "\\" + strFolderName;
                            if (m_objFolderColl.ContainsKey(strPath))
                            {
                                objFolderId = m_objFolderColl[strPath];
                            }
                            else
                            {
                                // The first missing level is created without a parent id; deeper
                                // levels go under the id of the level above.
                                if (objFolderId == null)
                                    folder = m_objOffice365Engine.AddFolder(strFolderName, p_objFolder.m_FolderType.ToString(), m_objArrParams[0].f_objExchangeService);
                                else
                                    folder = m_objOffice365Engine.AddFolder(objFolderId, strFolderName, p_objFolder.m_FolderType.ToString(), m_objArrParams[0].f_objExchangeService);
                                objFolderId = folder.Id;
                                // Workers read the cache at the same time (GetFolderID).
                                lock (m_objFolderColl)
                                {
                                    m_objFolderColl.Add(strPath, folder.Id);
                                }
                            }
                        }
                        if (folder != null)
                            result = true;
                    }
                    catch (ServerBusyException serException)
                    {
                        result = false;
                        m_objLogFile.LogError("Office365EWSWriter", methodName, serException);
                        // A busy server makes the attempt wait three minutes before the next try.
                        Thread.Sleep(3*60*1000);            
                    }
                    catch (Exception ex)
                    {
                        result = false;
                        // Only when a DNS lookup succeeds is the error logged, and only the three
                        // listed connection messages wait a minute; any other error retries at
                        // once.
                        if (InternetConnection())
                        {
                            m_objLogFile.LogError("Office365EWSWriter", methodName, ": " + ex.Message + " : " + iCount);
                            if (ex.Message.Contains("The underlying connection was closed") || ex.Message.Contains("Unable to read data from the transport connection") || ex.Message.Contains("The mailbox database is temporarily unavailable"))
                            {
                                System.Threading.Thread.Sleep(60000);
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("Office365EWSWriter", methodName, ex);
            }
            return result;
        }

        public bool AddFolderItems(TORTEZA.SysMessagingItems.Folder p_objFolder, CreateParams[] p_objParams)
        {
            return false;
        }
        public bool AddFolderItems(TORTEZA.SysMessagingItems.Folder p_objFolder, TORTEZA.SysMessagingItems.GenericMessageItem[] p_objItems)
        {
            return false;
        }
        /// <summary>
        /// Always returns true; a null folder or null params drops the item without queuing it. The
        /// call blocks while the in-flight limit is reached.
        /// </summary>
        public bool AddItem(TORTEZA.SysMessagingItems.Folder p_objFolder, CreateParams p_objParams)
        {
            string strMethodName = "AddItem";
            bool isRetVal = true;
            try
            {
                if (p_objFolder != null && p_objParams != null)
                {

                    // Each call raises the in-flight count. Once the count reaches
                    // m_MaxThreadCount, the caller takes its count back and blocks until a worker
                    // signals in its finally block, then tries again: a signal left by a worker
                    // that finished while no caller waited lets one wait pass at once.
                    while (Interlocked.Increment(ref this.m_intThreadCount) >= this.m_MaxThreadCount)
                    {
                        Interlocked.Decrement(ref this.m_intThreadCount);
                        this.m_objResetEvent.WaitOne();
                    }
                    // The lock keeps the slot fill and the flag toggle together. Each worker is
                    // handed its own copy of the slot, so a later item cannot replace the fields
                    // an earlier worker is still reading.
                    lock (this)
                    {
                        // Example: the first item takes entry 0's service, the second entry 1's,
                        // the third entry 0's again.
                        if (m_intNextSlot == 0)
                        {
                            m_objArrParams[0].f_Folder = p_objFolder;
                            m_objArrParams[0].f_objCreateParams = p_objParams;
                            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPoolCallBack), new ThreadParams { f_objExchangeService = m_objArrParams[0].f_objExchangeService, f_Folder = p_objFolder, f_objCreateParams = p_objParams });
                            m_intNextSlot = 1;
                        }
                        else
                        {
                            m_objArrParams[1].f_Folder = p_objFolder;
                            m_objArrParams[1].f_objCreateParams = p_objParams;
                            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPoolCallBack), new ThreadParams { f_objExchangeService = m_objArrParams[1].f_objExchangeService, f_Folder = p_objFolder, f_objCreateParams = p_objParams });
                            m_intNextSlot = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("Office365EWSWriter", strMethodName, ex);
            }
            return isRetVal;
        }

        /// <summary>
        /// Runs one item on a pool thread. The item's folder is looked up in the cache; a path not
        /// cached gives a null id, the upload is skipped, and the item takes the failure path like
        /// an item the engine did not save.
        /// </summary>
        private void ThreadPoolCallBack(object p_objThreadParams)
        {
            string strMethodName = "ThreadPoolCallBack";
            ThreadParams objThreadPrm = (ThreadParams)p_objThreadParams;
            bool isSaved = false;
            try
            {
                FolderId objFolderID = GetFolderID(objThreadPrm.f_Folder.m_folderPath);
                if (this.m_objOffice365Engine.m_CurrentFolderID == null)
                {
                    // Only the first resolved folder is recorded on the engine; later workers
                    // leave it as it is.
                    this.m_objOffice365Engine.m_CurrentFolderID = objFolderID;
                }
                ItemInfo pInfo = new ItemInfo();
                pInfo.ReaderID = m_writerGUID.ToString();
                TORTEZA.SysMessagingItems.GenericMessageItem objGenericMessageItem = objThreadPrm.f_objCreateParams.objGenericMsgItem;
                if (objFolderID != null)
                {
                    isSaved = this.m_objOffice365Engine.addItem(objFolderID, objGenericMessageItem, ref pInfo, objThreadPrm.f_objExchangeService);
                    // While the engine is in reread mode, every item counts here whether or not it
                    // saved, so failed items also move the completion check forward.
                    if (m_objOffice365Engine.m_isItemDeSerialised == true)
                    {
                        Interlocked.Increment(ref m_noOfExpoertedSerItem);
                    }
                }


                if (isSaved)
                {
                    RaiseOnExportSuccess(pInfo);
                    //if status is true then check weather deserialized export is complete or not
                    if (m_objOffice365Engine.m_isItemDeSerialised == true && m_noOfExpoertedSerItem == m_noOfSerItem)
                    {
                        RaiseExportCompleted();
                    }


                }
                else
                {
                    // Failure path: the folder and item are packed for saving, with the item's
                    // file bytes where the item kind has a file.
                    SerializeParams objSerializeParams = new SerializeParams();
                    objSerializeParams.SysFolderObj = objThreadPrm.f_Folder;
                    objSerializeParams.GenericMessageItem = objGenericMessageItem;
                    objSerializeParams.TempEmlBytes = null;
                    string strItemType = objGenericMessageItem.GetType().ToString().ToUpperInvariant();
                    switch (strItemType)
                    {
                        case "TORTEZA.SYSMESSAGINGITEMS.MAIL":
                            // The file bytes are kept in the saved record, and the temporary file
                            // is then deleted. A file that is gone or cannot be read is logged and
                            // leaves the bytes null; the mail is saved all the same, and a file
                            // that could not be read stays.
                            try
                            {
                                objSerializeParams.TempEmlBytes = System.IO.File.ReadAllBytes(((Mail)objGenericMessageItem).m_strEMLFilePath);
                                if (File.Exists(((Mail)objGenericMessageItem).m_strEMLFilePath))
                                    File.Delete(((Mail)objGenericMessageItem).m_strEMLFilePath);
                            }
                            catch (Exception ex)
                            {
                                m_objLogFile.LogError("Office365EWSWriter", strMethodName, ex);
                            }
                            break;
                        case "TORTEZA.SYSMESSAGINGITEMS.APPOINTMENTITEM":
                            // An appointment whose file is missing keeps null bytes, and no delete
                            // is attempted.
                            objSerializeParams.TempEmlBytes = File.Exists(((AppointmentItem)objGenericMessageItem).ICSPath) ? System.IO.File.ReadAllBytes(((AppointmentItem)objGenericMessageItem).ICSPath) : null;
                            if (File.Exists(((AppointmentItem)objGenericMessageItem).ICSPath))
                                File.Delete(((AppointmentItem)objGenericMessageItem).ICSPath);
                            break;
                        case "TORTEZA.SYSMESSAGINGITEMS.CONTACTITEM":
                            break;
                        case "TORTEZA.SYSMESSAGINGITEMS.TASKITEM":
                            break;
                        case "TORTEZA.SYSMESSAGINGITEMS.JOURNALITEM":
                            break;
                        case "TORTEZA.SYSMESSAGINGITEMS.DISTLISTITEM":
                            break;
                        case "TORTEZA.SYSMESSAGINGITEMS.NOTEITEM":
                            break;

                        default:
                            break;
                    }
                    // Saving runs under the lock, so workers failing at the same time append to
                    // the .dat file one at a time.
                    lock (this)
                    {
                        //to serialise error items
                        m_isItemSerialised = m_objOffice365Engine.SeriliazeFailedObject(SerializeobjPath, objSerializeParams);
                        // Every failure marks the engine paused.
                        m_objOffice365Engine.m_IsPaused = true;
                        // Failure is reported to the host only when saving fails; a saved item
                        // waits for Resume instead.
                        if (!m_isItemSerialised)
                            RaiseOnExportFailure(pInfo);
                    }
                    if (m_objOffice365Engine.m_isItemDeSerialised == true && m_noOfExpoertedSerItem == m_noOfSerItem)
                    {
                        RaiseExportCompleted();
                    }
                }

            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("Office365EWSWriter", strMethodName, ex);
            }

            finally
            {
                // The finally frees the slot and wakes one blocked AddItem even when the upload
                // threw, so callers are not left waiting.
                Interlocked.Decrement(ref this.m_intThreadCount);
                this.m_objResetEvent.Set();
                objThreadPrm.IsProcessing = false;
                System.GC.Collect();
            }

        }

        /// <summary>
        /// Resolving a fixed public host name serves as the reachability test; any exception counts
        /// as no connection.
        /// </summary>
        private bool InternetConnection()
        {
            try
            {
                System.Net.Dns.GetHostEntry("www.google.com");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when the path is not cached or the lookup throws.
        /// </summary>
        internal FolderId GetFolderID(string p_folderPath)
        {
            string strMethodName = "GetFolderID";
            Microsoft.Exchange.WebServices.Data.FolderId objFolderId = null;
            try
            {
                // The lock keeps this read apart from AddFolder's writes on the caller thread.
                lock (m_objFolderColl)
                {
                    if (m_objFolderColl.ContainsKey(p_folderPath))
                    {
                        objFolderId = m_objFolderColl[p_folderPath];
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("Office365EWSWriter", strMethodName, ex);
            }
            return objFolderId;
        }

        public bool DiskFullContinue
        {
            get;
            set;
        }

        public Guid GetWriterID()
        {
            return this.m_writerGUID;
        }

        public event ExportDriveFull OnExportDriveFull;
        public event ExportFailure OnExportFailure;
        public event ExportSuccess OnExportSuccess;

        public void RaiseOnExportDriveFull()
        {
        }

        /// <summary>
        /// Runs on whichever thread calls it, usually a worker; with no subscriber nothing happens.
        /// </summary>
        public void RaiseOnExportFailure(TORTEZA.Writer.ItemInfo p_Info)
        {
            if (OnExportFailure != null)
            {
                OnExportFailure(p_Info);
            }
        }

        /// <summary>
        /// Called from DeSerialize on the caller's thread and from workers, so handlers must allow
        /// either.
        /// </summary>
        public void RaiseExportCompleted()
        {
            if (OnExportCompleted != null)
            {
                OnExportCompleted();
            }
        }

        public void RaiseOnExportSuccess(TORTEZA.Writer.ItemInfo p_Info)
        {
            if (OnExportSuccess != null)
            {
                OnExportSuccess(p_Info);
            }
        }

        public void RaiseOnFileNameChanged(TORTEZA.Writer.ExportFileInfo p_objEptFileInfo)
        {
        }

        /// <summary>
        /// After clearing, items cannot resolve their folders until AddFolder has run for those
        /// paths again.
        /// </summary>
        public void Release()
        {
            if (m_objFolderColl != null)
            {
                lock (m_objFolderColl)
                {
                    m_objFolderColl.Clear();
                }
            }
        }



        public event ExportFileNameChanged onExportFileNameChanged;
    }

    internal class Office365HelperClass
    {
        public Office365HelperClass()
        {
        }
    }

    /// <summary>
    /// Each worker gets a new instance holding only the service, folder and create params;
    /// IsProcessing is cleared on that copy when the worker ends.
    /// </summary>
    public class ThreadParams
    {
        public FolderId f_objFolderID;
        public CreateParams f_objCreateParams;
        public bool f_Result;
        public TORTEZA.SysMessagingItems.Folder f_Folder;
        public bool IsProcessing;
        public ExchangeService f_objExchangeService;
        public EmailMessage f_objMail;
        public Appointment f_objCal;
        public Contact f_objContact;
    }  
  

    /// <summary>
    /// Marked Serializable so a failed item can be saved to and read back from the .dat file.
    /// TempEmlBytes is null for item kinds other than Mail and AppointmentItem, and when the file
    /// could not be read.
    /// </summary>
    [Serializable]
    public class SerializeParams
    {
        public TORTEZA.SysMessagingItems.GenericMessageItem GenericMessageItem;
        public TORTEZA.SysMessagingItems.Folder SysFolderObj;
        public byte[] TempEmlBytes;
       
    }
}
