/*
 * Pairs source and destination accounts for two Office 365 tenants. It signs in to each tenant
 * over Exchange Web Services, lists each tenant's users through the MSOnline PowerShell module,
 * and turns the view's grid rows or a CSV file into an ExportOptions object. GetSourceUsers and
 * GetTargetUsers get user principal names from ExcutePowershellCommands. They then test each name
 * on pool threads through the service-copying AuthenticateUserImpersonation overload, and they
 * share a counter and a reset event with the callbacks that run those tests. FillDataGridView and
 * the ReadCSVFile overloads fill the view's grid and its backing tables. GetSelectedOptions reads
 * the checked rows back through checkValidEntry and rejects clashing pairs with DataTable.Select
 * filters built by EscapeFilterValue. Most failures are logged and handed back as null or false
 * instead of being thrown.
 */
using Office365ExpressMigrator.Classes;
using Office365ExpressMigrator.Classes.Common;
using SysFramework.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.Security;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

namespace Office365ExpressMigrator.Presenter
{
    /// <summary>
    /// Presenter tied to one Office365SourceView; the grid, text boxes, user lists, services and
    /// data tables it reads and fills all belong to that view instance.
    /// </summary>
    internal class Office365SourcePresenter
    {
        #region Members

        /// <summary>
        /// Prefix written before the method name in every log entry of this class; it is set once
        /// in the constructor.
        /// </summary>
        string CLASS_NAME;
        Office365ExpressMigrator.View.Office365SourceView m_objOffice365SourceView;
        /// <summary>
        /// Static, so every presenter instance writes to the same log4net logger.
        /// </summary>
        public static log4net.ILog m_objLogFile = log4net.LogManager.GetLogger("Office365SourcePresenter");

        /// <summary>
        /// Manual Reset Event
        /// </summary>
        private ManualResetEvent m_objResetEvent;

        /// <summary>
        /// Thread Count
        /// </summary>
        private int m_intThreadCount;
        #endregion

        #region Constructor

        /// <summary>
        /// Function to initialize objects
        /// </summary>
        public Office365SourcePresenter(
            Office365ExpressMigrator.View.Office365SourceView p_ObjView
            )
        {
            CLASS_NAME = "Office365SourcePresenter";
            m_objOffice365SourceView = p_ObjView;
        }
        #endregion

        #region  Methods

