using System;
using System.Net;
using Office365EWSWriter;
using Office365ExpressMigrator.Classes;
using TORTEZA.Writer;
using TORTEZA.Writer.IMailboxWriter;
using TORTEZA.Writer.SysWriterCommon;

using log4net;

namespace Office365ExpressMigrator.Model
{
	/// <summary>
	/// Writes to the destination mailbox of one pair: makes the writer through its factory, hands
	/// on its failure events and replays the items it kept.
	/// </summary>
	internal class WriterManager
	{
		#region Declaration

		private string CLASS_NAME = "WriterManager";
		public static ILog m_objLogFile = LogManager.GetLogger("WriterManager");

		/// <summary>
		/// The writer of the pair being migrated; null until CreateWriter succeeds.
		/// </summary>
		public IMailboxWriter m_WriterObj;

		public delegate void ExportDriveFull();
		public delegate void ExportFailure(ItemInfo p_objItemInfo);

		public event ExportDriveFull eveExportDriveFull;
		public event ExportFailure eveExportFailure;

		#endregion

		#region Methods

		/// <summary>
		/// Makes the writer for the destination of the pair: the destination admin impersonating
		/// the destination user, or the destination user signing in. False when it cannot sign in.
		/// </summary>
		public bool CreateWriter(Office365Credentials p_objCredentials)
		{
			string functionName = "CreateWriter";
			m_WriterObj = null;
			try
			{
				ExchangeUserCredentials objUserInfo = new ExchangeUserCredentials();
				objUserInfo.UserAdmin = p_objCredentials.IsWithImpersonation ? new NetworkCredential(p_objCredentials.TargetO365AdminID, p_objCredentials.TargetO365AdminPass)
					: new NetworkCredential(p_objCredentials.TargetOffice365UserID, p_objCredentials.TargetOffice365UserPass);
				objUserInfo.SamAccountName = p_objCredentials.TargetOffice365UserID;

				CreateMailboxWriterParams objCreateParams = new CreateMailboxWriterParams();
				objCreateParams.tempPath = ReaderManager.GetTempFolder();
				objCreateParams.ISOffice365UserImpersonation = p_objCredentials.IsWithImpersonation;
				objCreateParams.userInfo = objUserInfo;

				m_WriterObj = new Office365EWSFactory().CreateInstance(objCreateParams);
				if (m_WriterObj != null)
				{
					m_WriterObj.OnExportFailure += delegate (ItemInfo p_objItemInfo) { eveExportFailure?.Invoke(p_objItemInfo); };
					m_WriterObj.OnExportDriveFull += delegate () { eveExportDriveFull?.Invoke(); };
				}
			}
			catch (Exception ex)
			{
				m_objLogFile.Error(CLASS_NAME + "->" + functionName + ": " + ex.Message);
				m_objLogFile.Error("Stack Trace : " + ex.StackTrace);
			}
			return m_WriterObj != null;
		}

		/// <summary>
		/// Writes again the items the writer could not save.
		/// </summary>
		public bool Resume()
		{
			return m_WriterObj != null && m_WriterObj.Resume();
		}

		#endregion
	}
}
