using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Office365ExpressMigrator.Classes;
using Office365ExpressMigrator.Classes.Common;
using TORTEZA.MailExaminerCommon;
using TORTEZA.Office365Reader;
using TORTEZA.Reader.Reader2.ICloudReader;

using log4net;

namespace Office365ExpressMigrator.Model
{
	/// <summary>
	/// Reads the source mailbox of one pair: makes the reader through its factory, scans with the
	/// run's options and hands on what the reader finds. Stop, resume and the last error act on the
	/// reader of the pair being read.
	/// </summary>
	internal class ReaderManager
	{
		#region Declaration

		private string CLASS_NAME = "ReaderManager";
		public static ILog m_objLogFile = LogManager.GetLogger("ReaderManager");

		/// <summary>
		/// The demo version hands on at most this many mails, and this many items of each other
		/// kind, of each mailbox.
		/// </summary>
		private const int DEMO_MAIL_LIMIT = 25;
		private const int DEMO_ITEM_LIMIT = 25;

		private ICloudReader m_objReader;

		public delegate void ItemFound(object p_obj);
		public delegate void UpdatePercentage(int p_iPercentage);
		public delegate void FolderFound(object p_obj);
		public delegate void FolderCompletion(object p_obj);
		public delegate void LastErrorMessage(string p_strMSG, ErrorCode_Messages p_ErrorCode);

		public event ItemFound eveItemFound;
		public event UpdatePercentage eveUpdatePercentage;
		public event FolderFound eveFolderFound;
		public event FolderCompletion eveFolderCompletion;
		public event LastErrorMessage eveLastErrorMsg;

		#endregion

		#region Methods

		/// <summary>
		/// The folder of the temporary files (TEMP_FOLDER in the user's temporary folder): the
		/// reader leaves each mail there as an .eml file for the writer.
		/// </summary>
		internal static string GetTempFolder()
		{
			string strTempFolder = Path.Combine(Path.GetTempPath(), MessageClass.TEMP_FOLDER);
			Directory.CreateDirectory(strTempFolder);
			return strTempFolder;
		}

		/// <summary>
		/// Makes the reader for the source of the pair (the source admin impersonating the source
		/// user, or the source user signing in) and scans its mailbox. Returns when the scan ends or
		/// is stopped.
		/// </summary>
		public bool StartReader(Office365ThreadParam p_objThreadParam, FilterOption p_objFilterOption, ArrayList p_objIncludeFolders, bool p_IsDemoVersion)
		{
			string functionName = "StartReader";
			bool bResult = false;
			try
			{
				Office365Credentials objCredentials = p_objThreadParam.objO365Credentials;
				O365CreateParams objCreateParams = new O365CreateParams();
				objCreateParams.userImpersonation = objCredentials.IsWithImpersonation;
				objCreateParams.o365AdminID = objCredentials.IsWithImpersonation ? objCredentials.SourceO365AdminID : objCredentials.SourceOffice365UserID;
				objCreateParams.O365AdminPassword = objCredentials.IsWithImpersonation ? objCredentials.SourceO365AdminPass : objCredentials.SourceOffice365UserPass;
				objCreateParams.o365UserList = new List<string>();
				if (objCredentials.IsWithImpersonation)
				{
					objCreateParams.o365UserList.Add(objCredentials.SourceOffice365UserID);
				}
				objCreateParams.m_strDestinationPath = GetTempFolder();
				objCreateParams.m_IsDemoVersion = p_IsDemoVersion;

				m_objReader = new Office365Factory().CreateInstance(objCreateParams, MessageClass.OFFICE365_READER_KEY);
				m_objReader.eGetFolder += delegate (object p_obj) { eveFolderFound?.Invoke(p_obj); };
				m_objReader.eGetMail += delegate (object p_obj) { eveItemFound?.Invoke(p_obj); };
				m_objReader.eventContactFound += delegate (object p_obj) { eveItemFound?.Invoke(p_obj); };
				m_objReader.eventDistListFound += delegate (object p_obj) { eveItemFound?.Invoke(p_obj); };
				m_objReader.eventCalendarFound += delegate (object p_obj) { eveItemFound?.Invoke(p_obj); };
				m_objReader.eventTaskFound += delegate (object p_obj) { eveItemFound?.Invoke(p_obj); };
				m_objReader.eFolderItemsCompletion += delegate (object p_obj) { eveFolderCompletion?.Invoke(p_obj); };
				m_objReader.eGetPercentage += delegate (int p_iPercentage) { eveUpdatePercentage?.Invoke(p_iPercentage); };
				m_objReader.eventMailboxCompletion += delegate (object p_obj)
				{
					ClsMailboxCompletion objCompletion = (ClsMailboxCompletion)p_obj;
					eveLastErrorMsg?.Invoke(objCompletion.UserName, (ErrorCode_Messages)objCompletion.ErrorCode);
				};

				DownloadParams objDownloadParams = new DownloadParams();
				objDownloadParams.m_ObjScanObjectList = p_objFilterOption.ObjChkItemType;
				objDownloadParams.m_objMode = Mode.SELECTED_ITEMS;
				objDownloadParams.m_objGetParams = new GetParams();
				objDownloadParams.m_objGetParams.ObjectFilter = p_objFilterOption;
				objDownloadParams.m_objGetParams.AttachFilter = new AttachFilter();
				objDownloadParams.demolimit = new DemoLimit();
				objDownloadParams.demolimit.Maildemolimit = DEMO_MAIL_LIMIT;
				objDownloadParams.demolimit.Contactdemolimit = DEMO_ITEM_LIMIT;
				objDownloadParams.IsIncludeFolders = p_objThreadParam.objFilterOptions.IsIncludeFolder;
				objDownloadParams.IncludeFoldrList = p_objIncludeFolders;

				bResult = m_objReader.Scan(objDownloadParams);
			}
			catch (Exception ex)
			{
				m_objLogFile.Error(CLASS_NAME + "->" + functionName + ": " + ex.Message);
				m_objLogFile.Error("Stack Trace : " + ex.StackTrace);
			}
			return bResult;
		}

		/// <summary>
		/// Carries on the stopped scan where it stopped; returns when it ends or is stopped again.
		/// </summary>
		public bool ResumeReader()
		{
			return m_objReader != null && m_objReader.Resume();
		}

		/// <summary>
		/// Stops the scan; returns when the reader has stopped.
		/// </summary>
		public bool stop()
		{
			return m_objReader != null && m_objReader.StopProcess();
		}

		/// <summary>
		/// The reader's last error: its number and text (" Download completed successfully." after
		/// a scan that read everything).
		/// </summary>
		public void GetLastErrorCode(out string p_strErrorMsg, out int p_iErrorCode)
		{
			p_strErrorMsg = "";
			p_iErrorCode = 0;
			if (m_objReader != null)
			{
				p_iErrorCode = m_objReader.GetLastErrorCode(out p_strErrorMsg);
			}
		}

		#endregion
	}
}
