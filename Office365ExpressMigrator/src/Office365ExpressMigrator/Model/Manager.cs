/*
 * Runs a mailbox migration: for each source and destination pair in the run's table it opens a
 * writer for the target, starts a reader on the source, and passes the reader's events on to the
 * writer and to progress, status and completion events for the UI. The folder-found handler
 * records each folder by ID, after optional name mapping. Item-found uses that record to send
 * items to the writer, and folder-completion uses it to write one CSV report line per folder. The
 * current user, counters, folder dictionary, stopwatch, report file, pause flag and completion
 * event are reset at the start of each pair and shared by all handlers. StopReader and
 * ResumeReader run the reader's stop and resume on background workers; the pause flag and a
 * manual-reset event let the export thread wait on a stopped pair until a resumed read finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using Office365ExpressMigrator.Classes;
using Office365ExpressMigrator.View;
using TORTEZA.Reader.Reader2;
using ICloudReader = TORTEZA.Reader.Reader2.ICloudReader;
using TORTEZA.MailExaminerCommon;
using TORTEZA.SysMessagingItems;
using TORTEZA.Writer;
using System.ComponentModel;
using System.Security.Principal;

using log4net;
using SYSLocalLibrary;

namespace Office365ExpressMigrator.Model
{
	/// <summary>
	/// One instance handles pairs strictly one after another, because every handler reads the
	/// single current-user, counter and folder fields.
	/// </summary>
	internal class Manager
    {
		/// <summary>
		/// Prefix for log lines, which are written as "Manager-&gt;function: message".
		/// </summary>
		private string CLASS_NAME;

        /// <summary>
        /// Static, so all instances share this logger.
        /// </summary>
        public static ILog m_objLogFile = LogManager.GetLogger("Manager");
        /// <summary>
        /// Set by StartExport; supplies the pair table, the credentials and the filter options read
        /// by ExportUsers, the folder-found handler and the filter helpers.
        /// </summary>
        ExportThreadParams m_objThreadData;
        /// <summary>
        /// Stays null with the parameterless constructor; the item-found and stop-completed
        /// handlers marshal UI calls through its report control.
        /// </summary>
        MainForm m_objMainForm;
        ReaderManager m_objReaderMgr;
        WriterManager m_objWriterMgr;
        
        /// <summary>
        /// Maps folder ID to Folder for the current pair; filled by the folder-found handler, read
        /// by item-found and folder-completion, cleared at the start of each pair.
        /// </summary>
        Dictionary<string, Folder> m_objFolderDictionary = new Dictionary<string, Folder>();
        /// <summary>
        /// Source user ID of the pair being exported; every raised event carries it and folder
        /// paths are built from it.
        /// </summary>
        string m_CurrentUserID = "";

        private bool m_ISO365UserImpersonation = false;//Office365 User Impersonate Yes/No
        /// <summary>
        /// Handed unchanged to the reader's StartReader.
        /// </summary>
        private bool m_IsDemoVersion = false;

        //counters
        private int m_iMailCnt;
        /// <summary>
        /// Per-type totals for the current pair, cleared by ResetCounter; the contact total also
        /// counts distribution lists.
        /// </summary>
        private int m_iCalCnt;
        private int m_iContactCnt;
        private int m_iJournalCnt;
        private int m_iTaskCnt;
        /// <summary>
        /// Per-folder counts: exports are added by item-found and failures by the writer's failure
        /// event; both are zeroed after each folder's report line.
        /// </summary>
        private int m_iFolderExportCount;
        private int m_iFoldFailCount;
        
        /// <summary>
        /// Restarted for each pair; elapsed seconds in events use integer division, so 2999 ms is
        /// reported as 2.
        /// </summary>
        System.Diagnostics.Stopwatch m_objStopWatch;

        /// <summary>
        /// Null between pairs or when creation failed; AddFolderReport writes nothing while it is
        /// null.
        /// </summary>
        private StreamWriter m_objFolderReport;

        /// <summary>
        /// True once a stop is requested or the completion handler has reported an error; it
        /// decides whether ExportUsers waits and whether the resume completion acts.
        /// </summary>
        private bool m_bPause = false;

        /// <summary>
        /// Reset for each pair and set by RaiseExportCompleted; ExportUsers waits on it only for a
        /// stopped pair.
        /// </summary>
        ManualResetEvent m_objCompletedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Filled only by the form constructor, from the main form's source and target types.
        /// </summary>
        string m_strSourceType = "";
        string m_strTargetType = "";
        
        /// <summary>
        /// eUpdateCount and eReaderStopped reach subscribers on the report control's thread through
        /// Invoke; eUpdatePercentage, eUpdateStatus and eExportCompleted are raised directly on
        /// whatever thread runs the raising code, so subscribers that touch controls must marshal
        /// for themselves.
        /// </summary>
        public event UpdateCountDelegate eUpdateCount;
        public delegate void UpdateCountDelegate(int p_ItemCount, string p_ItemColName, string p_UserID, long p_TimeInSeconds);

        public event UpdatePercentageDel eUpdatePercentage;
        public delegate void UpdatePercentageDel(int p_Percentage, string p_UserID,long p_TimeInSeconds);

        public event UpdateStatusDel eUpdateStatus;
        public delegate void UpdateStatusDel(string p_UserID, string p_Status);

        public event ExportCompleted eExportCompleted;
        public delegate void ExportCompleted(string p_UserID,long p_TimeInSeconds);

        public event StopExplicitly eReaderStopped;
        public delegate void StopExplicitly(string p_UserID);

		/// <summary>
		/// Leaves the main form null, so the handlers that update the report control need the other
		/// constructor.
		/// </summary>
		public Manager()
		{
			CLASS_NAME = "Manager";
			m_objReaderMgr = new ReaderManager();
            // Handlers are attached once per Manager and stay attached for every pair in the run.
            RegisterReaderMgrEvents();
			m_objWriterMgr = new WriterManager();
			RegisterWriterMgrEvents();
		}

		/// <summary>
		/// Keeps the form so that item counts and stop notices can be marshalled to its report
		/// control.
		/// </summary>
		public Manager(MainForm p_objMainForm)
		{
			CLASS_NAME = "Manager";
			m_objMainForm = p_objMainForm;
			m_objReaderMgr = new ReaderManager();
			RegisterReaderMgrEvents();

			m_objWriterMgr = new WriterManager();
			RegisterWriterMgrEvents();

            // Captured once, when the object is built.
            m_strSourceType = m_objMainForm.SourceType.ToString();
            m_strTargetType = m_objMainForm.TargetType.ToString();
        }

		/// <summary>
		/// Runs the reader's resume on a background worker so the caller is not blocked; the
		/// worker's completion handler then finishes the pair unless another stop has arrived.
		/// </summary>
		public void ResumeReader()
		{
			string functionName = "ResumeReader";
			try
			{
				// The pause flag is cleared here, before the worker starts. A stop issued at any
				// time after this sets it again, and the completion handler sees that.
				m_bPause = false;
				// A new worker for each call, so repeated resumes do not share a worker.
				BackgroundWorker objWorker = new BackgroundWorker();

				objWorker.DoWork += new DoWorkEventHandler(f_ResumeBGWorker_DoWork);
				objWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(f_ResumeBGWorker_RunWorkerCompleted);

				objWorker.RunWorkerAsync();
				
			}
			catch (Exception ex)
			{
				m_objLogFile.Error(CLASS_NAME + "->" + functionName + ": " + ex.Message);
				m_objLogFile.Error("Stack Trace : " + ex.StackTrace);
			}
		}
		
		/// <summary>
		/// Also called directly by ExportUsers with null arguments when a read ends without a stop;
		/// neither argument is used.
		/// </summary>
		private void f_ResumeBGWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			string functionName = "f_ResumeBGWorker_RunWorkerCompleted";
			try
			{
                // Skipped when paused: either a stop came in after the resume started, or this
                // pair was already reported as failed.
                if (!m_bPause)
                {
                    string strErrorMSG = "";
                    int iErrorCode = 0;
                    // Reads the message and code left by the reader's last run.
                    m_objReaderMgr.GetLastErrorCode(out strErrorMSG, out iErrorCode);

                    // Any message other than the exact text " Download completed successfully.",
                    // leading space included, counts as a failure, but only when a status handler
                    // is attached; with no handler the pair is treated as completed.
                    if (!string.IsNullOrEmpty(strErrorMSG) && (strErrorMSG != " Download completed successfully.") && (this.eUpdateStatus != null))
                    {
                        // The reader's text is replaced by GetErrorMsg's mapping, for example code
                        // 4 gives "Login Failed".
                        strErrorMSG = GetErrorMsg(iErrorCode);
                        eUpdateStatus.Invoke(m_CurrentUserID, strErrorMSG);
                        // Marks the pair as finished so that later completion calls skip it.
                        m_bPause = true;
                    }
                    else
                    {
                        // The writer is resumed before completion is raised; RaiseExportCompleted
                        // sets the completion event that releases ExportUsers if it is waiting.
                        m_objWriterMgr.Resume();
                        RaiseExportCompleted(Classes.Common.MessageClass.COMPLETED);
                    }
                }
			}
			catch (Exception ex)
			{
				m_objLogFile.Error(CLASS_NAME + "->" + functionName + ": " + ex.Message);
				m_objLogFile.Error("Stack Trace : " + ex.StackTrace);
			}
		}
		
		/// <summary>
		/// Runs on a worker thread; a failing resume is only logged, and the completion handler
		/// still runs and reads the reader's last error.
		/// </summary>
		private void f_ResumeBGWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			string functionName = "f_ResumeBGWorker_DoWork";
			try
			{
				m_objReaderMgr.ResumeReader();
			}
			catch (Exception ex)
			{
				m_objLogFile.Error(CLASS_NAME + "->" + functionName + ": " + ex.Message);
				m_objLogFile.Error("Stack Trace : " + ex.StackTrace);
			}
		}

		/// <summary>
		/// The flag is set before the worker starts, so it is already true when the stopped
		/// StartReader call returns in ExportUsers and the export thread waits instead of
		/// completing.
		/// </summary>
		public void StopReader()		
        {			
            string functionName = "StopReader";
			try
			{
                m_bPause = true;

				BackgroundWorker objWorker = new BackgroundWorker();

				objWorker.DoWork		+= new DoWorkEventHandler(f_StopBGWorker_DoWork);
				objWorker.RunWorkerCompleted	+= new RunWorkerCompletedEventHandler(f_StopBGWorker_RunWorkerCompleted);

				objWorker.RunWorkerAsync();

			}
			catch (Exception ex)
			{
				m_objLogFile.Error(CLASS_NAME + "->" + functionName + ": " + ex.Message);
				m_objLogFile.Error("Stack Trace : " + ex.StackTrace);
			}
		}

		/// <summary>
		/// Invoke is synchronous and runs ReaderStoped on the report control's thread, which raises
		/// eReaderStopped there.
		/// </summary>
		private void f_StopBGWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			string functionName = "f_StopBGWorker_RunWorkerCompleted";
			try
			{
				m_objMainForm.m_objExportReport.Invoke(new StopExplicitly(ReaderStoped), m_CurrentUserID);
			}
			catch (Exception ex)
			{
				m_objLogFile.Error(CLASS_NAME + "->" + functionName + ": " + ex.Message);
				m_objLogFile.Error("Stack Trace : " + ex.StackTrace);
			}
		}
		
		/// <summary>
		/// Errors from the reader's stop are ignored, so the stopped event is raised whether or not
		/// the stop succeeded.
		/// </summary>
		private void f_StopBGWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				m_objReaderMgr.stop();
			}
			catch (Exception)
			{
			}
		}

		#region Start

		/// <summary>
		/// Migrates the pairs of the run one after the other on a background thread, so that the
		/// report control's Invoke calls can reach the UI thread.
		/// </summary>
		public void StartExport(ExportThreadParams p_objThreadParams)
		{
			string functionName = "StartExport";
			try
			{
				// Stored before the thread starts; the handlers read the filter options from it
				// during the read.
				m_objThreadData = p_objThreadParams;
				m_ISO365UserImpersonation = p_objThreadParams.objO365Credentials.IsWithImpersonation;
				m_IsDemoVersion = p_objThreadParams.IsDemoVersion;

				// A background thread does not keep the process alive on exit; this method returns
				// at once and errors inside the thread are handled by ExportUsers.
				Thread objThread = new Thread(new ThreadStart(ExportUsers));
				objThread.IsBackground = true;
				objThread.Start();
			}
			catch (Exception ex)
			{
				m_objLogFile.Error(CLASS_NAME + "->" + functionName + ": " + ex.Message);
				m_objLogFile.Error("Stack Trace : " + ex.StackTrace);
			}
		}

		/// <summary>
		/// For each pair: sets the user the handlers report for, resets the counters, opens the
		/// folder report, makes the writer, reads the source (blocking) and ends the pair as the
		/// resume path does. A pair stopped by StopReader is waited on until ResumeReader
		/// completes it.
		/// </summary>
		private void ExportUsers()
		{
			string functionName = "ExportUsers";
			try
			{
				// One credentials object is reused and overwritten for each row.
				Office365Credentials objCredentials = m_objThreadData.objO365Credentials;
				foreach (System.Data.DataRow objRow in m_objThreadData.objDataTable.Rows)
				{
					objCredentials.SourceOffice365UserID = objRow["SourceOffice365UserID"].ToString();
					objCredentials.TargetOffice365UserID = objRow["DestinationOffice365UserID"].ToString();
					// With impersonation, passwords are not read from the table and the object
					// keeps whatever passwords it already holds.
					if (!m_ISO365UserImpersonation)
					{
						objCredentials.SourceOffice365UserPass = objRow["SourcePassword"].ToString();
						objCredentials.TargetOffice365UserPass = objRow["DestinationPassword"].ToString();
					}

					m_CurrentUserID = objCredentials.SourceOffice365UserID;
					ResetCounter();
					// Drops the previous pair's folder IDs so its items cannot resolve to them.
					m_objFolderDictionary.Clear();
					// Cleared before reading so that a stop from the previous pair does not make
					// this one wait.
					m_bPause = false;
					m_objCompletedEvent.Reset();
					m_objStopWatch = System.Diagnostics.Stopwatch.StartNew();
					// The report is opened before the connection check, so a pair that cannot
					// connect still gets a CSV holding only the header.
					CreateFolderReport();

					// A failed check or writer login only raises a status; no completion event is
					// raised and the loop moves on to the next pair.
					if (!InternetConnection())
					{
						eUpdateStatus?.Invoke(m_CurrentUserID, Classes.Common.MessageClass.NETWORK_NOT_AVAILABLE);
					}
					else if (!m_objWriterMgr.CreateWriter(objCredentials))
					{
						eUpdateStatus?.Invoke(m_CurrentUserID, Classes.Common.MessageClass.LOGIN_FAILED);
					}
					else
					{
						// The reader call returns when the read finishes or is stopped; folder and
						// item events arrive through the handlers while it runs.
						eUpdateStatus?.Invoke(m_CurrentUserID, Classes.Common.MessageClass.INPROGRESS);
						m_objReaderMgr.StartReader(new Office365ThreadParam(objCredentials, m_objThreadData.objFilterOptions), GetFilterOption(), GetIncludeFolders(), m_IsDemoVersion);
						// A stop during the read makes this thread wait until a resumed read
						// reaches RaiseExportCompleted.
						if (m_bPause)
						{
							m_objCompletedEvent.WaitOne();
						}
						else
						{
							// Otherwise the pair is finished here, on the export thread, through
							// the same code the resume path uses.
							f_ResumeBGWorker_RunWorkerCompleted(this, null);
						}
					}

					// Closed after every pair, whatever the outcome, so each pair has its own
					// file.
					if (m_objFolderReport != null)
					{
						m_objFolderReport.Close();
						m_objFolderReport = null;
					}
				}
			}
			catch (Exception ex)
			{
				// The try wraps the whole loop, so an exception here ends the run and the
				// remaining pairs are not processed.
				m_objLogFile.Error(CLASS_NAME + "->" + functionName + ": " + ex.Message);
				m_objLogFile.Error("Stack Trace : " + ex.StackTrace);
			}
		}

		#endregion

		private void RegisterReaderMgrEvents()
        {
			try
			{
				m_objReaderMgr.eveItemFound			+= new ReaderManager.ItemFound(m_objReaderMgr_eveItemFound);
				m_objReaderMgr.eveUpdatePercentage	+= new ReaderManager.UpdatePercentage(m_objReaderMgr_eveUpdatePercentage);
				m_objReaderMgr.eveFolderFound			+= new ReaderManager.FolderFound(m_objReaderMgr_eveFolderFound);
				m_objReaderMgr.eveFolderCompletion	+= new ReaderManager.FolderCompletion(m_objReaderMgr_eveFolderCompletion);
				m_objReaderMgr.eveLastErrorMsg		+= new ReaderManager.LastErrorMessage(m_objReaderMgr_eveLastErrorMsg);
			}
			catch (Exception)
			{
			}
        }

		/// <summary>
		/// Maps the reader's error codes to status texts; codes outside these cases raise nothing,
		/// and any exception, including one from having no status handler, is swallowed.
		/// </summary>
		private void m_objReaderMgr_eveLastErrorMsg(string p_strMSG, ICloudReader.ErrorCode_Messages p_ErrorCode)//10/6/16
		{
			try
			{
				switch (p_ErrorCode)
				{
					case ICloudReader.ErrorCode_Messages.Completed:
						eUpdateStatus.Invoke(m_CurrentUserID, Classes.Common.MessageClass.COMPLETED);
						break;
					case ICloudReader.ErrorCode_Messages.Stopped:
						eUpdateStatus.Invoke(m_CurrentUserID, Classes.Common.MessageClass.STOPPED);
						break;
					case ICloudReader.ErrorCode_Messages.Login_Authentication_Failed:
						eUpdateStatus.Invoke(m_CurrentUserID, Classes.Common.MessageClass.LOGIN_FAILED);
						break;
					// Both codes are shown as the network-unavailable status.
					case ICloudReader.ErrorCode_Messages.Network_Not_Available:
					case ICloudReader.ErrorCode_Messages.Invalid_Account_Name:
						eUpdateStatus.Invoke(m_CurrentUserID, Classes.Common.MessageClass.NETWORK_NOT_AVAILABLE);
						break;
					default:
						break;

				}
			}
			catch (Exception)
			{
			}
		}
		
		/// <summary>
		/// Writes one report line for the finished folder, using the reader's item count for it
		/// together with this manager's export and fail counts, then zeroes those counts for the
		/// next folder.
		/// </summary>
		private void m_objReaderMgr_eveFolderCompletion(object p_obj)
		{
			FolderID objFolderID = null;
            Folder objFolder = null;
			// Another object type gives null here, and the lookup below then throws; the exception
			// is swallowed and no line is written.
			ClsFolderCompletion objFolderCompletion = p_obj as ClsFolderCompletion;

			try
			{
                objFolderID = objFolderCompletion.m_objFolderID;

                if (m_objFolderDictionary.ContainsKey(objFolderID.m_strFolderID))
                {
                    objFolder = m_objFolderDictionary[objFolderID.m_strFolderID];
                }

                // Needs the folder to have been recorded by the folder-found handler. For example,
                // 10 items in the folder, 8 written and 2 failures gives "path,10,8,2".
                AddFolderReport(objFolder.m_folderPath, objFolderCompletion.m_uiFolderItemsCnt.ToString(), m_iFolderExportCount.ToString(), m_iFoldFailCount.ToString());
                m_iFoldFailCount = 0;
                m_iFolderExportCount = 0;
			}
			catch (Exception)
			{
			}
		}

        private void AddFolderReport(string p_strFolderPath, string p_strFolderCount, string p_strExportCount, string p_strFailCount)
        {
            try
            {
                p_strFolderPath = p_strFolderPath.TrimEnd('\\');
                p_strFolderPath = p_strFolderPath.Replace(",","_");
                if (m_objFolderReport != null)
                {
                    m_objFolderReport.WriteLine(p_strFolderPath + "," + p_strFolderCount + "," + p_strExportCount + "," + p_strFailCount);
                    // Flushed after each line so the file holds every finished folder even if the
                    // run ends abruptly.
                    m_objFolderReport.Flush();
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(CLASS_NAME + " AddFolderReport: ", ex);
            }
        }

		//RegisterWriterEvents
		private void RegisterWriterMgrEvents()
        {
			try
			{
				m_objWriterMgr.eveExportDriveFull		+= new WriterManager.ExportDriveFull(m_objWriterMgr_eveExportDriveFull);
				m_objWriterMgr.eveExportFailure		+= new WriterManager.ExportFailure(m_objWriterMgr_eveExportFailure);
			}
			catch (Exception)
			{
			}
        }

		/// <summary>
		/// Each item the writer fails to export adds one to the current folder's fail count.
		/// </summary>
		private void m_objWriterMgr_eveExportFailure(ItemInfo p_objItemInfo)
		{
			m_iFoldFailCount++;
		}
		
		/// <summary>
		/// The drive-full event is received but takes no action.
		/// </summary>
		private void m_objWriterMgr_eveExportDriveFull()
		{
		}

		/// <summary>
		/// Applies the optional folder-name mapping, records the folder by ID, and passes it to the
		/// writer before any of its items arrive.
		/// </summary>
		private void m_objReaderMgr_eveFolderFound(object p_obj)
		{
			string functionName = "m_objReaderMgr_eveFolderFound";
			Folder objFolder = null;
			try
			{
				// A payload that is not a Folder throws here; the error is logged and the folder
				// is neither recorded nor written.
				objFolder = (Folder)p_obj;

				if (m_objThreadData.objFilterOptions.IsFolderMapping)
				{
					string strCommonFolder = @"\\" + m_CurrentUserID + @"\Top of Information Store";//Common Folder Path "\\Userid\Top of Information Store"
					string strToBeMapped = objFolder.m_folderPath.Substring(strCommonFolder.Length);//Folder path that need to be mapped "Base-Me\InboxTest"
					strToBeMapped = strToBeMapped.Trim(@"\".ToCharArray());//Trim all the \

					string strActualFolder = strToBeMapped;

					//Spit the string with \ (e.g. Base-Me\InboxTest)
					string[] strarrParts = strToBeMapped.Split(@"\".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
					string strMapped = "";
					//Loop all the folders{Base-Me,InboxTest}
					for (int iPart = 0; iPart < strarrParts.Length; iPart++)
					{
						string strpart = strarrParts[iPart];
						// The lookup uses the upper-cased segment, so only upper-case keys in the
						// mapping dictionary can match.
						if (m_objThreadData.objFilterOptions.FolderMappingDic.ContainsKey(strpart.ToUpper()))//Check Folder is exists in Mapping dictionary
						{
							strMapped = m_objThreadData.objFilterOptions.FolderMappingDic[strpart.ToUpper()];//Find the Mapped folder name
							// Only this segment is replaced. With "Base-Me\InboxTest" and Base-Me
							// mapped to X, the result is "X\InboxTest"; a segment that merely
							// contains the part's text keeps its name.
							strarrParts[iPart] = strMapped;
							strActualFolder = string.Join(@"\", strarrParts);//Rebuild the path with the mapped folder name
						}
					}
					// A folder whose remainder is empty, such as the store root, becomes the
					// prefix followed by a single backslash.
					objFolder.m_folderPath = strCommonFolder + @"\" + strActualFolder;

					//Handels the displayName for folder mapping
					if (m_objThreadData.objFilterOptions.FolderMappingDic.ContainsKey(objFolder.m_strFolderName.ToUpper()))
					{
						// The display name is mapped separately, as a whole name, in the same
						// upper-case way.
						objFolder.m_strFolderName = m_objThreadData.objFilterOptions.FolderMappingDic[objFolder.m_strFolderName.ToUpper()];
					}
				}

                // The first Folder seen for an ID is kept; a repeated ID is still passed to the
                // writer, but items resolve to the earlier object.
                if (!m_objFolderDictionary.ContainsKey(objFolder.m_objFolderID.m_strFolderID))
                {
                    m_objFolderDictionary.Add(objFolder.m_objFolderID.m_strFolderID, objFolder);
                }

                // Without a writer the folder is only recorded.
                if (m_objWriterMgr.m_WriterObj != null)
                {
                    m_objWriterMgr.m_WriterObj.AddFolder(objFolder);
                }
            }
			catch (Exception ex)
			{
				m_objLogFile.Error(CLASS_NAME + "->" + functionName + ": " + ex.Message);
				m_objLogFile.Error("Stack Trace : " + ex.StackTrace);
			}
		}

		private string ReplaceFolderPath(string p_FolderPath, string p_ReplaceString)
		{
			string functionName = "ReplaceFolderPath";
			string strNewFolderPath = "";
			return strNewFolderPath;
		}

		/// <summary>
		/// Passes reader progress on with the pair's elapsed seconds.
		/// </summary>
		private void m_objReaderMgr_eveUpdatePercentage(int p_iPercentatge)
		{
			try
			{
				// 100 is shown as 99, so this path never shows a pair as finished; the end of a
				// pair is reported by the completion path instead.
				if (p_iPercentatge == 100)
				{
					p_iPercentatge = 99;
				}

				long lTime = m_objStopWatch.ElapsedMilliseconds;
				// Integer division, so 1500 ms becomes 1 second.
				long lTimeSec = Convert.ToInt64(lTime / 1000);
                
                if (eUpdatePercentage != null)
				    eUpdatePercentage.Invoke(p_iPercentatge, m_CurrentUserID,lTimeSec);
			}
			catch (Exception)
			{
				// Not Logging These Entries
			}
		}

		private void m_objEmailDownloadDs_OnEntryFound(OnEntryFoundEventArgs ee)
		{
			string functionName = "m_objEmailDownloadDs_OnEntryFound";
			try
			{
                switch (ee.DOWNLOAD_TYPE)
                {
                    case DOWNLOAD_TYPE.EMAIL:
                        break;
                    case DOWNLOAD_TYPE.CALENDER:
                        break;
                    case DOWNLOAD_TYPE.CONTACT:
                        break;
                    case DOWNLOAD_TYPE.TASK:
                        break;
                    case DOWNLOAD_TYPE.JOURNAL:
                        break;
                    default:
                        break;
                }
			}
			catch (Exception ex)
			{
                m_objLogFile.Error(CLASS_NAME + "->" + functionName + ": " + ex.Message);
                m_objLogFile.Error("Stack Trace: " + ex.StackTrace);
			}
		}

		/// <summary>
		/// Runs on the report control's thread because the item-found handler calls it through
		/// Invoke.
		/// </summary>
		private void UpdateCount(int p_ItemCount, string p_ItemColName,string p_UserID,long p_TimeInSeconds)
		{
			string functionName = "UpdateCount";
			try
			{
				if ((this.eUpdateCount != null))
				{
					this.eUpdateCount(p_ItemCount, p_ItemColName, p_UserID, p_TimeInSeconds);
				}
			}
			catch (Exception ex)
			{
				m_objLogFile.Error(CLASS_NAME + "->" + functionName + ": " + ex.Message);
				m_objLogFile.Error("Stack Trace: " + ex.StackTrace);
			}
		}

		/// <summary>
		/// Runs on the report control's thread, called through Invoke from the stop worker's
		/// completion handler.
		/// </summary>
		private void ReaderStoped(string p_UserID)
		{
			string functionName = "ReaderStoped";
			try
			{
				if ((this.eReaderStopped != null))
				{
					this.eReaderStopped(p_UserID);
				}
			}
			catch (Exception ex)
			{
				m_objLogFile.Error(CLASS_NAME + "->" + functionName + ": " + ex.Message);
				m_objLogFile.Error("Stack Trace: " + ex.StackTrace);
			}
		}

		/// <summary>
		/// Sets the Progress cell of the first row whose SourceID equals the user; it must run on
		/// the grid's thread, and a row with an empty SourceID cell throws, which is caught and
		/// logged.
		/// </summary>
		private void UpdatePercentage(int p_Percent, string p_UserID)
		{
			string functionName = "UpdatePercentage";
			try
			{
                foreach (DataGridViewRow row in m_objMainForm.m_objExportReport.dataGrdVwExportReport.Rows)
				{
					if (row.Cells["SourceID"].Value.Equals(p_UserID))
					{
						row.Cells["Progress"].Value = p_Percent;
						break;
					}
				}
			}
			catch (Exception ex)
			{
				m_objLogFile.Error(CLASS_NAME + "->" + functionName + ": " + ex.Message);
				m_objLogFile.Error("Stack Trace: " + ex.StackTrace);
			}
		}

		/// <summary>
		/// Works like UpdatePercentage, but sets the Status cell instead.
		/// </summary>
		private void UpdateStatus(string p_UserID, string p_Status)
		{
			string functionName = "UpdatePercentage";
			try
			{
                foreach (DataGridViewRow row in m_objMainForm.m_objExportReport.dataGrdVwExportReport.Rows)
				{
					if (row.Cells["SourceID"].Value.Equals(p_UserID))
					{
						row.Cells["Status"].Value = p_Status;
						break;
					}
				}
			}
			catch (Exception ex)
			{
				m_objLogFile.Error(CLASS_NAME + "->" + functionName + ": " + ex.Message);
				m_objLogFile.Error("Stack Trace: " + ex.StackTrace);
			}

		}

		/// <summary>
		/// Sends each found item to the writer in its recorded folder; successful writes add to the
		/// type total and to the folder's export count, and the new total is pushed to the report.
		/// </summary>
		private void m_objReaderMgr_eveItemFound(object p_obj)
		{
			string functionName = "m_objReaderMgr_eveItemFound";

            // The cast is outside the try, so a payload that is not a GenericMessageItem throws
            // back to the reader.
            GenericMessageItem objMessageItem = (GenericMessageItem)p_obj;
            string strType = "";
            Folder objFolder = null;
            CreateParams objCreateParams = new CreateParams();
            
			try
			{
                // Items are matched by their exact runtime type name, upper-cased; any other type,
                // derived types included, goes to the default case.
                strType = objMessageItem.GetType().ToString().ToUpperInvariant();
				long lTime = 0;
                switch (strType)
                {
                    case "TORTEZA.SYSMESSAGINGITEMS.MAIL":
                        Mail objMail = ((Mail)(p_obj));
                        //Check the Dictionary for the Folder as per Folder ID of the Mail
                        if (m_objFolderDictionary.ContainsKey(objMail.m_objMailID.m_objFolderID.m_strFolderID))
                        {
                            objFolder = m_objFolderDictionary[objMail.m_objMailID.m_objFolderID.m_strFolderID];
                        }
                        // When the item's folder ID was never recorded, objFolder is still null
                        // when it is passed to the writer.
                        objCreateParams.objGenericMsgItem = objMail;

                        // Only a true result is counted; failed writes are counted through the
                        // writer's failure event.
                        if (m_objWriterMgr.m_WriterObj.AddItem(objFolder, objCreateParams))
                        {
							m_iMailCnt++;
							m_iFolderExportCount++;
							lTime = Convert.ToInt64(m_objStopWatch.ElapsedMilliseconds / 1000);
							// Invoke blocks the reader thread until the UI thread has raised
							// eUpdateCount; the third mail written sends 3 with "Mails".
							m_objMainForm.m_objExportReport.Invoke(new UpdateCountDelegate(UpdateCount), m_iMailCnt, "Mails", m_CurrentUserID,lTime);
                        }
                        break;
                    case "TORTEZA.SYSMESSAGINGITEMS.CONTACTITEM":
                        ContactItem objContactItem = ((ContactItem)(p_obj));
                        //Check the Dictionary for the Folder as per Folder ID of the Contact
                        if (m_objFolderDictionary.ContainsKey(objContactItem.Contact_ID.m_objFolderID.m_strFolderID))
                        {
                            objFolder = m_objFolderDictionary[objContactItem.Contact_ID.m_objFolderID.m_strFolderID];
                        }

                        objCreateParams.objGenericMsgItem = objContactItem;
                        if (m_objWriterMgr.m_WriterObj.AddItem(objFolder, objCreateParams))
                        {
                            m_iContactCnt++;
							m_iFolderExportCount++;
							lTime = Convert.ToInt64(m_objStopWatch.ElapsedMilliseconds / 1000);
							m_objMainForm.m_objExportReport.Invoke(new UpdateCountDelegate(UpdateCount), m_iContactCnt, "Contacts", m_CurrentUserID,lTime);
                        }
                        break;
                    case "TORTEZA.SYSMESSAGINGITEMS.APPOINTMENTITEM":
                        AppointmentItem objAppointmentItem = ((AppointmentItem)(p_obj));
                        //Check the Dictionary for the Folder as per Folder ID of the Appointment
                        if (m_objFolderDictionary.ContainsKey(objAppointmentItem.Appointment_ID.m_objFolderID.m_strFolderID))
                        {
                            objFolder = m_objFolderDictionary[objAppointmentItem.Appointment_ID.m_objFolderID.m_strFolderID];
                        }
                        objCreateParams.objGenericMsgItem = objAppointmentItem;
                        if (m_objWriterMgr.m_WriterObj.AddItem(objFolder, objCreateParams))
                        {
                            m_iCalCnt++;
							m_iFolderExportCount++;
							lTime = Convert.ToInt64(m_objStopWatch.ElapsedMilliseconds / 1000);
							m_objMainForm.m_objExportReport.Invoke(new UpdateCountDelegate(UpdateCount), m_iCalCnt, "Calendars", m_CurrentUserID,lTime);
                        }
                        break;
                    case "TORTEZA.SYSMESSAGINGITEMS.TASKITEM":
                        TaskItem objTaskItem = ((TaskItem)(p_obj));
                        //Check the Dictionary for the Folder as per Folder ID of the Task
                        if (m_objFolderDictionary.ContainsKey(objTaskItem.Task_ID.m_objFolderID.m_strFolderID))
                        {
                            objFolder = m_objFolderDictionary[objTaskItem.Task_ID.m_objFolderID.m_strFolderID];
                        }
                        objCreateParams.objGenericMsgItem = objTaskItem;
                        if (m_objWriterMgr.m_WriterObj.AddItem(objFolder, objCreateParams))
                        {
							m_iTaskCnt++;
							m_iFolderExportCount++;
                            lTime = Convert.ToInt64(m_objStopWatch.ElapsedMilliseconds / 1000);
                            m_objMainForm.m_objExportReport.Invoke(new UpdateCountDelegate(UpdateCount), m_iTaskCnt, "Tasks", m_CurrentUserID,lTime);
                        }
                        break;
                    case "TORTEZA.SYSMESSAGINGITEMS.JOURNALITEM":
                        JournalItem objJournalItem = ((JournalItem)(p_obj));
                        //Check the Dictionary for the Folder as per Folder ID of the Journal
                        if (m_objFolderDictionary.ContainsKey(objJournalItem.Journal_ID.m_objFolderID.m_strFolderID))
                        {
                            objFolder = m_objFolderDictionary[objJournalItem.Journal_ID.m_objFolderID.m_strFolderID];
                        }
                        objCreateParams.objGenericMsgItem = objJournalItem;
                        if (m_objWriterMgr.m_WriterObj.AddItem(objFolder, objCreateParams))
                        {
                            m_iJournalCnt++;
							m_iFolderExportCount++;
							lTime = Convert.ToInt64(m_objStopWatch.ElapsedMilliseconds / 1000);
							m_objMainForm.m_objExportReport.Invoke(new UpdateCountDelegate(UpdateCount), m_iJournalCnt, "Journals", m_CurrentUserID,lTime);
                        }
                        break;
                    case "TORTEZA.SYSMESSAGINGITEMS.DISTLISTITEM":
                        // Distribution lists share the contact total and the "Contacts" column.
                        DistListItem objDistItem =((DistListItem)(p_obj));
                        if (m_objFolderDictionary.ContainsKey(objDistItem.DistList_ID.m_objFolderID.m_strFolderID))
                        {
                            objFolder = m_objFolderDictionary[objDistItem.DistList_ID.m_objFolderID.m_strFolderID];
                        }
                        objCreateParams.objGenericMsgItem = objDistItem ;
                        if (m_objWriterMgr.m_WriterObj.AddItem(objFolder, objCreateParams))
                        {
                            m_iContactCnt++; 
							m_iFolderExportCount++;
							lTime = Convert.ToInt64(m_objStopWatch.ElapsedMilliseconds / 1000);
                            m_objMainForm.m_objExportReport.Invoke(new UpdateCountDelegate(UpdateCount), m_iContactCnt, "Contacts", m_CurrentUserID,lTime);
                        }
                        break;
                    // Other item types are neither written nor counted.
                    default:
                        break;
                }
            }
			catch (Exception ex)
			{
				m_objLogFile.Error(CLASS_NAME + "->" + functionName + ": " + ex.Message);
				m_objLogFile.Error("Stack Trace: " + ex.StackTrace);
			}
		}
		
		/// <summary>
		/// To Check Internet Connection
		/// </summary>
		/// <returns></returns>
		private bool InternetConnection()
		{
			try
			{
				// Only checks that a fixed public host name resolves through DNS; any exception is
				// taken to mean there is no connection.
				System.Net.Dns.GetHostEntry("www.google.com");
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

        /// <summary>
        /// RaiseExportCompleted
        /// </summary>
        /// <param name="p_Status"></param>
        /// <remarks>Calculates the Export Complete time</remarks>
        private void RaiseExportCompleted(string p_Status)
        {
            string functionName = "RaiseExportCompleted";
            try
            {
                if (this.eUpdateStatus != null)
                    this.eUpdateStatus.Invoke(this.m_CurrentUserID, p_Status);
				// Releases ExportUsers if it is waiting on a stopped pair; the status is raised
				// first.
				m_objCompletedEvent.Set();

                // Elapsed seconds come from the current pair's stopwatch.
                long lTime = m_objStopWatch.ElapsedMilliseconds;
                long lTimeSec = Convert.ToInt64(lTime / 1000);
				if (this.eExportCompleted != null)
                    this.eExportCompleted.Invoke(this.m_CurrentUserID, lTimeSec);
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(CLASS_NAME + "->" + functionName + ": " + ex.Message);
                m_objLogFile.Error("Stack Trace: " + ex.StackTrace);
            }
        }

        ///<Summary>
        /// GetErrorMsg: To handle Error Messages 
        /// </Summary>
        /// <param name="p_ErrorCode">Error Code</param>
        /// <returns>Error String</returns>
        private string GetErrorMsg(int p_ErrorCode)
        {
            string strErrMsg = "";
            try
            {
                // Codes 1 and 3 both give "Network Not Available"; code 2 and any code not listed,
                // for example 7, give "Completed".
                switch (p_ErrorCode)
                {
                    case 1://Invalid Account Name
                    case 3://Network Not Available
                        strErrMsg = "Network Not Available";
                        break;
                        case 2:
                        strErrMsg = "Completed";
                        break;
                    case 4://Login FAILed
                        strErrMsg = "Login Failed";
                        break;
                    case 5://Pause
                        strErrMsg = "Pause";
                        break;
                    default:
                        strErrMsg = "Completed";

                        break;
                }
            }
            catch (Exception)
            {
            }
            return strErrMsg;
        }

        /// <summary>
        /// GetIncludeFolders: This Function return the Include Folder Array List
        /// </summary>
        /// <returns></returns>
        private ArrayList GetIncludeFolders()
        {
            string strFunctionName = "GetIncludeFolders";
            // An empty include list gives an empty ArrayList.
            ArrayList objarrFolder = new ArrayList();
            try
            {
                string strFolder;
                // A null include list throws here; the error is logged and an empty list is
                // returned.
                foreach (string strIncludeFolder in m_objThreadData.objFilterOptions.IncludeFolderList)
                {
                    // User "u1" with folder "Inbox" gives "\\U1\TOP OF INFORMATION STORE\INBOX\",
                    // upper-cased and ending in a backslash.
                    strFolder = @"\\" + m_CurrentUserID + @"\Top of Information Store\" + strIncludeFolder + @"\";
                    objarrFolder.Add(strFolder.ToUpper());
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(CLASS_NAME + "->" + strFunctionName + ": " + ex.Message);
                m_objLogFile.Error("Stack Trace: " + ex.StackTrace);
            }
            return objarrFolder;
        }

        /// <summary>
        /// GetFilterOption()
        /// </summary>
        /// <returns></returns>
        private FilterOption GetFilterOption()
        {
            string strFunctionName = "GetFilterOption";
            // When the run has no filter options, the default FilterOption is returned unchanged.
            FilterOption objFilterOption = new FilterOption();
            try
            {
                // Copies the date ranges and filter flags into the reader's FilterOption shape.
                if (m_objThreadData.objFilterOptions != null)
                {
                    objFilterOption.bIsEmailFilter = m_objThreadData.objFilterOptions.IsMailFilterSelected;
                    objFilterOption.bIsCalFilter = m_objThreadData.objFilterOptions.IsCalFilterSelected;
                    objFilterOption.bIsTaskFilter = m_objThreadData.objFilterOptions.IsTaskFilterSelected;
                    objFilterOption.ObjDateMailFrom = m_objThreadData.objFilterOptions.MailFromDate;
                    objFilterOption.ObjDateMailTo = m_objThreadData.objFilterOptions.MailToDate;
                    objFilterOption.ObjDateCalFrom = m_objThreadData.objFilterOptions.CalFromDate;
                    objFilterOption.ObjDateCalTo = m_objThreadData.objFilterOptions.CalToDate;
                    objFilterOption.ObjDateTaskFrom = m_objThreadData.objFilterOptions.TaskFromDate;
                    objFilterOption.ObjDateTaskTo = m_objThreadData.objFilterOptions.TaskToDate;

                    //Converts the selected item types to TORTEZA.MailExaminerCommon.CheckItemType
                    CheckItemType objCheckItemType = new CheckItemType();
                    objCheckItemType.bCkhMail = m_objThreadData.objFilterOptions.IsMailSelected;
                    objCheckItemType.bCkhCalendar = m_objThreadData.objFilterOptions.IsCalendarSelected;
                    objCheckItemType.bCkhContact = m_objThreadData.objFilterOptions.IsContactSelected;
                    objCheckItemType.bCkhJournal = m_objThreadData.objFilterOptions.IsJournalSelected;
                    objCheckItemType.bCkhTask = m_objThreadData.objFilterOptions.IsTaskSelected;
                    objFilterOption.ObjChkItemType = objCheckItemType;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(CLASS_NAME + "->" + strFunctionName + ": " + ex.Message);
                m_objLogFile.Error("Stack Trace : " + ex.StackTrace);
            }
            return objFilterOption;
        }

        /// <summary>
        /// Called at the start of each pair so totals never carry over between pairs.
        /// </summary>
        private void ResetCounter()
        {
            m_iMailCnt = 0;
            m_iCalCnt = 0;
            m_iContactCnt = 0;
            m_iJournalCnt = 0;
            m_iTaskCnt = 0;
            m_iFolderExportCount = 0;
            m_iFoldFailCount = 0;
        }

        private void CreateFolderReport()
        {
            string strFileName = "";
            string strDir = "";
            try
            {

                // Reports go in an ExportReport folder next to the executing assembly; the folder
                // is created if it is missing.
                strDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\ExportReport";
                if (!Directory.Exists(strDir))
                {
                    Directory.CreateDirectory(strDir);
                }
                strFileName = strDir + "\\" + m_CurrentUserID;
                // Name is user_day-month-year_hour-minute-second with no zero padding, so two
                // pairs for the same user within one second get the same name and the second
                // overwrites the first.
                strFileName = strFileName + "_" + System.DateTime.Now.Day.ToString() + "-" + System.DateTime.Now.Month.ToString() + "-" + System.DateTime.Now.Year.ToString() + "_" + System.DateTime.Now.Hour.ToString() + "-" + System.DateTime.Now.Minute.ToString() + "-" + System.DateTime.Now.Second.ToString();
                strFileName = strFileName + ".csv";
                // If creation fails the error is logged and the field stays null, so no folder
                // lines are written for this pair.
                m_objFolderReport = new StreamWriter(strFileName);
                // Header for the four columns that AddFolderReport writes for each folder.
                m_objFolderReport.WriteLine("Folder Path, Folder Count, Export Count, Fail Count");
                m_objFolderReport.Flush();
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(CLASS_NAME + " CreateFoderReport: ", ex);
            }
        }
	}
}