        /// <summary>
        /// Function to connect with Office365 account
        /// </summary>
        internal ExchangeService Authenticate(string p_Office365UserID, string p_Password, ExchangeVersion p_objExchangeVersion)
        {
            string strMethodName = "Authenticate";
            ExchangeService objOffice365Service = null;
            try
            {
                // This replaces the process-wide certificate check on ServicePointManager, so it
                // applies to every HTTPS request in the process, not only to this service. The
                // callback accepts a certificate only when there are no policy errors.
                ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
                //Create an object to access Exchange Web Service
                switch (p_objExchangeVersion)
                {
                    // Only these six versions produce a service. Any other value leaves the
                    // service null, so both later blocks are skipped and the method returns null
                    // without throwing or logging.
                    case ExchangeVersion.Exchange2007_SP1:
                        objOffice365Service = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
                        break;
                    case ExchangeVersion.Exchange2010:
                        objOffice365Service = new ExchangeService(ExchangeVersion.Exchange2010);
                        break;
                    case ExchangeVersion.Exchange2010_SP1:
                        objOffice365Service = new ExchangeService(ExchangeVersion.Exchange2010_SP1);
                        break;
                    case ExchangeVersion.Exchange2010_SP2:
                        objOffice365Service = new ExchangeService(ExchangeVersion.Exchange2010_SP2);
                        break;
                    case ExchangeVersion.Exchange2013:
                        objOffice365Service = new ExchangeService(ExchangeVersion.Exchange2013);
                        break;
                    case ExchangeVersion.Exchange2013_SP1:
                        objOffice365Service = new ExchangeService(ExchangeVersion.Exchange2013_SP1);
                        break;
                }

                // If the user ID or the password is empty, sign-in is skipped. The new service
                // then keeps a null Url, the bind below is skipped as well, and an unconfigured
                // service is returned instead of null, so a non-null result alone does not prove
                // the credentials work.
                if (objOffice365Service != null && !string.IsNullOrEmpty(p_Office365UserID) && !string.IsNullOrEmpty(p_Password))
                {
                    objOffice365Service.TraceEnabled = true;
                    // Turning off SCP lookup stops autodiscover from querying Active Directory for
                    // a service connection point.
                    objOffice365Service.EnableScpLookup = false;

                    // Set your credentials.
                    objOffice365Service.Credentials = new WebCredentials(
                        p_Office365UserID,
                        p_Password);
                    // Autodiscover resolves the EWS Url for this address and follows a redirect
                    // only when RedirectionUrlValidationCallback accepts it. An unresolved address
                    // or a refused redirect throws, and the catch turns that into null.
                    objOffice365Service.AutodiscoverUrl(p_Office365UserID, RedirectionUrlValidationCallback);

                    // The signed-in account then impersonates its own SMTP address, and
                    // autodiscover runs again with that header set, so the Url comes from the
                    // impersonated lookup.
                    objOffice365Service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, p_Office365UserID);
                    objOffice365Service.AutodiscoverUrl(p_Office365UserID, RedirectionUrlValidationCallback);
                }

                // Binding to the message folder root below is the real credential check. A wrong
                // password or an unreachable endpoint throws there, and the method returns null
                // instead of the service.
                if (objOffice365Service != null && objOffice365Service.Url != null)
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(objOffice365Service.Url);
                    if (request != null)
                    {
                        request.KeepAlive = false;
                        request.SendChunked = true;
                        request.ReadWriteTimeout = Int32.MaxValue;
                        request.Timeout = 300000; //5 mins
                        // The service timeout is in milliseconds, so 300000 gives each EWS call
                        // five minutes before it fails.
                        objOffice365Service.Timeout = 300000;
                        objOffice365Service.TraceEnabled = true;
                    }

                    // Bind to the message folder root to verify the credentials.
                    Folder folder = Folder.Bind(objOffice365Service, WellKnownFolderName.MsgFolderRoot);
                }
            }
            catch (Exception e)
            {
                // Any failure, whether in autodiscover or in the bind, is logged with its stack
                // trace and reaches the caller only as null.
                m_objLogFile.Error(CLASS_NAME + "->" + strMethodName + ": " + e.Message);
                m_objLogFile.Error("Stack Trace: " + e.StackTrace);
                return null;
            }
            return objOffice365Service;
        }

        /// <summary>
        /// Function to connect with the Office365 account using impersonation
        /// </summary>
        internal ExchangeService AuthenticateUserImpersonation(string p_impersonatedUser, string p_AdminID, string p_AdminPassword, ExchangeVersion p_serverVersion)
        {
            string strMethodName = "AuthenticateUserImpersonation";
            ExchangeService objOffice365Service = null;
            try
            {
                ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;

                //Create an object to access Exchange Web Service
                switch (p_serverVersion)
                {
                    // This uses the same version mapping as Authenticate, so an unlisted version
                    // yields a null service and a null result.
                    case ExchangeVersion.Exchange2007_SP1:
                        objOffice365Service = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
                        break;
                    case ExchangeVersion.Exchange2010:
                        objOffice365Service = new ExchangeService(ExchangeVersion.Exchange2010);
                        break;
                    case ExchangeVersion.Exchange2010_SP1:
                        objOffice365Service = new ExchangeService(ExchangeVersion.Exchange2010_SP1);
                        break;
                    case ExchangeVersion.Exchange2010_SP2:
                        objOffice365Service = new ExchangeService(ExchangeVersion.Exchange2010_SP2);
                        break;
                    case ExchangeVersion.Exchange2013:
                        objOffice365Service = new ExchangeService(ExchangeVersion.Exchange2013);
                        break;
                    case ExchangeVersion.Exchange2013_SP1:
                        objOffice365Service = new ExchangeService(ExchangeVersion.Exchange2013_SP1);
                        break;
                }

                // Both admin fields are required. If either is empty, the service is returned with
                // no credentials and no Url instead of null.
                if (objOffice365Service != null && !string.IsNullOrEmpty(p_AdminID) && !string.IsNullOrEmpty(p_AdminPassword))
                {
                    objOffice365Service.TraceEnabled = true;
                    objOffice365Service.EnableScpLookup = false;

                    // Set your credentials.
                    objOffice365Service.Credentials = new WebCredentials(
                        p_AdminID,
                        p_AdminPassword);
                    // Autodiscover runs first for the admin address, so when no user is to be
                    // impersonated the Url points at the admin's endpoint.
                    objOffice365Service.AutodiscoverUrl(p_AdminID, RedirectionUrlValidationCallback);

                    // When a user is given, impersonation is set and autodiscover repeats for that
                    // user, replacing the Url with the one for the impersonated mailbox. No folder
                    // is bound here, so success means only that autodiscover worked, not that a
                    // mailbox call will.
                    if (!string.IsNullOrEmpty(p_impersonatedUser))
                    {
                        objOffice365Service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, p_impersonatedUser);
                        objOffice365Service.AutodiscoverUrl(p_impersonatedUser, RedirectionUrlValidationCallback);
                    }

                    // Url is non-null here only after a successful autodiscover, because a failed
                    // one throws first, so the timeout setup runs only on the signed-in path.
                    if (objOffice365Service != null && objOffice365Service.Url != null)
                    {
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(objOffice365Service.Url);
                        if (request != null)
                        {
                            request.KeepAlive = false;
                            request.SendChunked = true;
                            request.ReadWriteTimeout = Int32.MaxValue;
                            request.Timeout = 300000; //5 mins
                            objOffice365Service.Timeout = 300000;
                            objOffice365Service.TraceEnabled = true;
                        }
                    }
                }
            }
            catch (AutodiscoverLocalException e)
            {
                // Autodiscover failures and all other exceptions are handled the same way: they
                // are logged, and then null is returned.
                m_objLogFile.Error(CLASS_NAME + "->" + strMethodName + ": " + e.Message);
                m_objLogFile.Error("Stack Trace: " + e.StackTrace);
                return null;
            }
            catch (Exception e)
            {
                m_objLogFile.Error(CLASS_NAME + "->" + strMethodName + ": " + e.Message);
                m_objLogFile.Error("Stack Trace: " + e.StackTrace);
                return null;
            }
            return objOffice365Service;
        }

        /// <summary>
        /// Function to try connecting Impersonated user
        /// </summary>
        /// <param name="p_ExchangeService"></param>
        /// <param name="p_ImpersonatedUser"></param>
        internal bool AuthenticateUserImpersonation(ExchangeService p_ExchangeService, string p_ImpersonatedUser)
        {
            bool retVal = false;
            string strMethodName = "AuthenticateUserImpersonation";
            try
            {
                // A null service or an empty user name returns false without writing anything to
                // the log.
                if (p_ExchangeService != null && !string.IsNullOrEmpty(p_ImpersonatedUser))
                {
                    // Each lookup works on its own service object with the same sign-in, so that
                    // lookups on other threads and the given service keep their impersonation and Url.
                    ExchangeService objService = new ExchangeService(p_ExchangeService.RequestedServerVersion);
                    // The SCP setting and credentials are copied from the given service, and the
                    // version comes from RequestedServerVersion, so the copy signs in the same way
                    // and uses the same EWS schema.
                    objService.EnableScpLookup = p_ExchangeService.EnableScpLookup;
                    objService.Credentials = p_ExchangeService.Credentials;
                    objService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, p_ImpersonatedUser);
                    // Only the outcome matters. The new service is dropped, and true means
                    // autodiscover found an endpoint for that address under the shared
                    // credentials. Any exception leaves the result false.
                    objService.AutodiscoverUrl(p_ImpersonatedUser, RedirectionUrlValidationCallback);
                    retVal = true;
                }
            }
            catch (Exception e)
            {
                m_objLogFile.Error(CLASS_NAME + "->" + strMethodName + ": " + e.Message);
                m_objLogFile.Error("Stack Trace: " + e.StackTrace);
            }
            return retVal;
        }

        /// <summary>
        /// Function to fill User File grid view
        /// </summary>
        internal void FillDataGridView()
        {
            string strMethodName = "FillDataGridView";

            try
            {
                // Appends one row per found source user without clearing the grid first, so rows
                // already shown stay. A null or empty list adds nothing.
                if (m_objOffice365SourceView.m_SourceImpersonatedUsers != null && m_objOffice365SourceView.m_SourceImpersonatedUsers.Count > 0)
                {
                    foreach (string user in m_objOffice365SourceView.m_SourceImpersonatedUsers)
                    {
                        // Cell values go in by position: an unchecked box, the source ID, and an
                        // empty destination ID.
                        m_objOffice365SourceView.dataGridUserList.Rows.Add(false, user, "");
                    }
                }
            }
            catch (Exception e)
            {
                m_objLogFile.Error(CLASS_NAME + "->" + strMethodName + ": " + e.Message);
                m_objLogFile.Error("Stack Trace: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Function to get selected options
        /// </summary>
        /// <returns></returns>
        internal bool GetSelectedOptions(out ExportOptions p_objExpOptions)
        {
            string strMethodName = "ReadCSVFile";
            bool bResult = false;
            // The out parameter is assigned before the try, so callers get an object even when an
            // alert or an exception makes the method return false.
            p_objExpOptions = new ExportOptions();
            try
            {
                // The radio button picks the mode. With impersonation, rows hold only the two user
                // IDs, and the admin pairs from the text boxes are copied into the options.
                // Without it, each row carries its own source and destination passwords.
                if (m_objOffice365SourceView.RdBtnWithImp.Checked)
                {
                    p_objExpOptions = new ExportOptions(true);
                    p_objExpOptions.IsWithImpersonation = true;

                    if (!string.IsNullOrEmpty(m_objOffice365SourceView.TxtBoxSourceEmail.Text) && !string.IsNullOrEmpty(m_objOffice365SourceView.TxtBoxSourcePass.Text))
                    {
                        // The typed admin e-mail and password must match the pair stored on the
                        // view exactly, case-sensitively. Any difference shows the invalid-source
                        // alert and returns false.
                        if (m_objOffice365SourceView.TxtBoxSourceEmail.Text != m_objOffice365SourceView.m_SourceAdminEmail
                           || m_objOffice365SourceView.TxtBoxSourcePass.Text != m_objOffice365SourceView.m_SourceAdminPass)
                        {
                            SysUtil.ShowAlert(MessageClass.PRODUCT_TITLE_WITHOUT_VERSION, MessageClass.INVALID_SOURCE_CREDENTIALS, Choice.OK, IconType.Error);
                            return bResult;
                        }

                        p_objExpOptions.SourceO365AdminID = m_objOffice365SourceView.TxtBoxSourceEmail.Text;
                        p_objExpOptions.SourceO365AdminPassword = m_objOffice365SourceView.TxtBoxSourcePass.Text;
                    }
                    else
                    {
                        SysUtil.ShowAlert(MessageClass.PRODUCT_TITLE_WITHOUT_VERSION, MessageClass.INVALID_SOURCE_CREDENTIALS, Choice.OK, IconType.Error);
                        return bResult;
                    }

                    // The destination admin pair goes through the same empty check and exact-match
                    // check, and a failure shows the invalid-destination alert instead.
                    if (!string.IsNullOrEmpty(m_objOffice365SourceView.TxtBoxTargetEmail.Text) && !string.IsNullOrEmpty(m_objOffice365SourceView.TxtBoxTargetPass.Text))
                    {
                        if (m_objOffice365SourceView.TxtBoxTargetEmail.Text != m_objOffice365SourceView.m_TargetAdminEmail
                            || m_objOffice365SourceView.TxtBoxTargetPass.Text != m_objOffice365SourceView.m_TargetAdminPass)
                        {
                            SysUtil.ShowAlert(MessageClass.PRODUCT_TITLE_WITHOUT_VERSION, MessageClass.INVALID_DESTINATION_CREDENTIALS, Choice.OK, IconType.Error);
                            return bResult;
                        }

                        p_objExpOptions.TargetO365AdminID = m_objOffice365SourceView.TxtBoxTargetEmail.Text;
                        p_objExpOptions.TargetO365AdminPassword = m_objOffice365SourceView.TxtBoxTargetPass.Text;
                    }
                    else
                    {
                        SysUtil.ShowAlert(MessageClass.PRODUCT_TITLE_WITHOUT_VERSION, MessageClass.INVALID_DESTINATION_CREDENTIALS, Choice.OK, IconType.Error);
                        return bResult;
                    }

                    // The view's impersonation table is rebuilt from scratch and also serves as
                    // the list of rows accepted so far, which the clash filter below searches. An
                    // early return leaves both this table and the options only partly filled.
                    m_objOffice365SourceView.m_objImpersonatedDT.Rows.Clear();

                    foreach (DataGridViewRow dr in m_objOffice365SourceView.dataGridUserList.Rows)
                    {
                        // A new row is created for every grid row, but it is added only when the
                        // grid row is checked and complete.
                        DataRow drNew = p_objExpOptions.WithImpersonationDataTable.NewRow();

                        // With false, checkValidEntry needs only the two ID cells. Unchecked or
                        // incomplete rows, including blank ones, are skipped without any message.
                        if (checkValidEntry(dr, false))
                        {
                            drNew["SourceOffice365UserID"] = dr.Cells["SourceOffice365UserID"].Value;
                            drNew["DestinationOffice365UserID"] = dr.Cells["DestinationOffice365UserID"].Value;

                            // The filter finds a clash when this row's destination is already a
                            // source, its source is already a source, or its source is already a
                            // destination. With A→B accepted, B→C hits the third test, C→A hits
                            // the first, and A→C hits the second. Single quotes in IDs are
                            // doubled, so they cannot end the filter literal.
                            DataRow[] drDatas = m_objOffice365SourceView.m_objImpersonatedDT.Select("SourceOffice365UserID='" + EscapeFilterValue(dr.Cells["DestinationOffice365UserID"].Value.ToString()) + "' OR SourceOffice365UserID='" + EscapeFilterValue(dr.Cells["SourceOffice365UserID"].Value.ToString()) + "' OR DestinationOffice365UserID='" + EscapeFilterValue(dr.Cells["SourceOffice365UserID"].Value.ToString()) + "'");

                            // A row that maps an ID to itself stops the whole read with its own
                            // alert, even if it would also clash.
                            if (dr.Cells["SourceOffice365UserID"].Value.ToString() == dr.Cells["DestinationOffice365UserID"].Value.ToString())
                            {
                                SysUtil.ShowAlert(MessageClass.PRODUCT_TITLE_WITHOUT_VERSION, MessageClass.SAME_SOURCE_AND_TARGET, Choice.OK, IconType.Error);
                                return bResult;
                            }

                            // A row with no clash is stored in both the view table, marked true,
                            // and the options table.
                            if (drDatas.Length == 0)
                            {
                                m_objOffice365SourceView.m_objImpersonatedDT.Rows.Add(true, dr.Cells["SourceOffice365UserID"].Value.ToString(), dr.Cells["DestinationOffice365UserID"].Value.ToString());
                                p_objExpOptions.WithImpersonationDataTable.Rows.Add(drNew);
                            }
                            else
                            {
                                SysUtil.ShowAlert(MessageClass.PRODUCT_TITLE_WITHOUT_VERSION, MessageClass.DUPLICATE_SOURCE_OR_TARGET, Choice.OK, IconType.Error);
                                return bResult;
                            }
                        }
                    }

                    // The checked rows must give at least one pair; otherwise the
                    // select-at-least-one alert shows and false is returned.
                    if (p_objExpOptions.WithImpersonationDataTable.Rows.Count == 0)
                    {
                        SysUtil.ShowAlert(MessageClass.PRODUCT_TITLE_WITHOUT_VERSION, MessageClass.SELECT_ATLEAST_ONE_USER, Choice.OK, IconType.Error);
                        return bResult;
                    }
                }
                else
                {
                    // No admin credentials are collected in this mode, because every pair carries
                    // both of its passwords.
                    p_objExpOptions = new ExportOptions();
                    p_objExpOptions.IsWithImpersonation = false;

                    m_objOffice365SourceView.m_objWithoutImpersonatedDT.Rows.Clear();

                    foreach (DataGridViewRow dr in m_objOffice365SourceView.dataGridUserList.Rows)
                    {
                        DataRow drNew = p_objExpOptions.WithoutImpersonationDataTable.NewRow();

                        // With true, checkValidEntry also requires both password cells to be
                        // non-empty.
                        if (checkValidEntry(dr, true))
                        {
                            drNew["SourceOffice365UserID"] = dr.Cells["SourceOffice365UserID"].Value;
                            drNew["SourcePassword"] = dr.Cells["SourcePassword"].Value;
                            drNew["DestinationOffice365UserID"] = dr.Cells["DestinationOffice365UserID"].Value;
                            drNew["DestinationPassword"] = dr.Cells["DestinationPassword"].Value;

                            // This is the same three-way clash filter as in the impersonation
                            // branch, run against the table of rows that carry passwords.
                            DataRow[] drDatas = m_objOffice365SourceView.m_objWithoutImpersonatedDT.Select("SourceOffice365UserID='" + EscapeFilterValue(dr.Cells["DestinationOffice365UserID"].Value.ToString()) + "' OR SourceOffice365UserID='" + EscapeFilterValue(dr.Cells["SourceOffice365UserID"].Value.ToString()) + "' OR DestinationOffice365UserID='" + EscapeFilterValue(dr.Cells["SourceOffice365UserID"].Value.ToString()) + "'");

                            if (dr.Cells["SourceOffice365UserID"].Value.ToString() == dr.Cells["DestinationOffice365UserID"].Value.ToString())
                            {
                                SysUtil.ShowAlert(MessageClass.PRODUCT_TITLE_WITHOUT_VERSION, MessageClass.SAME_SOURCE_AND_TARGET, Choice.OK, IconType.Error);
                                return bResult;
                            }

                            if (drDatas.Length == 0)
                            {
                                m_objOffice365SourceView.m_objWithoutImpersonatedDT.Rows.Add(true, dr.Cells["SourceOffice365UserID"].Value.ToString(), dr.Cells["SourcePassword"].Value.ToString(), dr.Cells["DestinationOffice365UserID"].Value.ToString(), dr.Cells["DestinationPassword"].Value.ToString());
                                p_objExpOptions.WithoutImpersonationDataTable.Rows.Add(drNew);
                            }
                            else
                            {
                                SysUtil.ShowAlert(MessageClass.PRODUCT_TITLE_WITHOUT_VERSION, MessageClass.DUPLICATE_SOURCE_OR_TARGET, Choice.OK, IconType.Error);
                                return bResult;
                            }

                        }
                    }

                    if (p_objExpOptions.WithoutImpersonationDataTable.Rows.Count == 0)
                    {
                        SysUtil.ShowAlert(MessageClass.PRODUCT_TITLE_WITHOUT_VERSION, MessageClass.SELECT_ATLEAST_ONE_USER, Choice.OK, IconType.Error);
                        return bResult;
                    }
                }

                // Reached only when every checked row passed and at least one row was accepted.
                bResult = true;
            }
            catch (Exception e)
            {
                m_objLogFile.Error(CLASS_NAME + "-> " + strMethodName + ": " + e.Message);
                m_objLogFile.Error("Stack Trace: " + e.StackTrace);
            }
            return bResult;
        }

        /// <summary>
        /// Function to check valid entry in grid
        /// </summary>
        /// <param name="p_objRow"></param>
        /// <returns></returns>
        private bool checkValidEntry(DataGridViewRow p_objRow, bool p_IsWithoutImpersonation)
        {
            bool bResult = false;

            try
            {
                if (p_IsWithoutImpersonation)
                {
                    // Null cells return false before ToString is called on them, which covers
                    // blank rows added to the grid.
                    if (p_objRow.Cells["SourceOffice365UserID"].Value == null || p_objRow.Cells["SourcePassword"].Value == null || p_objRow.Cells["DestinationOffice365UserID"].Value == null || p_objRow.Cells["DestinationPassword"].Value == null)
                    {
                        return bResult;
                    }

                    // Column1 is unboxed to Boolean. A null there throws, and the empty catch
                    // turns that, like a missing column name, into false. A row counts only when
                    // it is checked and every needed cell is non-empty; a value of only spaces
                    // still counts.
                    if ((Boolean)p_objRow.Cells["Column1"].Value && !string.IsNullOrEmpty(p_objRow.Cells["SourceOffice365UserID"].Value.ToString())
                        && !string.IsNullOrEmpty(p_objRow.Cells["SourcePassword"].Value.ToString()) && !string.IsNullOrEmpty(p_objRow.Cells["DestinationOffice365UserID"].Value.ToString())
                        && !string.IsNullOrEmpty(p_objRow.Cells["DestinationPassword"].Value.ToString()))
                    {
                        return bResult = true;
                    }
                }
                else
                {
                    // Impersonation rows need only the two ID cells to be non-null and non-empty.
                    if (p_objRow.Cells["SourceOffice365UserID"].Value == null || p_objRow.Cells["DestinationOffice365UserID"].Value == null)
                    {
                        return bResult;
                    }

                    if ((Boolean)p_objRow.Cells["Column1"].Value && !string.IsNullOrEmpty(p_objRow.Cells["SourceOffice365UserID"].Value.ToString())
                        && !string.IsNullOrEmpty(p_objRow.Cells["DestinationOffice365UserID"].Value.ToString()))
                    {
                        return bResult = true;
                    }
                }
            }
            catch (Exception)
            { }
            return bResult;
        }

        /// <summary>
        /// Function to get Source Users
        /// </summary>
        internal void GetSourceUsers()
        {
            string strMethodName = "GetSourceUsers";

            try
            {
                // Nothing runs unless the view already holds a source service. The MSOnline
                // listing uses the source admin pair stored on the view, not the service's own
                // credentials.
                if (m_objOffice365SourceView.m_objSourceService != null)
                {
                    Collection<PSObject> psObjects = ExcutePowershellCommands(m_objOffice365SourceView.m_SourceAdminEmail, m_objOffice365SourceView.m_SourceAdminPass);
                    // A null result, which comes from a connect error or a listing error, leaves
                    // the user list unchanged.
                    if (psObjects != null)
                    {
                        // The event and the counter are fields shared with the callbacks and with
                        // GetTargetUsers, which resets them the same way, so the two runs must not
                        // overlap on one presenter.
                        m_objResetEvent = new System.Threading.ManualResetEvent(false);

                        m_intThreadCount = 0;

                        foreach (PSObject psObject in psObjects)
                        {
                            // Users without a UserPrincipalName are skipped and never counted.
                            if (psObject.Properties["UserPrincipalName"].Value != null)
                            {
                                ThreadParams objThreadParams = new ThreadParams();
                                objThreadParams.m_objExchangeService = m_objOffice365SourceView.m_objSourceService;
                                objThreadParams.m_ImpersonatedUser = psObject.Properties["UserPrincipalName"].Value.ToString();

                                // The counter includes the lookup about to be queued, so reaching
                                // 2 means one lookup is still running and the loop waits for it to
                                // finish. Source lookups therefore run one at a time.
                                if (Interlocked.Increment(ref m_intThreadCount) >= 2)
                                {
                                    // Resetting before the wait stops an earlier Set from letting
                                    // WaitOne return at once. The loop also rechecks the counter
                                    // after each wake.
                                    m_objResetEvent.Reset();
                                    while (m_intThreadCount >= 2)
                                    {
                                        m_objResetEvent.WaitOne();
                                    }
                                }

                                //Invoke Callback method
                                ThreadPool.QueueUserWorkItem(new WaitCallback(SourceThreadPoolCallBack), objThreadParams);
                            }
                        }

                        // After the last lookup is queued, the method blocks until every callback
                        // has brought the counter back to 0, so the user list is complete when it
                        // returns.
                        while (m_intThreadCount > 0)
                        {
                            m_objResetEvent.WaitOne();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_objLogFile.Error(CLASS_NAME + "->" + strMethodName + ": " + e.Message);
                m_objLogFile.Error("Stack Trace: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Function to get source user using thread pool callback
        /// </summary>
        /// <param name="p_objThreadParams"></param>
        private void SourceThreadPoolCallBack(object p_objThreadParams)
        {
            string strMethodName = "SourceThreadPoolCallBack";

            // The cast expects the work item to have been queued with a ThreadParams.
            ThreadParams objThreadParams = (ThreadParams)p_objThreadParams;
            try
            {
                // A user is kept only if autodiscover succeeds for that address under the
                // service's credentials.
                if (AuthenticateUserImpersonation(objThreadParams.m_objExchangeService, objThreadParams.m_ImpersonatedUser))
                {
                    m_objOffice365SourceView.m_SourceImpersonatedUsers.Add(objThreadParams.m_ImpersonatedUser);
                }
            }
            catch (Exception e)
            {
                m_objLogFile.Error(CLASS_NAME + "->" + strMethodName + ": " + e.Message);
                m_objLogFile.Error("Stack Trace: " + e.StackTrace);
            }
            finally
            {
                // The finally block always decrements and signals, even after an exception, so a
                // failed lookup still frees its slot and the waiting loops can move on.
                Interlocked.Decrement(ref m_intThreadCount);
                m_objResetEvent.Set();
            }
        }

        /// <summary>
        /// Function to get Target Users
        /// </summary>
        internal void GetTargetUsers()
        {
            string strMethodName = "GetTargetUsers";
            try
            {
                // Follows the same flow as GetSourceUsers, but against the target service and the
                // target admin pair stored on the view.
                if (m_objOffice365SourceView.m_objTargetService != null)
                {
                    Collection<PSObject> psObjects = ExcutePowershellCommands(m_objOffice365SourceView.m_TargetAdminEmail, m_objOffice365SourceView.m_TargetAdminPass);
                    if (psObjects != null)
                    {
                        m_objResetEvent = new System.Threading.ManualResetEvent(false);

                        m_intThreadCount = 0;

                        foreach (PSObject psObject in psObjects)
                        {
                            if (psObject.Properties["UserPrincipalName"].Value != null)
                            {
                                ThreadParams objThreadParams = new ThreadParams();
                                objThreadParams.m_objExchangeService = m_objOffice365SourceView.m_objTargetService;
                                objThreadParams.m_ImpersonatedUser = psObject.Properties["UserPrincipalName"].Value.ToString();

                                // The limit here is 5. Counting the pending lookup, up to four run
                                // at once; for example, the fifth user waits until one of the
                                // first four finishes.
                                if (Interlocked.Increment(ref m_intThreadCount) >= 5)
                                {
                                    m_objResetEvent.Reset();
                                    while (m_intThreadCount >= 5)
                                    {
                                        m_objResetEvent.WaitOne();
                                    }
                                }

                                //Invoke Callback method
                                ThreadPool.QueueUserWorkItem(new WaitCallback(TargetThreadPoolCallBack), objThreadParams);
                            }
                        }

                        // Waits for every remaining target lookup before returning, so the target
                        // list is complete.
                        while (m_intThreadCount > 0)
                        {
                            m_objResetEvent.WaitOne();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_objLogFile.Error(CLASS_NAME + "->" + strMethodName + ": " + e.Message);
                m_objLogFile.Error("Stack Trace: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Function to get target user using thread pool callback
        /// </summary>
        /// <param name="p_objThreadParams"></param>
        private void TargetThreadPoolCallBack(object p_objThreadParams)
        {
            string strMethodName = "TargetThreadPoolCallBack";

            ThreadParams objThreadParams = (ThreadParams)p_objThreadParams;
            try
            {
                // A target user is recorded only when the impersonated autodiscover for it
                // succeeds.
                if (AuthenticateUserImpersonation(objThreadParams.m_objExchangeService, objThreadParams.m_ImpersonatedUser))
                {
                    // Up to four lookups run on pool threads at once, and a List is not safe for
                    // concurrent adds.
                    lock (m_objOffice365SourceView.m_TargetImpersonatedUsers)
                    {
                        m_objOffice365SourceView.m_TargetImpersonatedUsers.Add(objThreadParams.m_ImpersonatedUser);
                    }
                }
            }
            catch (Exception e)
            {
                m_objLogFile.Error(CLASS_NAME + "->" + strMethodName + ": " + e.Message);
                m_objLogFile.Error("Stack Trace: " + e.StackTrace);
            }
            finally
            {
                // Like the source callback, this always frees its slot and signals, whatever the
                // lookup's outcome.
                Interlocked.Decrement(ref m_intThreadCount);
                m_objResetEvent.Set();
            }
        }

        /// <summary>
        /// Function to read CSV file of users without impersonation
        /// </summary>
        internal void ReadCSVFile(string p_CSV_Path)
        {
            string strMethodName = "ReadCSVFile";
            string line;
            StreamReader objStreamReader = null;

            try
            {
                // The using block closes the file on every exit, including the early returns after
                // a bad header.
                using (objStreamReader = new StreamReader(p_CSV_Path))
                {
                    line = objStreamReader.ReadLine();

                    // Lines are split on every comma with no handling of quotes, so a value that
                    // contains a comma shifts the fields that follow it.
                    string[] arrHeaders = line.Split(',');
                    // The header must have exactly four fields whose text matches these names
                    // exactly and in this order; extra spaces fail the comparison.
                    if (arrHeaders != null && arrHeaders.Count() == 4)
                    {
                        if (arrHeaders[0] != "Source Office365 ID" || arrHeaders[1] != "Source Office365 Password"
                            || arrHeaders[2] != "Destination Office365 ID" || arrHeaders[3] != "Destination Office365 Password")
                        {
                            SysUtil.ShowAlert(MessageClass.PRODUCT_TITLE_WITHOUT_VERSION, "Please select valid csv file.", Choice.OK, IconType.Error);
                            return;
                        }
                    }
                    else
                    {
                        SysUtil.ShowAlert(MessageClass.PRODUCT_TITLE_WITHOUT_VERSION, "Please select valid csv file.", Choice.OK, IconType.Error);
                        return;
                    }

                    // The grid and the table are cleared only after the header passes, so a
                    // rejected file leaves the current rows in place.
                    line = objStreamReader.ReadLine();

                    m_objOffice365SourceView.dataGridUserList.Rows.Clear();
                    m_objOffice365SourceView.m_objWithoutImpersonatedDT.Rows.Clear();

                    while (line != null)
                    {
                        string[] arrData = line.Split(',');
                        // A row is skipped without any message when a field is missing or empty or
                        // when the source equals the destination.
                        if (arrData != null && arrData.Count() >= 4 && !string.IsNullOrEmpty(arrData[0]) && !string.IsNullOrEmpty(arrData[1]) && !string.IsNullOrEmpty(arrData[2]) && !string.IsNullOrEmpty(arrData[3]) && arrData[0] != arrData[2])
                        {
                            //Check if Source and Target is already exits as a source
                            DataRow[] drDatas = m_objOffice365SourceView.m_objWithoutImpersonatedDT.Select("SourceOffice365UserID='" + EscapeFilterValue(arrData[0]) + "' OR SourceOffice365UserID='" + EscapeFilterValue(arrData[2]) + "' OR DestinationOffice365UserID='" + EscapeFilterValue(arrData[0]) + "'");

                            // Rows that clash with an earlier accepted row, under the same
                            // three-way filter GetSelectedOptions uses, are also dropped silently,
                            // so the first occurrence wins. Fields after the fourth are ignored.
                            if (drDatas.Length == 0)
                            {
                                // Loaded rows start unchecked in both the grid and the table, so
                                // the user must tick them before GetSelectedOptions accepts them.
                                m_objOffice365SourceView.dataGridUserList.Rows.Add(false, arrData[0], arrData[1], arrData[2], arrData[3]);
                                m_objOffice365SourceView.m_objWithoutImpersonatedDT.Rows.Add(false, arrData[0], arrData[1], arrData[2], arrData[3]);
                            }
                        }

                        line = objStreamReader.ReadLine();
                    }

                    // One blank row follows the data, and checkValidEntry skips it because its
                    // cells are null.
                    m_objOffice365SourceView.dataGridUserList.Rows.Add();
                }
            }
            catch (Exception e)
            {
                // A file locked by another program is recognised by matching text in the exception
                // message. Other errors are only logged and show no alert.
                if (e.Message.Contains("The process cannot access the file"))
                {
                    SysUtil.ShowAlert(MessageClass.PRODUCT_TITLE_WITHOUT_VERSION, "Please close the csv file \"" + p_CSV_Path + "\".", Choice.OK, IconType.Error);
                }
                m_objLogFile.Error(CLASS_NAME + "-> " + strMethodName + ": " + e.Message);
                m_objLogFile.Error("Stack Trace: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Function to read CSV file of users with impersonation
        /// </summary>
        internal void ReadCSVFile(string p_CSV_Path, bool p_WithImpersonation)
        {
            string strMethodName = "ReadCSVFile";
            string line;
            StreamReader objStreamReader = null;

            try
            {
                // Passing false does nothing, leaving the grid and the table as they were.
                if (p_WithImpersonation)
                {
                    using (objStreamReader = new StreamReader(p_CSV_Path))
                    {
                        line = objStreamReader.ReadLine();

                        string[] arrHeaders = line.Split(',');
                        // This format needs exactly two header fields with these names, again
                        // compared exactly and in order.
                        if (arrHeaders != null && arrHeaders.Count() == 2)
                        {
                            if (arrHeaders[0] != "Source Office365 User ID" || arrHeaders[1] != "Destination Office365 User ID")
                            {
                                SysUtil.ShowAlert(MessageClass.PRODUCT_TITLE_WITHOUT_VERSION, "Please select valid csv file.", Choice.OK, IconType.Error);
                                return;
                            }
                        }
                        else
                        {
                            SysUtil.ShowAlert(MessageClass.PRODUCT_TITLE_WITHOUT_VERSION, "Please select valid csv file.", Choice.OK, IconType.Error);
                            return;
                        }

                        // As in the four-column reader, the existing rows are cleared only after
                        // the header passes.
                        line = objStreamReader.ReadLine();

                        m_objOffice365SourceView.dataGridUserList.Rows.Clear();
                        m_objOffice365SourceView.m_objImpersonatedDT.Rows.Clear();

                        while (line != null)
                        {
                            string[] arrData = line.Split(',');
                            // Rows with a missing or empty field, or with the same source and
                            // destination, are dropped without a message.
                            if (arrData != null && arrData.Count() >= 2 && !string.IsNullOrEmpty(arrData[0]) && !string.IsNullOrEmpty(arrData[1]) && arrData[0] != arrData[1])
                            {
                                //Check if Source and Target is already exits as a source
                                DataRow[] drDatas = m_objOffice365SourceView.m_objImpersonatedDT.Select("SourceOffice365UserID='" + EscapeFilterValue(arrData[0]) + "' OR SourceOffice365UserID='" + EscapeFilterValue(arrData[1]) + "' OR DestinationOffice365UserID='" + EscapeFilterValue(arrData[0]) + "'");

                                // Clashing rows are skipped silently, with the first occurrence
                                // kept, just as in the four-column reader.
                                if (drDatas.Length == 0)
                                {
                                    m_objOffice365SourceView.dataGridUserList.Rows.Add(false, arrData[0], arrData[1]);
                                    m_objOffice365SourceView.m_objImpersonatedDT.Rows.Add(false, arrData[0], arrData[1]);
                                }
                            }

                            line = objStreamReader.ReadLine();
                        }

                        // A trailing blank row is added, which checkValidEntry ignores because its
                        // cells are null.
                        m_objOffice365SourceView.dataGridUserList.Rows.Add();
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("The process cannot access the file"))
                {
                    SysUtil.ShowAlert(MessageClass.PRODUCT_TITLE_WITHOUT_VERSION, "Please close the csv file \"" + p_CSV_Path + "\".", Choice.OK, IconType.Error);
                }
                m_objLogFile.Error(CLASS_NAME + "-> " + strMethodName + ": " + e.Message);
                m_objLogFile.Error("Stack Trace: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Excute Powershell command to get all the users
        /// </summary>
        internal Collection<PSObject> ExcutePowershellCommands(string p_AdminUserID, string p_AdminPass)
        {
            string strMethodName = "ExcutePowershellCommands";
            Collection<PSObject> psObjects = null;

            try
            {
                //Import Session State
                var initialState = InitialSessionState.CreateDefault();
                // The MSOnline module is imported into the initial state, so its cmdlets are
                // available as soon as the runspace opens.
                initialState.ImportPSModule(new string[] { "MSOnline" });

                //prepare user credentials to connect to MsolService
                var securePassword = new SecureString();
                // The password is copied into a SecureString one character at a time, as
                // PSCredential requires. A null password throws here, and the method returns null.
                foreach (char c in p_AdminPass)
                {
                    securePassword.AppendChar(c);
                }
                var livecred = new PSCredential(p_AdminUserID, securePassword);

                // Create PowerShell connect command
                Command connectCmd = new Command("Connect-MsolService");
                connectCmd.Parameters.Add(new CommandParameter("Credential", livecred));

                // Create PowerShell get user command
                Command getUserCmd = new Command("Get-MsolUser");

                Runspace runspace = null;
                // Both commands run in order in this one runspace, so Get-MsolUser runs in the
                // session that Connect-MsolService connected.
                using (runspace = RunspaceFactory.CreateRunspace(initialState))
                {
                    runspace.Open();

                    // Iterate through connection flow and get user commands
                    foreach (var command in new[] { connectCmd, getUserCmd })
                    {
                        // Create pipeline and load command
                        Pipeline pipeline = runspace.CreatePipeline();
                        pipeline.Commands.Add(command);

                        // Run the command
                        psObjects = pipeline.Invoke();

                        // Any record on the error stream, even a non-terminating one, makes the
                        // method return null for either command. Returning inside the using block
                        // still disposes the runspace.
                        Collection<object> errors = pipeline.Error.ReadToEnd();
                        if (errors.Count > 0)
                        {
                            if (command == connectCmd)
                            {
                                return null;
                            }
                            else if (command == getUserCmd)
                            {
                                return null;
                            }
                        }
                    }
                    runspace.Close();
                }
                // psObjects holds the output of the last command, Get-MsolUser, so the caller
                // receives the user objects and not the connect result.
                return psObjects;
            }
            catch (Exception e)
            {
                m_objLogFile.Error(CLASS_NAME + "->" + strMethodName + ": " + e.Message);
                m_objLogFile.Error("Stack Trace: " + e.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Function to escape a value used in a row filter expression
        /// </summary>
        /// <param name="p_Value"></param>
        /// <returns></returns>
        private static string EscapeFilterValue(string p_Value)
        {
            // Single quotes are doubled so the value stays inside the quoted literal of a
            // DataTable.Select filter; for example, a'b becomes a''b. A null value is returned
            // unchanged.
            return p_Value == null ? p_Value : p_Value.Replace("'", "''");
        }

        /// <summary>
        /// Function to validate server certificates
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        private bool RemoteCertificateValidationCallback(
           Object sender,
           X509Certificate certificate,
           X509Chain chain,
           SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a certificate only when there are no chain, name or availability errors,
            // which is the same outcome as default validation.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Function to define custom url
        /// </summary>
        /// <param name="redirectionUrl"></param>
        /// <returns></returns>
        private bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            // Autodiscover may follow a redirect only to this one address, compared as an exact,
            // case-sensitive string; any other redirect is refused.
            return redirectionUrl == "https://autodiscover-s.outlook.com/autodiscover/autodiscover.xml";
        }
        #endregion
    }
}
