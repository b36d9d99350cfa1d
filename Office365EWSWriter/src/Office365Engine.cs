/*
 * Writes items from a generic messaging model into an Exchange mailbox through the EWS Managed
 * API. Authenticate builds an ExchangeService for a chosen version, finds its endpoint by
 * Autodiscover and checks the login by binding the message folder root. That service is then
 * passed to the AddFolder overloads, which create or find target folders, and to addItem, which
 * converts one item by its runtime type and saves it with retries. A pause section appends items
 * to a binary file and later replays them through an event. That section shares a counter and a
 * stop flag, and one static logger serves the class.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using TORTEZA.Writer;
using TORTEZA.SysMessagingItems;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Exchange.WebServices.Autodiscover;
using Logger;
using System.Threading;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Folder = Microsoft.Exchange.WebServices.Data.Folder;
using Recurrence = Microsoft.Exchange.WebServices.Data.Recurrence;

namespace Office365EWSWriter
{
    /// <summary>
    /// This class will call the Office365Engine class and consumes required functionalities.
    /// </summary>
    public class Office365Engine
    {
        #region Variables Declarations

        /// <summary>
        /// Instance of ExceptionLogger class
        /// </summary>
        public static ExceptionLogger m_objLogFile;

        /// <summary>
        /// array of Items
        /// </summary>
        List<Item> m_ObjArrOfItems;

        /// <summary>
        /// Current Folder ID instance of FolderID class
        /// </summary>
        public FolderId m_CurrentFolderID;

        /// <summary>
        /// Set to true by SeriliazeFailedObject at the start of every call, even when the write
        /// then fails. Nothing in this class sets it back to false, so whoever resumes the export
        /// has to clear it.
        /// </summary>
        public bool m_IsPaused;

        /// <summary>
        /// Handler type for items read back from the pause file. DeSerializeObjects calls it once
        /// per item, in the order the items were written, on the thread doing the reading.
        /// </summary>
        public delegate void ExportDeserialisedObj(SerializeParams p_objSerializeParams);

        /// <summary>
        /// Raised by DeSerializeObjects for each item it reads back. If no handler is attached, the
        /// items are still read and dropped, and the file is deleted all the same.
        /// </summary>
        public event ExportDeserialisedObj eve_ExportDeserialisedObj;

        /// <summary>
        /// Becomes true after SeriliazeFailedObject has written at least one item to the pause
        /// file. Only a successful Serialize call sets it.
        /// </summary>
        private bool m_isItemSerialised;
        /// <summary>
        /// Becomes true in DeSerializeObjects just before the event is raised, so it marks that at
        /// least one item was handed to a handler.
        /// </summary>
        internal bool m_isItemDeSerialised;
        /// <summary>
        /// Number of items written to the pause file. SeriliazeFailedObject adds one per successful
        /// write, and DeSerializeObjects reads exactly this many. If the file holds fewer objects,
        /// Deserialize throws, the error is logged and false is returned. Nothing in this class
        /// resets the count after a replay.
        /// </summary>
        internal int m_noOfSerItem;
        /// <summary>
        /// Stop flag set by StopExportProcess. DeSerializeObjects checks it before each item and
        /// leaves the loop, but its finally block still deletes the file, so items not yet read are
        /// not replayed.
        /// </summary>
        internal bool isExportStopped;
        /// <summary>
        /// Holds the item most recently read back. DeSerializeObjects overwrites it on each pass
        /// before raising the event, so handlers that keep a reference should copy what they need.
        /// </summary>
        internal SerializeParams m_objSerializeParams;

        #endregion

        /// <summary>
        /// Creates the item list and an empty SerializeParams, so m_objSerializeParams is not null
        /// before DeSerializeObjects first assigns it.
        /// </summary>
        public Office365Engine()
        {
            m_ObjArrOfItems = new List<Item>();
            m_objSerializeParams = new SerializeParams();
        }

        #region Static constructor

        // initiate Class variable instance
        static Office365Engine()
        {
            // Runs once per type, before any instance is created or static member is used. Every
            // LogError call in the class goes through this single logger instance, whichever
            // object makes it.
            m_objLogFile = new ExceptionLogger("");
        }

        #endregion Static constructor

        #region Exchange Service Utilities

        /// <summary>
        /// To get the exchange service
        /// </summary>
        /// <param name="p_office365UserId">Specifies the userID</param>
        /// <param name="p_office365UserPassword">Specifies the userPassword</param>
        /// <param name="p_serverVersion">Specifies the serverVersion</param>
        /// <returns>Returns the ExchangeSevice Object</returns>
        internal ExchangeService Authenticate(string p_office365UserId, string p_office365UserPassword, Microsoft.Exchange.WebServices.Data.ExchangeVersion p_serverVersion)
        {
            // Returns a configured service, or null when any step throws. The steps are: pick the
            // version, set credentials, find the URL by Autodiscover, then bind the root folder as
            // a live check. With an empty user id or password the version's service object is
            // returned without credentials or URL, because the configuration block is skipped and
            // nothing throws.
            ExchangeService l_objExService = null;
            // The certificate callback is assigned on ServicePointManager, which is process-wide.
            // It therefore governs every HTTPS connection the process opens afterwards, not only
            // this service, and each call to either Authenticate overload assigns it again.
            try
            {
                // certificate validation for the auto discover service
                ServicePointManager.ServerCertificateValidationCallback =
                                    new System.Net.Security.RemoteCertificateValidationCallback(RemoteCertificateValidationCallback);

                //// Create a new instance of the ExchangeService object.
                switch (p_serverVersion)
                {
                    // Only these six versions are mapped. Any other value leaves l_objExService
                    // null, the configuration block below is skipped, and the method returns null
                    // without an exception or a log entry.
                    case ExchangeVersion.Exchange2007_SP1:
                        l_objExService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
                        break;
                    case ExchangeVersion.Exchange2010:
                        l_objExService = new ExchangeService(ExchangeVersion.Exchange2010);
                        break;
                    case ExchangeVersion.Exchange2010_SP1:
                        l_objExService = new ExchangeService(ExchangeVersion.Exchange2010_SP1);
                        break;
                    case ExchangeVersion.Exchange2010_SP2:
                        l_objExService = new ExchangeService(ExchangeVersion.Exchange2010_SP2);
                        break;
                    case ExchangeVersion.Exchange2013:
                        l_objExService = new ExchangeService(ExchangeVersion.Exchange2013);
                        break;
                    case ExchangeVersion.Exchange2013_SP1:
                        l_objExService = new ExchangeService(ExchangeVersion.Exchange2013_SP1);
                        break;
                }

                // All three must hold: a mapped version, a non-empty user id and a non-empty
                // password. The user id doubles as the address Autodiscover looks up, so it must
                // be an email address for the lookup to succeed.
                if (l_objExService != null && !String.IsNullOrEmpty(p_office365UserId) && !String.IsNullOrEmpty(p_office365UserPassword))
                {
                    //// create new web credentials instance of certain user.
                    l_objExService.TraceEnabled = false;
                    // With SCP lookup off, Autodiscover does not query directory service
                    // connection points and uses only its address-based endpoints, which suits a
                    // mailbox reached from outside its domain.
                    l_objExService.EnableScpLookup = false;
                    l_objExService.Credentials = new WebCredentials(p_office365UserId, p_office365UserPassword);
                    
                    //// Autodiscover the Web Service URL based on the user email address. 
                    l_objExService.AutodiscoverUrl(p_office365UserId, this.RedirectionUrlValidationCallback);
                    
                    // AutodiscoverUrl above fills Url from the user's address. Redirections are
                    // followed only when RedirectionUrlValidationCallback accepts them. A lookup
                    // that finds nothing throws, so control reaches one of the catch blocks and
                    // null is returned.
                    if (l_objExService != null)
                    {
                        if (l_objExService.Url != null)
                        {
                            // The request settings below apply to l_objHttpWR, a request object
                            // created for the service URL. Only the Timeout and TraceEnabled lines
                            // change the service itself.
                            HttpWebRequest l_objHttpWR = (HttpWebRequest)WebRequest.Create(l_objExService.Url);
                            if (l_objHttpWR != null)
                            {
                                l_objHttpWR.KeepAlive = false;
                                l_objHttpWR.SendChunked = true;
                                l_objHttpWR.ReadWriteTimeout = int.MaxValue;
                                l_objHttpWR.Timeout = int.MaxValue;
                                // The service timeout is in milliseconds, so int.MaxValue gives
                                // 2,147,483,647 ms, about 24.8 days, before the client gives up on
                                // a single EWS call such as a large item save.
                                l_objExService.Timeout = int.MaxValue;
                                l_objExService.TraceEnabled = false;
                            }
                            // This bind makes a real server round trip. It is the step that proves
                            // the URL and credentials work, since a wrong password or a missing
                            // mailbox throws here and the method returns null. The bound folder
                            // itself is not kept.
                            Folder.Bind(l_objExService, WellKnownFolderName.MsgFolderRoot);

                        }
                    }
                        
                }
            }
            catch (AutodiscoverLocalException)
            {
                // Autodiscover failures are swallowed without logging. The caller sees only null
                // and cannot tell a lookup failure from a bad password.
                return null;
            }
            catch (Exception)
            {
                // Any other failure, including a rejected certificate or a failed root bind, also
                // returns null without a log entry.
                return null;
            }
            return l_objExService;
        }


        internal ExchangeService Authenticate(string p_office365UserId, string p_office365UserPassword, Microsoft.Exchange.WebServices.Data.ExchangeVersion p_serverVersion, string p_ImpersonatedUserID)
        {
            // Same flow as the overload above, with impersonation added. After Autodiscover runs
            // for the signing-in account, the service impersonates a second mailbox given by SMTP
            // address and runs Autodiscover again for that address, so Url ends up pointing at the
            // impersonated mailbox's endpoint. The root bind then checks access to that mailbox.
            ExchangeService l_objExService = null;
            try
            {
                // certificate validation for the auto discover service
                ServicePointManager.ServerCertificateValidationCallback =
                                    new System.Net.Security.RemoteCertificateValidationCallback(RemoteCertificateValidationCallback);

                //// Create a new instance of the ExchangeService object.
                switch (p_serverVersion)
                {
                    // As above, only these six versions produce a service. Any other value returns
                    // null.
                    case ExchangeVersion.Exchange2007_SP1:
                        l_objExService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
                        break;
                    case ExchangeVersion.Exchange2010:
                        l_objExService = new ExchangeService(ExchangeVersion.Exchange2010);
                        break;
                    case ExchangeVersion.Exchange2010_SP1:
                        l_objExService = new ExchangeService(ExchangeVersion.Exchange2010_SP1);
                        break;
                    case ExchangeVersion.Exchange2010_SP2:
                        l_objExService = new ExchangeService(ExchangeVersion.Exchange2010_SP2);
                        break;
                    case ExchangeVersion.Exchange2013:
                        l_objExService = new ExchangeService(ExchangeVersion.Exchange2013);
                        break;
                    case ExchangeVersion.Exchange2013_SP1:
                        l_objExService = new ExchangeService(ExchangeVersion.Exchange2013_SP1);
                        break;
                }

                // The impersonated address is not checked for emptiness here. An empty or invalid
                // address makes the impersonation setup or the second Autodiscover throw, and null
                // is returned.
                if (l_objExService != null && !String.IsNullOrEmpty(p_office365UserId) && !String.IsNullOrEmpty(p_office365UserPassword))
                {
                    //// create new web credentials instance of certain user.
                    l_objExService.TraceEnabled = false;
                    l_objExService.EnableScpLookup = false;
                    l_objExService.Credentials = new WebCredentials(p_office365UserId, p_office365UserPassword);
                    
                    //// Autodiscover the Web Service URL based on the user email address. 
                    l_objExService.AutodiscoverUrl(p_office365UserId, this.RedirectionUrlValidationCallback);

                    // From here on, every call made through this service, including the root bind
                    // below and all later saves, acts on the impersonated mailbox. The signing-in
                    // account needs impersonation rights on that mailbox, otherwise the bind fails
                    // and null is returned.
                    l_objExService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, p_ImpersonatedUserID);
                    // The second lookup replaces the Url found for the signing-in account with the
                    // endpoint for the impersonated address. It runs after ImpersonatedUserId is
                    // set, so the service is already impersonating during the lookup.
                    l_objExService.AutodiscoverUrl(p_ImpersonatedUserID, this.RedirectionUrlValidationCallback);

                    // From here to the end of the block, the steps match the first overload:
                    // request settings, the int.MaxValue service timeout, and the root bind that
                    // serves as the live check.
                    if (l_objExService != null)
                    {
                        if (l_objExService.Url != null)
                        {
                            HttpWebRequest l_objHttpWR = (HttpWebRequest)WebRequest.Create(l_objExService.Url);
                            if (l_objHttpWR != null)
                            {
                                l_objHttpWR.KeepAlive = false;
                                l_objHttpWR.SendChunked = true;
                                l_objHttpWR.ReadWriteTimeout = int.MaxValue;
                                l_objHttpWR.Timeout = int.MaxValue;
                                l_objExService.Timeout = int.MaxValue;
                                l_objExService.TraceEnabled = false;
                            }
                            // Because impersonation is active, this bind checks both the endpoint
                            // and the right to act as the impersonated user. Either failing
                            // returns null.
                            Folder.Bind(l_objExService, WellKnownFolderName.MsgFolderRoot);

                        }
                    }

                }
            }
            catch (AutodiscoverLocalException)
            {
                // As in the first overload, Autodiscover and other failures return null without
                // logging.
                return null;
            }
            catch (Exception)
            {
                return null;
            }
            return l_objExService;
        }

        #endregion

        /// <summary>
        /// This function will add Generic Email and other items to a folder in office365 mailbox using EWS.
        /// </summary>
        /// <param name="f_tempFolderID">FolderID of the folder to which the item will be added.</param>
        /// <param name="f_genMsgItem">Instance of the GenericMessageItem class</param>
        /// <param name="f_itemInfo">Filled in with the item's type, subject and folder path.</param>
        /// <param name="p_ObjExchangeService">ExchangeService instance.</param>
        /// <returns>returns true if the operation is successfull else returns false</returns>
        internal bool addItem(FolderId f_tempFolderID, GenericMessageItem f_genMsgItem, ref ItemInfo f_itemInfo, ExchangeService p_ObjExchangeService)
        {
            // Saves one generic item into the folder and returns whether it was stored. Each of up
            // to three passes converts the item afresh, so every retry builds a new EWS object.
            // f_itemInfo is filled as soon as the type is known. Type is set even when conversion
            // returns null; Subject and FolderPath are set only for a converted item, so they can
            // hold values when the save itself fails.
            bool lblSuc = false;
            string sourceRoutine = "addItem";
            string l_AddItemTypeString = "";
            EmailMessage l_objEWSMailItem = null;
            Contact l_objEWSContact = null;
            Appointment l_objEWSAppointment = null;
            Task l_objEWSTask = null;
            ContactGroup l_objEWSContactGroup = null;
            try
            {
                ////checking internet connection
                if (!this.InternetConnection())
                {
                    // With no network, the method returns false at once, without trying a save and
                    // with f_itemInfo unchanged.
                    return lblSuc;
                }

                // Trace: a save that succeeds on pass one sets lblSuc, and the check at the top of
                // pass two breaks out. A failure on all three passes, or an unhandled item type,
                // runs all three and returns false.
                for (int i = 1; i <= 3; i++)
                {
                    if (lblSuc)
                        break;

                    // If the item, service or folder is null, every pass skips the body and the
                    // method returns false without logging.
                    if (f_genMsgItem != null && p_ObjExchangeService != null && f_tempFolderID != null)
                    {
                        // Items are routed by their full runtime type name, upper-cased. Renaming
                        // or moving a class in TORTEZA.SysMessagingItems sends it to the default
                        // case, and it is silently not saved.
                        l_AddItemTypeString = f_genMsgItem.GetType().ToString().ToUpperInvariant();

                        try
                        {
                            switch (l_AddItemTypeString)
                            {
                                case "TORTEZA.SYSMESSAGINGITEMS.MAIL":
                                    ////Mail
                                    TORTEZA.SysMessagingItems.Mail l_objSysMailItem = f_genMsgItem as TORTEZA.SysMessagingItems.Mail;
                                    // This disables tracing on the shared service object, so it
                                    // stays off for every later call made with that service, not
                                    // only for this mail.
                                    p_ObjExchangeService.TraceEnabled = false;////for avoiding the public tag creation
                                    // The mail converter returns null only when an EML file exists
                                    // but cannot be read. In that case nothing is saved on this
                                    // pass, and the next pass tries the same file again.
                                    l_objEWSMailItem = this.ConvertGenericEmailToEWSEmail(l_objSysMailItem, p_ObjExchangeService);
                                    f_itemInfo.Type = ItemType.Mail;
                                    if (l_objEWSMailItem != null)
                                    {
                                        f_itemInfo.Subject = l_objSysMailItem.Subject;
                                        f_itemInfo.FolderPath = l_objSysMailItem.m_strFolderPath;
                                        // SaveMail runs its own three attempts, so one mail can
                                        // cause up to nine Save calls: three outer passes times
                                        // three inner attempts. SaveMail catches its own errors,
                                        // so a false result simply moves on to the next outer
                                        // pass.
                                        lblSuc = SaveMail(l_objEWSMailItem, f_tempFolderID);
                                        if (lblSuc)
                                        {
                                            try
                                            {
                                                // The source EML is deleted only after a successful
                                                // save, so a mail that failed keeps its file for a
                                                // later run. A failed delete is logged but leaves
                                                // the result true.
                                                if (File.Exists(l_objSysMailItem.m_strEMLFilePath))
                                                    File.Delete(l_objSysMailItem.m_strEMLFilePath);
                                            }
                                            catch (Exception)
                                            {
                                                m_objLogFile.LogError("Office365Engine", sourceRoutine + ":EMLPATH: ",new Exception());
                                            }
                                        }
                                    }

                                    break;
                                case "TORTEZA.SYSMESSAGINGITEMS.CONTACTITEM":
                                    ////Contact
                                    TORTEZA.SysMessagingItems.ContactItem l_objSysContactItem = f_genMsgItem as TORTEZA.SysMessagingItems.ContactItem;
                                    // The contact converter logs mapping errors and returns the
                                    // partly filled contact rather than null, so a contact whose
                                    // mapping stopped early is still saved with the fields set
                                    // before the error.
                                    l_objEWSContact = this.ConvertContactToEWSContact(l_objSysContactItem, p_ObjExchangeService);
                                    f_itemInfo.Type = ItemType.Contact;
                                    if (l_objEWSContact != null)
                                    {
                                        f_itemInfo.Subject = l_objSysContactItem.Subject;
                                        f_itemInfo.FolderPath = l_objSysContactItem.FoldePath;
                                        // If Save throws, the catch blocks below handle it and
                                        // lblSuc stays false. The next pass then converts the
                                        // contact again from the source item and tries a fresh
                                        // save.
                                        l_objEWSContact.Save(f_tempFolderID);
                                        lblSuc = true;
                                    }
                                    break;
                                case "TORTEZA.SYSMESSAGINGITEMS.APPOINTMENTITEM":
                                    ////Appointment
                                    TORTEZA.SysMessagingItems.AppointmentItem l_objSysAppointmentItem = f_genMsgItem as TORTEZA.SysMessagingItems.AppointmentItem;
                                    // Both trace settings stay on the shared service for all later
                                    // items, not only appointments.
                                    p_ObjExchangeService.TraceFlags = Microsoft.Exchange.WebServices.Data.TraceFlags.None;////for avoiding the public tag creation 
                                    p_ObjExchangeService.TraceEnabled = false;
                                    // The converter changes the source item's Start for all-day
                                    // events, cutting it to midnight. A retry therefore converts
                                    // an already cut Start, which gives the same midnight value
                                    // again.
                                    l_objEWSAppointment = this.ConvertCalendarTOEWSCalendar(l_objSysAppointmentItem, p_ObjExchangeService);
                                    f_itemInfo.Type = ItemType.Appointment;
                                    if (l_objEWSAppointment != null)
                                    {
                                        f_itemInfo.Subject = l_objSysAppointmentItem.Subject;
                                        f_itemInfo.FolderPath = l_objSysAppointmentItem.FolderPath;
                                        // SendToNone stores the appointment without sending
                                        // invitations to the required and optional attendees that
                                        // conversion added, so importing a meeting notifies no
                                        // one.
                                        l_objEWSAppointment.Save(f_tempFolderID, SendInvitationsMode.SendToNone);
                                        // Saved: an Update that fails must not save it again.
                                        lblSuc = true;
                                        // The all-day flag is written by a second call after the
                                        // first save. If that Update throws, the exception skips
                                        // the ICS deletion below, the catch logs it, and the
                                        // appointment counts as saved because lblSuc is already
                                        // true.
                                        if (l_objSysAppointmentItem.AllDayEvent == true)
                                        {
                                            l_objEWSAppointment.IsAllDayEvent = true;
                                            l_objEWSAppointment.Update(ConflictResolutionMode.AutoResolve, SendInvitationsOrCancellationsMode.SendToNone);
                                        }

                                        lblSuc = true;
                                        //// for deleting the temp ICS file from disk
                                        if (lblSuc)
                                        {
                                            try
                                            {
                                                // The temporary ICS file is removed only after the
                                                // appointment and any all-day update succeeded. A
                                                // delete failure is logged and does not change the
                                                // result.
                                                if (File.Exists(l_objSysAppointmentItem.ICSPath))
                                                    File.Delete(l_objSysAppointmentItem.ICSPath);
                                            }
                                            catch (Exception)
                                            {
                                                m_objLogFile.LogError("Office365Engine", sourceRoutine + ":ICSPath: ", new Exception());
                                            }
                                        }
                                    }
                                    break;
                                case "TORTEZA.SYSMESSAGINGITEMS.TASKITEM":

                                    ////TaskItem
                                    TORTEZA.SysMessagingItems.TaskItem l_objSysTaskItem = f_genMsgItem as TORTEZA.SysMessagingItems.TaskItem;
                                    // As with contacts, the task converter returns a partly filled
                                    // task after a mapping error, so a task can be saved with only
                                    // some of its fields.
                                    l_objEWSTask = this.ConvertTaskToEWSTask(l_objSysTaskItem, p_ObjExchangeService);
                                    f_itemInfo.Type = ItemType.Task;
                                    if (l_objEWSTask != null)
                                    {
                                        f_itemInfo.Subject = l_objSysTaskItem.Subject;
                                        f_itemInfo.FolderPath = l_objSysTaskItem.FolderPath;
                                        l_objEWSTask.Save(f_tempFolderID);
                                        // Saved: an Update that fails must not save it again.
                                        lblSuc = true;
                                        // The completion date was also set during conversion. Here
                                        // it is written again after the first save, with
                                        // AlwaysOverwrite, so the server's stored value is
                                        // replaced. A DateTime.MinValue source date means no
                                        // completion date, and the update is skipped.
                                        if (l_objSysTaskItem.DateCompleted > DateTime.MinValue)
                                        {
                                            l_objEWSTask.CompleteDate = l_objSysTaskItem.DateCompleted;
                                            l_objEWSTask.Update(ConflictResolutionMode.AlwaysOverwrite);
                                        }
                                        lblSuc = true;
                                    }
                                    break;
                                // Journal items are recognized but not saved. lblSuc stays false,
                                // so the loop runs all three passes doing nothing and the method
                                // returns false.
                                case "TORTEZA.SYSMESSAGINGITEMS.JOURNALITEM":
                                    break;
                                case "TORTEZA.SYSMESSAGINGITEMS.DISTLISTITEM":                                    
                                    TORTEZA.SysMessagingItems.DistListItem l_objSysDistListItem = f_genMsgItem as TORTEZA.SysMessagingItems.DistListItem;
                                    // The converter returns a group even after a mapping error, so
                                    // a group with only some members or fields can be saved.
                                    l_objEWSContactGroup = this.ConvertDistListToEWSContactGroup(l_objSysDistListItem, p_ObjExchangeService);
                                    f_itemInfo.Type = ItemType.DistributionList;
                                    if (l_objEWSContactGroup != null)
                                    {
                                        f_itemInfo.Subject = l_objSysDistListItem.DLName;
                                        f_itemInfo.FolderPath = l_objSysDistListItem.FolderPath;
                                        // The group is saved like a contact into the given folder.
                                        // If the save throws, the next pass converts and tries
                                        // again.
                                        l_objEWSContactGroup.Save(f_tempFolderID);
                                        lblSuc =true;
                                    }                                    
                                    break;
                                // Note items are recognized but not saved, so they also return
                                // false after three empty passes.
                                case "TORTEZA.SYSMESSAGINGITEMS.NOTEITEM":
                                    break;
                                // Any other type name, including a renamed or moved class, also
                                // leaves lblSuc false and ends as false after three passes.
                                default:
                                    break;
                            }
                        }
                        catch (ServerBusyException busyEx)
                        {
                            // A busy server is logged and the thread sleeps 180000 ms, three
                            // minutes, before the next pass. On the third pass the wait still
                            // happens, and then the method returns false.
                            m_objLogFile.LogError("Office365Engine", sourceRoutine, busyEx);
                            Thread.Sleep(180000);
                        }
                        catch (Exception ex)
                        {
                            // Other errors are logged only when the network check passes. Without
                            // a network the error is not logged and the next pass starts at once,
                            // so the three passes can finish within seconds.
                            if (this.InternetConnection())
                            {
                                m_objLogFile.LogError("Office365Engine", sourceRoutine, ": " + ex.Message + " : " + i);

                                // Only these three message texts cause a 60-second pause. Matching
                                // is on the exception's message text, so any change in wording
                                // means no pause and an immediate retry.
                                if (ex.Message.Contains("The underlying connection was closed") ||
                                    ex.Message.Contains("Unable to read data from the transport connection") ||
                                    ex.Message.Contains("The mailbox database is temporarily unavailable"))
                                {
                                    ////exchange throttling (wait for 60 seconds)
                                    Thread.Sleep(60000);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This catches any exception that escapes the per-pass handlers, for example from
                // the outer checks. It is logged, and the current value of lblSuc is returned.
                m_objLogFile.LogError("Office365Engine", sourceRoutine, ex);
            }

            return lblSuc;
        }

        /// <summary>
        /// save mail into received folder
        /// </summary>
        /// <param name="p_objEWSMailItem">EMailMessage Object</param>
        /// <param name="p_objFoderID">FolderId instance</param>
        /// <returns>Returns true on saving the mail, else returns false</returns>
        private bool SaveMail(EmailMessage p_objEWSMailItem, FolderId p_objFoderID)
        {
            // Saves a prepared EmailMessage with up to three attempts. It returns true after a
            // successful Save, or when the server reports a MeetingRequest-versus-Message type
            // mismatch, which is counted as stored. Errors are logged and waited on but never
            // thrown to the caller.
            string sourceRoutine = "SaveMail";
            bool lblSuc = false;
            try
            {
                // With a null message or folder, no attempt is made and false is returned.
                if (p_objEWSMailItem != null && p_objFoderID != null)
                {
                    // On success the break ends the loop at once. After a mismatch the loop keeps
                    // going, but the remaining passes skip the save because lblSuc is already
                    // true.
                    for (int i = 1; i <= 3; i++)
                    {
                        try
                        {
                            if (!lblSuc)
                            {
                                // The same EmailMessage object is saved on each attempt. It is not
                                // rebuilt between retries, unlike the outer passes in addItem.
                                p_objEWSMailItem.Save(p_objFoderID);
                                lblSuc = true;
                                break;
                            }
                        }
                        catch (ServerBusyException busyEx)
                        {
                            m_objLogFile.LogError("Office365Engine", sourceRoutine, busyEx);
                            // A busy server waits 180000 ms, three minutes, before the next
                            // attempt. Three busy replies in a row block this thread for nine
                            // minutes before false is returned.
                            Thread.Sleep(180000);
                        }
                        catch (ServiceLocalException exServiceLocalException)
                        {
                            // This exact text means the store kept the item as a meeting request
                            // while the local object is a plain message. The item is treated as
                            // saved, so addItem will then delete its EML file.
                            if (exServiceLocalException.Message.Contains("The type of the object in the store (MeetingRequest) does not match that of the local object (Message)"))
                            {
                                lblSuc = true;
                            }
                            else
                            {
                                m_objLogFile.LogError("Office365Engine", sourceRoutine, exServiceLocalException);
                                // Every other local error from the library is logged and also
                                // waits three minutes before the next attempt.
                                Thread.Sleep(180000);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Non-library errors are logged only while the network check passes,
                            // as in addItem.
                            if (this.InternetConnection())
                            {
                                m_objLogFile.LogError("Office365Engine", sourceRoutine, ": " + ex.Message + " : " + i);

                                if (ex.Message.Contains("The underlying connection was closed") ||
                                    ex.Message.Contains("Unable to read data from the transport connection") ||
                                    ex.Message.Contains("The mailbox database is temporarily unavailable"))
                                {
                                    ////exchange throttling (wait for 60 seconds)
                                    Thread.Sleep(60000);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError("Office365Engine", sourceRoutine, ex);
            }
            finally
            {
                // This clears only the local parameter. The caller's reference and the message
                // object itself are not affected.
                p_objEWSMailItem = null;
            }
            return lblSuc;
        }

        /// <summary>
        /// To check the internet connection
        /// </summary>
        /// <returns>returns true if internet connection is available else returns false.</returns>
        private bool InternetConnection()
        {
            // Network presence is judged by a DNS lookup of one fixed host name: a lookup that
            // returns counts as true, and any exception counts as false. It checks neither the
            // mailbox endpoint nor the route to it, and the call blocks until DNS answers or times
            // out.
            bool lblSuc = false;
            try
            {
                // Uses the Return Value to check the task is completed.
                Dns.GetHostEntry("www.google.com");
                lblSuc = true;
            }
            catch (Exception)
            {
                lblSuc = false;
            }
            return lblSuc;
        }

        /// <summary>
        ///  To Add Folder Using Object
        /// </summary>
        /// <param name="p_objFolder">Object of Type Folder</param>
        /// <param name="p_objExchangeService">Object of ExchangeService</param>
        /// <returns>Returns the folder as Folder object</returns>
        internal Folder AddFolder(TORTEZA.SysMessagingItems.Folder p_objFolder, ExchangeService p_objExchangeService)
        {
            // Creates each level of a backslash-separated path under the message folder root,
            // using each new level as the parent of the next. Example: for "Archive\Work\Old",
            // Archive is created under the root, Work under Archive and Old under Work. When a
            // level already exists, the save throws and the catch finds the existing folder, which
            // then becomes the parent. The deepest folder is returned.
            string sourceRoutine = "AddFolder";
            string[] strFolderNames = null;
            char[] spliter = { '\\' };
            Folder l_objFolder = null;
            Folder l_objParentFolder = null;
            try
            {
                // A null p_objFolder throws a NullReferenceException here. The outer catch logs it
                // and null is returned.
                if (String.IsNullOrEmpty(p_objFolder.m_folderPath))
                    return l_objFolder;

                // RemoveEmptyEntries drops empty pieces. "\Archive\\Work\" gives just "Archive"
                // and "Work", so leading, doubled and trailing backslashes create no unnamed
                // levels.
                strFolderNames = p_objFolder.m_folderPath.Split(spliter, StringSplitOptions.RemoveEmptyEntries);
                // The path always starts at the message folder root, even if its first part names
                // a standard folder. If this bind throws, the outer catch logs it and null is
                // returned before any level is made.
                l_objParentFolder = Folder.Bind(p_objExchangeService, WellKnownFolderName.MsgFolderRoot);               

                if (strFolderNames != null)
                {
                    for (int l_i = 0; l_i < strFolderNames.Length; l_i++)
                    {
                        string l_strFolderName = strFolderNames[l_i];
                        try
                        {
                            if (!String.IsNullOrEmpty(l_strFolderName))
                            {
                                l_objFolder = new Folder(p_objExchangeService);
                                // Every level gets the same folder class, taken from the type of
                                // the whole path. A CONTACT type makes "Archive", "Work" and "Old"
                                // all IPF.Contact folders.
                                if (!String.IsNullOrEmpty(p_objFolder.m_FolderType.ToString()))
                                {
                                    l_objFolder.FolderClass = this.GetFolderType(p_objFolder.m_FolderType.ToString());
                                }
                                l_objFolder.DisplayName = l_strFolderName;
                                // If a folder with this name already exists under the parent, the
                                // server rejects the save with an exception, and the catch block
                                // looks up the existing folder instead of creating another.
                                l_objFolder.Save(l_objParentFolder.Id);
                                // The created folder is the parent for the next level, so each
                                // segment is nested inside the one before it.
                                l_objParentFolder = l_objFolder;
                            }
                        }
                        catch (Exception)
                        {
                            // The folder that could not be saved is not returned; only one found
                            // below is.
                            l_objFolder = null;
                            // The OR collection wraps a single filter, so it works as a plain
                            // substring match on the display name.
                            List<SearchFilter> searchFilterCollection = new List<SearchFilter>();                                   
                            searchFilterCollection.Add(new SearchFilter.ContainsSubstring(FolderSchema.DisplayName, l_strFolderName));
                            SearchFilter sfFolderDisplayName = new SearchFilter.SearchFilterCollection(LogicalOperator.Or, searchFilterCollection.ToArray());
                            // The search uses a substring match with only the first 10 results.
                            // The exact, case-insensitive name comparison below picks the real
                            // folder. If none of the 10 matches, l_objParentFolder stays on the
                            // parent, and later segments are created one level higher.
                            FindFoldersResults findResults = p_objExchangeService.FindFolders(l_objParentFolder.Id, sfFolderDisplayName, new FolderView(10));
                            if (findResults != null)
                            {
                                foreach (Folder item in findResults.Folders)
                                {
                                    try
                                    {
                                        // ToUpper uses the current culture, so the comparison is
                                        // case-insensitive under that culture's rules. An
                                        // exception while comparing a result is ignored and the
                                        // next result is checked.
                                        if (item.DisplayName.ToUpper() == strFolderNames[l_i].ToUpper())
                                        {
                                            l_objFolder = item;
                                            l_objParentFolder = item;
                                            break;
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                            }
                        }
                                               
                    }
                }

            }
            catch (Exception Exp)
            {
                m_objLogFile.LogError("Office365Engine", sourceRoutine, Exp);
            }
            // Returns the deepest folder created or found. It returns null for an empty path,
            // when the root bind fails, or when the last level was neither created nor found.
            return l_objFolder;
        }


        /// <summary>
        /// Creates the Folder
        /// </summary>
        /// <param name="p_ParentFolderID">FolderId of the parent folder</param>
        /// <param name="p_FolderName">Name of the folder</param>
        /// <param name="p_FolderClass">Class of the folder</param>
        /// <param name="p_objExchangeService">Instance of ExchangeService object.</param>
        /// <returns>Returns the Folder Instance</returns>
        internal Folder AddFolder(FolderId p_ParentFolderID, string p_FolderName, string p_FolderClass, ExchangeService p_objExchangeService)
        {
            // Creates a folder of the kind named by p_FolderClass directly under the given parent.
            // If the save fails for any reason, the first ten direct children whose names contain
            // p_FolderName are searched for an exact match, ignoring case. Returns null when the
            // name is null or empty, or when no match is found.
            string sourceRoutine = "AddFolder";            
            Folder l_objFolder = null;            
            try
            {                
                // A null or empty name skips both the create and the lookup, and null is returned.
                if (!String.IsNullOrEmpty(p_FolderName))
                {
                    // The class strings are the ones GetFolderType handles and the reader's
                    // FolderType names. Anything else becomes a plain mail folder with class IPF.Note.
                    switch (p_FolderClass)
	                {
		                  case "APPOINTMENT":
                          case "ecCalendar":
                            // The typed folder classes set their own folder class. Only the
                            // default branch sets FolderClass by hand.
                            l_objFolder = new CalendarFolder(p_objExchangeService);
                            break;
                          case "CONTACT":
                          case "CONTACTGROUP":
                          case "ecContacts":
                            l_objFolder = new ContactsFolder(p_objExchangeService);
                            break;
                          case "TASK":
                          case "ecTask":
                            l_objFolder = new TasksFolder(p_objExchangeService);
                            break;         
                          default:
                            l_objFolder = new Folder(p_objExchangeService);
                            l_objFolder.FolderClass = "IPF.Note";
                            break;        
	                }
                    l_objFolder.DisplayName = p_FolderName;
                    // If a folder with this name already exists under the parent, the save throws,
                    // and the catch looks up and returns that existing folder.
                    l_objFolder.Save(p_ParentFolderID);
                }
            }
            catch (Exception Exp)
            {
                // The lookup runs after any save failure, not only for a duplicate name.
                // FindFolders here sits outside any try, so an error during the lookup propagates
                // to the caller.
                List<SearchFilter> searchFilterCollection = new List<SearchFilter>();
                searchFilterCollection.Add(new SearchFilter.ContainsSubstring(FolderSchema.DisplayName, p_FolderName));
                SearchFilter sfFolderDisplayName = new SearchFilter.SearchFilterCollection(LogicalOperator.Or, searchFilterCollection.ToArray());
                // FolderView(10) returns at most ten direct children containing the name. For
                // example, "Work" also matches "Homework" and "Work Old", and only the exact
                // case-insensitive match is taken.
                FindFoldersResults findResults = p_objExchangeService.FindFolders(p_ParentFolderID, sfFolderDisplayName, new FolderView(10));
                if (findResults != null)
                {
                    foreach (Folder item in findResults.Folders)
                    {
                        try
                        {
                            if (item.DisplayName.ToUpper() == p_FolderName.ToUpper())
                            {
                                l_objFolder = item;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                            // Exp is the exception from the create step. It is logged each time
                            // comparing one of the results throws.
                            m_objLogFile.LogError("Office365Engine", sourceRoutine, Exp);
                        }
                    }
                }
            }
            // Returns the new folder, the matching existing folder, or null.
            return l_objFolder;
        }


        /// <summary>
        /// Creates the Folder
        /// </summary>
        /// <param name="p_FolderName">Name of the folder</param>
        /// <param name="p_FolderClass">Class of the folder</param>
        /// <param name="p_objExchangeService">Instance of ExchangeService object.</param>
        /// <returns>Returns the Folder Instance</returns>
        internal Folder AddFolder(string p_FolderName, string p_FolderClass, ExchangeService p_objExchangeService)
        {
            // Same as the overload above, except that the parent is the message folder root, which
            // is bound here on each call.
            string sourceRoutine = "AddFolder";
            Folder l_objFolder = null;
            Folder l_objFolderRoot = null;
            try
            {
                // The root is bound before the name check, so even an empty name costs a server
                // call.
                l_objFolderRoot = Folder.Bind(p_objExchangeService, WellKnownFolderName.MsgFolderRoot);
                if (!String.IsNullOrEmpty(p_FolderName))
                {
                    switch (p_FolderClass)
                    {
                        case "APPOINTMENT":
                        case "ecCalendar":
                            l_objFolder = new CalendarFolder(p_objExchangeService);
                            break;
                        case "CONTACT":
                        case "CONTACTGROUP":
                        case "ecContacts":
                            l_objFolder = new ContactsFolder(p_objExchangeService);
                            break;
                        case "TASK":
                        case "ecTask":
                            l_objFolder = new TasksFolder(p_objExchangeService);
                            break;
                        default:
                            l_objFolder = new Folder(p_objExchangeService);
                            l_objFolder.FolderClass = "IPF.Note";
                            break;
                    }
                    l_objFolder.DisplayName = p_FolderName;
                    // The new folder goes straight under the message folder root. A duplicate name
                    // throws, and the catch below looks it up.
                    l_objFolder.Save(l_objFolderRoot.Id);
                }
            }
            catch (Exception Exp)
            {
                // A failure in the Bind itself leaves no root to look under: it is logged, and
                // null is returned.
                if (l_objFolderRoot == null)
                {
                    m_objLogFile.LogError("Office365Engine", sourceRoutine, Exp);
                    return l_objFolder;
                }
                List<SearchFilter> searchFilterCollection = new List<SearchFilter>();
                searchFilterCollection.Add(new SearchFilter.ContainsSubstring(FolderSchema.DisplayName, p_FolderName));
                SearchFilter sfFolderDisplayName = new SearchFilter.SearchFilterCollection(LogicalOperator.Or, searchFilterCollection.ToArray());
                // A default FolderView searches only direct children, so a same-named folder
                // deeper in the tree is not found, and null is returned.
                FindFoldersResults findResults = p_objExchangeService.FindFolders(l_objFolderRoot.Id, sfFolderDisplayName, new FolderView(10));
                if (findResults != null)
                {
                    foreach (Folder item in findResults.Folders)
                    {
                        try
                        {
                            if (item.DisplayName.ToUpper() == p_FolderName.ToUpper())
                            {
                                l_objFolder = item;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                            m_objLogFile.LogError("Office365Engine", sourceRoutine, Exp);
                        }
                    }
                }
            }
            return l_objFolder;
        }


        /// <summary>
        /// To Convert Generic Email Type To Exchange(Email) Type
        /// </summary>
        /// <param name="p_tempMail">GenericEmailObject</param>
        /// <param name="p_objExchangeService">Instance of ExchangeService object.</param>
        /// <returns>Returns the converted EmailMessage Object</returns>
        internal EmailMessage ConvertGenericEmailToEWSEmail(TORTEZA.SysMessagingItems.Mail p_tempMail, ExchangeService p_objExchangeService)
        {
            // Builds an EmailMessage for the given mail. If the mail's EML file exists, its bytes
            // become the MIME content, and the recipient, subject, body and attachment mapping is
            // skipped. Otherwise those fields are mapped one by one. Importance, sensitivity, read
            // state, times and flags are set on both paths. It returns null only when the EML
            // exists but cannot be read. Other errors are logged and the partly built message is
            // returned.
            EmailMessage l_objEWSMessage = new EmailMessage(p_objExchangeService);
            //// for removing some unwanted from body message.
            char[] spliter = { ';' };

            string strBody = "";

            try
            {
                // A null mail returns a new, empty message bound to the service rather than null.
                if (p_tempMail != null)
                {
                    // An EML path pointing at a missing file falls to field mapping below, after
                    // logging "EML Not Exist".
                    if (File.Exists(p_tempMail.m_strEMLFilePath))
                    {
                        try
                        {
                            byte[] byteArrEml = null;
                            // The whole file is read into one array sized to the file length. The
                            // bytes are attached as they are, labelled with the "UTF8" charset
                            // name.
                            using (FileStream fileStreamEml = new System.IO.FileStream(p_tempMail.m_strEMLFilePath, System.IO.FileMode.Open))
                            {
                                byteArrEml = new byte[fileStreamEml.Length];
                                fileStreamEml.Read(byteArrEml, 0, byteArrEml.Length);
                            }
                            // The MIME content carries the recipients, body and attachments from
                            // the file. The fields set after this block override the matching
                            // values in that content.
                            l_objEWSMessage.MimeContent = new MimeContent("UTF8", byteArrEml);
                        }
                        catch (Exception exc)
                        {
                            // A file that cannot be read gives no message, so the mail fails
                            // instead of being saved empty.
                            m_objLogFile.LogError("Office365Engine", "ConvertGenericEmailToEWSEmail", exc);
                            return null;
                        }
                    }
                    else
                    {
                        m_objLogFile.LogError("Office365Engine", "ConvertGenericEmailToEWSEmail", "EML Not Exist");
                        // Sender gets the address as given. Empty strings are skipped like null.
                        if (p_tempMail.SenderEmailAddress != null && p_tempMail.SenderEmailAddress != "")
                        {
                            l_objEWSMessage.Sender = p_tempMail.SenderEmailAddress;
                        }
                        ////To 
                        if (!String.IsNullOrEmpty(p_tempMail.To))
                        {
                            if (p_tempMail.To.Contains(";"))
                            {
                                string[] to = p_tempMail.To.Split(spliter, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string str in to)
                                {
                                    l_objEWSMessage.ToRecipients.Add(str);
                                }
                            }
                            else
                            {
                                l_objEWSMessage.ToRecipients.Add(p_tempMail.To);
                            }
                        }
                        ////CC
                        if (!String.IsNullOrEmpty(p_tempMail.CC))
                        {
                            // CC follows the same split-on-semicolon rule as To, with no trimming.
                            if (p_tempMail.CC.Contains(";"))
                            {
                                string[] cc = p_tempMail.CC.Split(spliter, StringSplitOptions.RemoveEmptyEntries);
                                foreach (String str in cc)
                                {
                                    l_objEWSMessage.CcRecipients.Add(str);
                                }
                            }
                            else
                            {
                                l_objEWSMessage.CcRecipients.Add(p_tempMail.CC);
                            }
                        }
                        ////BCC
                        if (!String.IsNullOrEmpty(p_tempMail.BCC))
                        {
                            if (p_tempMail.BCC.Contains(";"))
                            {
                                string[] bcc = p_tempMail.BCC.Split(spliter, StringSplitOptions.RemoveEmptyEntries);
                                foreach (String str in bcc)
                                {
                                    l_objEWSMessage.BccRecipients.Add(str);
                                }
                            }
                            else
                            {
                                l_objEWSMessage.BccRecipients.Add(p_tempMail.BCC);
                            }
                        }
                        ////Subject
                        if (!String.IsNullOrEmpty(p_tempMail.Subject))
                        {
                            l_objEWSMessage.Subject = p_tempMail.Subject;
                        }
                        //// Sender Name
                        if (!String.IsNullOrEmpty(p_tempMail.SenderName))
                        {
                            // From receives a display name and no address, so a sender known only
                            // by name is shown without an email address.
                            l_objEWSMessage.From = new EmailAddress();
                            l_objEWSMessage.From.Name = p_tempMail.SenderName;
                        }                        
                        //// Categories
                        if (!String.IsNullOrEmpty(p_tempMail.Categories))
                        {
                            // Categories split on both ',' and ';' and are trimmed. Empty pieces
                            // are dropped, so "Red, Blue;;" gives "Red" and "Blue".
                            char[] charArr = { ',', ';' };
                            string[] arrTemp = p_tempMail.Categories.Split(charArr, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string str in arrTemp)
                            {
                                string categoryTemp = str.Trim();
                                if (categoryTemp != "")
                                {
                                    l_objEWSMessage.Categories.Add(categoryTemp);
                                }
                            }

                        }
                        //// Body
                        if (p_tempMail.ByteArrHtmlBody != null)
                        {
                            //// Setting Body Type
                            if (p_tempMail.ByteArrHtmlBody != null)
                            {                                
                                // Of the four body sources, the first present wins, in this order:
                                // the HTML byte array, the HTML string, the RTF string, then the
                                // plain body. The later sources are not read once one is used.
                                byte[] htmlBody = p_tempMail.ByteArrHtmlBody;
                                // A positive codepage picks the encoding for the first decode.
                                // Zero or a negative value falls back to the platform's default
                                // encoding.
                                if (p_tempMail.InternetCodepage > 0)
                                {
                                    strBody = Encoding.GetEncoding(p_tempMail.InternetCodepage).GetString(htmlBody);
                                }
                                else
                                {
                                    strBody = Encoding.Default.GetString(htmlBody);
                                }
                                // A charset declared in the HTML overrides the codepage decode.
                                // For example, if strFromCharset is "charset=\"utf-8\" />", then
                                // charsetStart moves 8 characters past "charset=", the text up to
                                // the '>' is "\"utf-8\" /", and the name is its first piece between
                                // quotes, spaces, '/' and ';': utf-8. The raw bytes are decoded
                                // again with that encoding.
                                if (strBody.Contains("charset="))
                                {
                                    // If no '>' follows "charset=", IndexOf returns -1,
                                    // charsetLength becomes -9, and Substring throws. An unknown
                                    // charset name makes GetEncoding throw instead. Either way the
                                    // outer catch logs it and the message is returned without a
                                    // body, attachments, importance or the other properties set
                                    // later.
                                    int charsetStart = strBody.IndexOf("charset=");
                                    string strFromCharset = strBody.Substring(charsetStart, strBody.Length - charsetStart);
                                    charsetStart = charsetStart + 8;
                                    int charsetLength = strFromCharset.IndexOf(">");
                                    charsetLength = charsetLength - 8;
                                    string strCharSet = strBody.Substring(charsetStart, charsetLength).Split(new char[] { '"', '\'', ' ', '/', ';' }, StringSplitOptions.RemoveEmptyEntries)[0];
                                    if (strCharSet.Contains("\""))
                                    {
                                        strCharSet = strCharSet.Replace("\"", "");
                                    }
                                    // The raw bytes, not the first decoded text, are decoded
                                    // again, so bytes that the first encoding misread are read
                                    // correctly under the declared charset.
                                    strBody = Encoding.GetEncoding(strCharSet).GetString(htmlBody);                                    
                                }
                                // Assigning a string creates the message body, and the next line
                                // marks it as HTML.
                                l_objEWSMessage.Body = strBody;
                                l_objEWSMessage.Body.BodyType = BodyType.HTML;
                            }                           
                        }
                        else if (p_tempMail.HTMLBody != null)
                        {
                            ////Setting Body Type
                            if (p_tempMail.HTMLBody != null)
                            {
                                // Reached only when ByteArrHtmlBody is null, so the HTMLBody
                                // string is used as it is.
                                if (p_tempMail.ByteArrHtmlBody != null)
                                {
                                    byte[] htmlBody = p_tempMail.ByteArrHtmlBody;
                                    if (p_tempMail.InternetCodepage > 0)
                                    {
                                        strBody = Encoding.GetEncoding(p_tempMail.InternetCodepage).GetString(htmlBody);
                                    }
                                    else
                                    {
                                        strBody = Encoding.Default.GetString(htmlBody);
                                    }
                                    l_objEWSMessage.Body = strBody;
                                }
                                else
                                {
                                    // The HTML string is stored without any charset handling or
                                    // decoding.
                                    l_objEWSMessage.Body = p_tempMail.HTMLBody;
                                }
                                l_objEWSMessage.Body.BodyType = BodyType.HTML;
                            }                            
                        }
                        else if (p_tempMail.RTFBody != null)
                        {
                            // Body is still null on this path, so the RTF is used whenever it is
                            // non-empty.
                            if ((p_tempMail.RTFBody != null) && (p_tempMail.RTFBody != "") && (l_objEWSMessage.Body == null))
                            {
                                // The RTF is sent through a RichTextBox, and its plain text
                                // becomes a text body. The control is disposed right after.
                                RichTextBox myrich = new RichTextBox();
                                // Setting Rtf parses the text. Invalid RTF throws, the outer catch
                                // logs it, and the message is returned without a body or any of
                                // the properties set after this point.
                                myrich.Rtf = p_tempMail.RTFBody;
                                if (!String.IsNullOrEmpty(myrich.Text))
                                {
                                    l_objEWSMessage.Body = myrich.Text;
                                    l_objEWSMessage.Body.BodyType = BodyType.Text;
                                }
                                myrich.Dispose();
                            }
                        }
                        else
                        {
                            // The plain body is used only when no HTML or RTF source exists, and
                            // no body type is set explicitly.
                            if (p_tempMail.Body != null && p_tempMail.Body != "")
                            {
                                l_objEWSMessage.Body = p_tempMail.Body;
                            }

                            // U+FFFE, a Unicode noncharacter, is removed from the text wherever it
                            // appears. The check reads Body.Text, which exists only because Body
                            // was set from the same non-empty string just above.
                            if (!String.IsNullOrEmpty(p_tempMail.Body) && l_objEWSMessage.Body.Text.Contains('\uFFFE'))
                            {
                                l_objEWSMessage.Body.Text = l_objEWSMessage.Body.Text.Replace("\uFFFE", "");
                            }
                        }
                        //// attachments
                        if (p_tempMail.Attachments != null && p_tempMail.Attachments.Count > 0)
                        {
                            // Each attachment's bytes are added under its file name. Two
                            // attachments with the same name are both added, and none are merged.
                            l_objEWSMessage.Attachments.Clear();
                            foreach (TORTEZA.SysMessagingItems.Attachment attach in p_tempMail.Attachments)
                            {
                                l_objEWSMessage.Attachments.AddFileAttachment(attach.FileName, attach.AsArray);
                            }
                        }
                        else
                        {
                            l_objEWSMessage.Attachments.Clear();
                        }
                    }

                    //// Setting Importance
                    if (p_tempMail.Importance >= 0 && p_tempMail.Importance < 3)
                    {
                        // Only values 0 to 2 are mapped: 0 is Low, 1 is Normal and 2 is High.
                        // Values outside that range leave Importance unset.
                        switch (p_tempMail.Importance)
                        {
                            case 2:
                                l_objEWSMessage.Importance = Importance.High;
                                break;
                            case 1:
                                l_objEWSMessage.Importance = Importance.Normal;
                                break;
                            case 0:
                                l_objEWSMessage.Importance = Importance.Low;
                                break;
                            default:
                                l_objEWSMessage.Importance = Importance.Normal;
                                break;
                        }
                    }
                    //// Setting Sensitivity
                    switch (p_tempMail.Sensitivity)
                    {
                        // Values 0 to 3 map to Normal, Personal, Private and Confidential. Any
                        // other value leaves Sensitivity unset.
                        case 0:
                            l_objEWSMessage.Sensitivity = Sensitivity.Normal;
                            break;
                        case 1:
                            l_objEWSMessage.Sensitivity = Sensitivity.Personal;
                            break;
                        case 2:
                            l_objEWSMessage.Sensitivity = Sensitivity.Private;
                            break;
                        case 3:
                            l_objEWSMessage.Sensitivity = Sensitivity.Confidential;
                            break;
                    }
                    //// Unread property
                    if (p_tempMail.UnRead)
                    {
                        // IsRead is set on both paths, so it overrides any read state carried in
                        // the EML content.
                        l_objEWSMessage.IsRead = false;
                    }
                    else
                    {
                        l_objEWSMessage.IsRead = true;
                    }
                    //// Time Properties
                    if (p_tempMail.ReceivedDateTime > DateTime.MinValue)
                    {                      
                        // The received time is written into an extended SystemTime property as a
                        // UTC string. For example, a local time of 14:05:09 at UTC+2 is written as
                        // "...T12:05:09Z". ToUniversalTime treats an Unspecified DateTime as
                        // local. Seconds are kept and fractions are dropped.
                        l_objEWSMessage.SetExtendedProperty(new ExtendedPropertyDefinition(0x0E06, MapiPropertyType.SystemTime), p_tempMail.ReceivedDateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));                        
                    }
                    if (p_tempMail.SentOn > DateTime.MinValue)
                    {
                        // The sent time uses the same UTC conversion and string format as the
                        // received time, in its own extended property.
                        l_objEWSMessage.SetExtendedProperty(new ExtendedPropertyDefinition(0x0039, MapiPropertyType.SystemTime), p_tempMail.SentOn.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
                    }
                    ////set message flags
                    l_objEWSMessage.SetExtendedProperty(new ExtendedPropertyDefinition(0x0E07, MapiPropertyType.Integer), "1");                    
                    //// flag requested
                    if (p_tempMail.FlagStatus > 0)
                    {
                        // 1 is Complete, 2 is Flagged, and any larger value is NotFlagged. Zero or
                        // negative values skip the switch and leave the flag untouched.
                        switch (p_tempMail.FlagStatus)
                        {
                            case 1:
                                l_objEWSMessage.Flag.FlagStatus = ItemFlagStatus.Complete;
                                break;
                            case 2:
                                l_objEWSMessage.Flag.FlagStatus = ItemFlagStatus.Flagged;
                                break;
                            default:
                                l_objEWSMessage.Flag.FlagStatus = ItemFlagStatus.NotFlagged;
                                break;
                        }
                    }
                    if (p_tempMail.FlagDueBy > DateTime.MinValue)
                    {
                        // A due date is set whenever it is later than DateTime.MinValue, even when
                        // FlagStatus left the message unflagged.
                        l_objEWSMessage.Flag.DueDate = p_tempMail.FlagDueBy;
                    }
                }
            }
            catch (System.Exception Exp)
            {
                // Any other mapping error is logged, and the message built so far is returned, so
                // addItem still saves it.
                m_objLogFile.LogError("Office365Engine", "ConvertGenericEmailToEWSEmail", Exp);
            }
            return l_objEWSMessage;
        }

        /// <summary>
        /// To Convert Contact Class To Exchange (Contact) Type
        /// </summary>
        /// <param name="f_sysContactItem">Contact Object</param>
        /// <param name="p_objExchangeService">Instance of ExchangeService object.</param>
        /// <returns>Returns the converted Contact Object</returns>
        internal Contact ConvertContactToEWSContact(ContactItem f_sysContactItem, ExchangeService p_objExchangeService)
        { 
            // Builds a Contact from the item. Text fields are copied only when non-empty, but the
            // three address entries are always assigned. A mapping error is logged and the partly
            // filled contact is returned, never null. A null item gives an empty contact.
            string sourceRoutine = "ConvertContactToEWSContact";
            Contact l_objEWSContact = new Contact(p_objExchangeService);
            try
            {
                if (f_sysContactItem != null)
                {
                    //// Body Type
                    if (f_sysContactItem.HTMLBody != null)
                    {
                        // An HTML string is used even when empty. Unlike the RTF and plain
                        // branches, no body type is set explicitly.
                        l_objEWSContact.Body = f_sysContactItem.HTMLBody;
                    }
                    else if (f_sysContactItem.RTFBody != null)
                    {
                        // The RTF's plain text becomes a text body.
                        l_objEWSContact.Body = getRtfText(f_sysContactItem.RTFBody);
                        // getRtfText throws on invalid RTF. The outer catch then logs it, and the
                        // contact is returned without addresses, names or numbers.
                        l_objEWSContact.Body.BodyType = BodyType.Text;
                    }
                    else if (f_sysContactItem.Body != null && f_sysContactItem.Body != "")
                    {
                        l_objEWSContact.Body = f_sysContactItem.Body;
                    }

                    // Business address fields go to the Business key and home fields to the Home key.
                    PhysicalAddressEntry objBusinessAddress = new PhysicalAddressEntry();
                    objBusinessAddress.City = f_sysContactItem.BusinessAddressCity;
                    objBusinessAddress.State = f_sysContactItem.BusinessAddressState;
                    objBusinessAddress.Street = f_sysContactItem.BusinessAddressStreet;
                    objBusinessAddress.PostalCode = f_sysContactItem.BusinessAddressPostalCode;
                    objBusinessAddress.CountryOrRegion = f_sysContactItem.BusinessAddressCountry;
                    l_objEWSContact.BusinessHomePage = f_sysContactItem.BusinessHomePage;
                    // Each address entry is assigned whole, even when all its parts are null, so
                    // every converted contact carries business, home and other address entries.
                    l_objEWSContact.PhysicalAddresses[PhysicalAddressKey.Business] = objBusinessAddress;

                    PhysicalAddressEntry objHomeAddress = new PhysicalAddressEntry();
                    objHomeAddress.City = f_sysContactItem.HomeAddressCity;
                    objHomeAddress.State = f_sysContactItem.HomeAddressState;
                    objHomeAddress.Street = f_sysContactItem.HomeAddressStreet;
                    objHomeAddress.PostalCode = f_sysContactItem.HomeAddressPostalCode;
                    objHomeAddress.CountryOrRegion = f_sysContactItem.HomeAddressCountry;
                    l_objEWSContact.PhysicalAddresses[PhysicalAddressKey.Home] = objHomeAddress;

                    PhysicalAddressEntry objOtherAddress = new PhysicalAddressEntry();
                    objOtherAddress.City = f_sysContactItem.OtherAddressCity;
                    objOtherAddress.State = f_sysContactItem.OtherAddressState;
                    objOtherAddress.Street = f_sysContactItem.OtherAddressStreet;
                    objOtherAddress.PostalCode = f_sysContactItem.OtherAddressPostalCode;
                    objOtherAddress.CountryOrRegion = f_sysContactItem.OtherAddressCountry;
                    l_objEWSContact.PhysicalAddresses[PhysicalAddressKey.Other] = objOtherAddress;

                    // 0 is Low, 1 is Normal and 2 is High. Every other value, including negatives,
                    // becomes Normal, unlike mail, where out-of-range values leave Importance
                    // unset.
                    switch (f_sysContactItem.Importance)
                    {
                        case 2:
                            l_objEWSContact.Importance = Importance.High;
                            break;
                        case 1:
                            l_objEWSContact.Importance = Importance.Normal;
                            break;
                        case 0:
                            l_objEWSContact.Importance = Importance.Low;
                            break;
                        default:
                            l_objEWSContact.Importance = Importance.Normal;
                            break;
                    }

                    //// IM Address
                    if (!String.IsNullOrEmpty(f_sysContactItem.IMAddress))
                    {
                        // Only the first IM address slot is filled, from one string and without
                        // splitting.
                        l_objEWSContact.ImAddresses[ImAddressKey.ImAddress1] = f_sysContactItem.IMAddress;
                    }

                    //// Job Title
                    if (!String.IsNullOrEmpty(f_sysContactItem.JobTitle))
                    {
                        l_objEWSContact.JobTitle = f_sysContactItem.JobTitle;
                    }
                    ////// Management Name
                    if (!String.IsNullOrEmpty(f_sysContactItem.ManagerName))
                    {
                        l_objEWSContact.Manager = f_sysContactItem.ManagerName;
                    }

                    //// Suffix
                    if (!String.IsNullOrEmpty(f_sysContactItem.Suffix))
                    {
                        // The suffix goes into an extended string property set by tag, since the
                        // Contact type here exposes no property for it.
                        ExtendedPropertyDefinition pdGeneration = new ExtendedPropertyDefinition(0x3A05, MapiPropertyType.String);
                        l_objEWSContact.SetExtendedProperty(pdGeneration, f_sysContactItem.Suffix);
                    }

                    //// FirstName
                    if (!String.IsNullOrEmpty(f_sysContactItem.FirstName))
                    {
                        l_objEWSContact.GivenName = f_sysContactItem.FirstName;
                    }
                    //// Last Name
                    if (!String.IsNullOrEmpty(f_sysContactItem.LastName))
                    {
                        l_objEWSContact.Surname = f_sysContactItem.LastName;
                    }
                    //// MiddleName
                    if (!String.IsNullOrEmpty(f_sysContactItem.MiddleName))
                    {
                        l_objEWSContact.MiddleName = f_sysContactItem.MiddleName;
                    }
                    //// Nick Name
                    if (!String.IsNullOrEmpty(f_sysContactItem.NickName))
                    {
                        l_objEWSContact.NickName = f_sysContactItem.NickName;
                    }
                    //// FileAs
                    if (!String.IsNullOrEmpty(f_sysContactItem.FileAs))
                    {
                        l_objEWSContact.FileAs = f_sysContactItem.FileAs;
                    }
                    //// Department
                    if (!String.IsNullOrEmpty(f_sysContactItem.Department))
                    {
                        l_objEWSContact.Department = f_sysContactItem.Department;
                    }
                    //// Manager Name
                    if (!String.IsNullOrEmpty(f_sysContactItem.ManagerName))
                    {
                        l_objEWSContact.Manager = f_sysContactItem.ManagerName;
                    }
                    //// Spouse
                    if (!String.IsNullOrEmpty(f_sysContactItem.Spouse))
                    {
                        l_objEWSContact.SpouseName = f_sysContactItem.Spouse;
                    }
                    //// Children
                    // A single child is added here; a list of them is split further below.
                    if (!String.IsNullOrEmpty(f_sysContactItem.Children) && f_sysContactItem.Children.IndexOfAny(new char[] { ';', ',' }) < 0)
                    {
                        //// Children
                        l_objEWSContact.Children.Add(f_sysContactItem.Children);
                    }
                    //// Office Location
                    if (!String.IsNullOrEmpty(f_sysContactItem.OfficeLocation))
                    {
                        l_objEWSContact.OfficeLocation = f_sysContactItem.OfficeLocation;
                    }
                    //// Hobby
                    if (!String.IsNullOrEmpty(f_sysContactItem.Hobby))
                    {
                        //// Hobby
                        ExtendedPropertyDefinition pdHobbies = new ExtendedPropertyDefinition(0x3A43, MapiPropertyType.String);
                        l_objEWSContact.SetExtendedProperty(pdHobbies, f_sysContactItem.Hobby);
                    }
                    //// Location
                    if (!String.IsNullOrEmpty(f_sysContactItem.Location))
                    {
                        //// Location
                        ExtendedPropertyDefinition pdlocation = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Appointment, 0x8208, MapiPropertyType.String);
                        // Location is stored as a named property in the Appointment property set,
                        // with a fixed id, rather than as a tagged contact property.
                        l_objEWSContact.SetExtendedProperty(pdlocation, f_sysContactItem.Location);
                    }
                    //// School
                    if (!String.IsNullOrEmpty(f_sysContactItem.School))
                    {
                        //// School
                        ExtendedPropertyDefinition pdSchool = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 0x80E9, MapiPropertyType.String);
                        // School is a named property in the Address property set. Like Location,
                        // it is written only when non-empty.
                        l_objEWSContact.SetExtendedProperty(pdSchool, f_sysContactItem.School);
                    }
                    //// Home Page
                    if (!String.IsNullOrEmpty(f_sysContactItem.PersonalHomePage))
                    {
                        //// Home Page
                        ExtendedPropertyDefinition pdHomepage = new ExtendedPropertyDefinition(0x3A50, MapiPropertyType.String);
                        l_objEWSContact.SetExtendedProperty(pdHomepage, f_sysContactItem.PersonalHomePage);
                    }
                    //// Title
                    if (!String.IsNullOrEmpty(f_sysContactItem.Title))
                    {
                        //// Title
                        ExtendedPropertyDefinition pdTitle = new ExtendedPropertyDefinition(0x3A45, MapiPropertyType.String);
                        l_objEWSContact.SetExtendedProperty(pdTitle, f_sysContactItem.Title);
                    }
                    //// Profession
                    if (!String.IsNullOrEmpty(f_sysContactItem.Profession))
                    {
                        l_objEWSContact.Profession = f_sysContactItem.Profession;
                    }
                    //// Birth Day
                    if (f_sysContactItem.Birthday != null)
                    {
                        // DateTime.MinValue and DateTime.MaxValue both mean "not set", so only a
                        // real date is copied.
                        if (f_sysContactItem.Birthday != DateTime.MaxValue && f_sysContactItem.Birthday != DateTime.MinValue)
                        {
                            l_objEWSContact.Birthday = f_sysContactItem.Birthday;
                        }
                    }
                    //// WeddingAnniversary
                    if (f_sysContactItem.Anniversary != DateTime.MaxValue && f_sysContactItem.Anniversary != DateTime.MinValue)
                    {
                        // The anniversary follows the same rule: the MinValue and MaxValue
                        // sentinels are skipped.
                        l_objEWSContact.WeddingAnniversary = f_sysContactItem.Anniversary;
                    }
                    //// Phone Numbers
                    if (!String.IsNullOrEmpty(f_sysContactItem.AssistantTelephoneNumber))
                    {
                        // Each non-empty number goes to its own key. Empty ones leave that key
                        // unset rather than clearing it.
                        l_objEWSContact.PhoneNumbers[PhoneNumberKey.AssistantPhone] = f_sysContactItem.AssistantTelephoneNumber;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.BusinessFaxNumber))
                    {
                        l_objEWSContact.PhoneNumbers[PhoneNumberKey.BusinessFax] = f_sysContactItem.BusinessFaxNumber;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.BusinessTelephoneNumber))
                    {
                        l_objEWSContact.PhoneNumbers[PhoneNumberKey.BusinessPhone] = f_sysContactItem.BusinessTelephoneNumber;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.Business2TelephoneNumber))
                    {
                        l_objEWSContact.PhoneNumbers[PhoneNumberKey.BusinessPhone2] = f_sysContactItem.Business2TelephoneNumber;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.CallbackTelephoneNumber))
                    {
                        l_objEWSContact.PhoneNumbers[PhoneNumberKey.Callback] = f_sysContactItem.CallbackTelephoneNumber;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.CarTelephoneNumber))
                    {
                        l_objEWSContact.PhoneNumbers[PhoneNumberKey.CarPhone] = f_sysContactItem.CarTelephoneNumber;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.CompanyMainTelephoneNumber))
                    {
                        l_objEWSContact.PhoneNumbers[PhoneNumberKey.CompanyMainPhone] = f_sysContactItem.CompanyMainTelephoneNumber;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.HomeFaxNumber))
                    {
                        l_objEWSContact.PhoneNumbers[PhoneNumberKey.HomeFax] = f_sysContactItem.HomeFaxNumber;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.HomeTelephoneNumber))
                    {
                        l_objEWSContact.PhoneNumbers[PhoneNumberKey.HomePhone] = f_sysContactItem.HomeTelephoneNumber;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.Home2TelephoneNumber))
                    {
                        l_objEWSContact.PhoneNumbers[PhoneNumberKey.HomePhone2] = f_sysContactItem.Home2TelephoneNumber;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.ISDNNumber))
                    {
                        l_objEWSContact.PhoneNumbers[PhoneNumberKey.Isdn] = f_sysContactItem.ISDNNumber;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.MobileTelephoneNumber))
                    {
                        l_objEWSContact.PhoneNumbers[PhoneNumberKey.MobilePhone] = f_sysContactItem.MobileTelephoneNumber;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.OtherFaxNumber))
                    {
                        l_objEWSContact.PhoneNumbers[PhoneNumberKey.OtherFax] = f_sysContactItem.OtherFaxNumber;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.OtherTelephoneNumber))
                    {
                        l_objEWSContact.PhoneNumbers[PhoneNumberKey.OtherTelephone] = f_sysContactItem.OtherTelephoneNumber;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.PagerNumber))
                    {
                        l_objEWSContact.PhoneNumbers[PhoneNumberKey.Pager] = f_sysContactItem.PagerNumber;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.PrimaryTelephoneNumber))
                    {
                        l_objEWSContact.PhoneNumbers[PhoneNumberKey.PrimaryPhone] = f_sysContactItem.PrimaryTelephoneNumber;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.RadioTelephoneNumber))
                    {
                        l_objEWSContact.PhoneNumbers[PhoneNumberKey.RadioPhone] = f_sysContactItem.RadioTelephoneNumber;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.TelexNumber))
                    {
                        l_objEWSContact.PhoneNumbers[PhoneNumberKey.Telex] = f_sysContactItem.TelexNumber;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.TTYTDDTelephoneNumber))
                    {
                        l_objEWSContact.PhoneNumbers[PhoneNumberKey.TtyTddPhone] = f_sysContactItem.TTYTDDTelephoneNumber;
                    }
                    //// Assistant Name
                    if (!String.IsNullOrEmpty(f_sysContactItem.AssistantName))
                    {
                        l_objEWSContact.AssistantName = f_sysContactItem.AssistantName;
                    }
                    //// Company Name
                    if (!String.IsNullOrEmpty(f_sysContactItem.CompanyName))
                    {
                        l_objEWSContact.CompanyName = f_sysContactItem.CompanyName;
                    }
                    //// Email addresses
                    EmailAddress emailAdd1 = new EmailAddress();
                    if (!String.IsNullOrEmpty(f_sysContactItem.Email1Address))
                    {
                        emailAdd1.Address = f_sysContactItem.Email1Address;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.Email1DisplayName))
                    {
                        emailAdd1.Name = f_sysContactItem.Email1DisplayName;
                    }
                    // An entry is stored only when it has an address. A display name without an
                    // address is dropped, while an address without a name is stored with no name.
                    if (emailAdd1 != null && !String.IsNullOrEmpty(emailAdd1.Address))
                    {
                        l_objEWSContact.EmailAddresses[EmailAddressKey.EmailAddress1] = emailAdd1;
                    }

                    EmailAddress emailAdd2 = new EmailAddress();
                    if (!String.IsNullOrEmpty(f_sysContactItem.Email2Address))
                    {
                        emailAdd2.Address = f_sysContactItem.Email2Address;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.Email2DisplayName))
                    {
                        emailAdd2.Name = f_sysContactItem.Email2DisplayName;
                    }
                    if (emailAdd2 != null && !String.IsNullOrEmpty(emailAdd2.Address))
                    {
                        l_objEWSContact.EmailAddresses[EmailAddressKey.EmailAddress2] = emailAdd2;
                    }

                    EmailAddress emailAdd3 = new EmailAddress();
                    if (!String.IsNullOrEmpty(f_sysContactItem.Email3Address))
                    {
                        emailAdd3.Address = f_sysContactItem.Email3Address;
                    }
                    if (!String.IsNullOrEmpty(f_sysContactItem.Email3DisplayName))
                    {
                        emailAdd3.Name = f_sysContactItem.Email3DisplayName;
                    }
                    if (emailAdd3 != null && !String.IsNullOrEmpty(emailAdd3.Address))
                    {
                        l_objEWSContact.EmailAddresses[EmailAddressKey.EmailAddress3] = emailAdd3;
                    }
                    //// Children
                    if (!String.IsNullOrEmpty(f_sysContactItem.Children) && f_sysContactItem.Children.IndexOfAny(new char[] { ';', ',' }) >= 0)
                    {
                        //// Children
                        char[] symbolsBetweenValues = { ';', ',' };
                        // Split on ';' and ',' with empty pieces removed, but not trimmed. "Ann,
                        // Bob" gives "Ann" and " Bob".
                        string[] children = f_sysContactItem.Children.Split(symbolsBetweenValues, StringSplitOptions.RemoveEmptyEntries);
                        foreach (String str in children)
                        {
                            l_objEWSContact.Children.Add(str);
                        }
                    }
                    //// Companies
                    if (!String.IsNullOrEmpty(f_sysContactItem.Companies))
                    {
                        //// Companies
                        char[] symbolsBetweenValues = { ';', ',' };
                        // Companies are split the same way as children, with no trimming.
                        string[] companies = f_sysContactItem.Companies.Split(symbolsBetweenValues, StringSplitOptions.RemoveEmptyEntries);
                        foreach (String str in companies)
                        {
                            l_objEWSContact.Companies.Add(str);
                        }
                    }
                    //// Contact Image
                    if (f_sysContactItem.Attachments != null && f_sysContactItem.Attachments.Count > 0)
                    {
                        foreach (TORTEZA.SysMessagingItems.Attachment attachment in f_sysContactItem.Attachments)
                        {
                            // Every attachment of the contact is passed as picture data, whatever
                            // its type or name.
                            l_objEWSContact.SetContactPicture(attachment.AsArray);
                        }
                    }
                }
            }
            catch (System.Exception Exp)
            {
                // A failing step ends the mapping. Every field after it stays unset in the
                // returned contact.
                m_objLogFile.LogError("Office365Engine", sourceRoutine, Exp);
            }
            return l_objEWSContact;
        }

        /// <summary>
        /// To Convert Distribution List Class To Exchange (ContactGroup) Type
        /// </summary>
        /// <param name="p_sysDistListItem">Distribution List Object</param>
        /// <param name="p_objExchangeService">Instance of ExchangeService object.</param>
        /// <returns>Returns the converted ContactGroup Object</returns>
        internal ContactGroup ConvertDistListToEWSContactGroup(TORTEZA.SysMessagingItems.DistListItem p_sysDistListItem, ExchangeService p_objExchangeService)
        {
            // Builds a ContactGroup from a distribution list. Errors are logged under the contact
            // converter's routine name, and the partly built group is returned. A null list gives
            // an empty group.
            string sourceRoutine = "ConvertContactToEWSContact";
            ContactGroup l_objEWSContactGroup = new ContactGroup(p_objExchangeService);
            try
            {
                if (p_sysDistListItem != null)
                {
                    //// DisplayName
                    if (!String.IsNullOrEmpty(p_sysDistListItem.DLName))
                    {
                        // The display name comes from DLName. The later Subject mapping also uses
                        // DLName, so both show the same name.
                        l_objEWSContactGroup.DisplayName = p_sysDistListItem.DLName;
                    }
                    //// Body Type
                    if (p_sysDistListItem.HTMLBody != null && p_sysDistListItem.HTMLBody != "")
                    {
                        // HTML, then RTF, then the plain body: the first non-empty one is used.
                        l_objEWSContactGroup.Body = p_sysDistListItem.HTMLBody;
                        l_objEWSContactGroup.Body.BodyType = BodyType.HTML;
                    }
                    else if (p_sysDistListItem.RTFBody != null && p_sysDistListItem.RTFBody != "")
                    {
                        // The RTF's plain text becomes a text body.
                        l_objEWSContactGroup.Body = getRtfText(p_sysDistListItem.RTFBody);
                        l_objEWSContactGroup.Body.BodyType = BodyType.Text;
                    }
                    else if (p_sysDistListItem.Body != null && p_sysDistListItem.Body != "")
                    {
                        l_objEWSContactGroup.Body = p_sysDistListItem.Body;
                        l_objEWSContactGroup.Body.BodyType = BodyType.Text;
                    }
                    //// Subject
                    if(p_sysDistListItem.Subject != null && p_sysDistListItem.Subject != "")
                    {
                        // Subject takes DLName, and only when the item's own Subject is non-empty.
                        // A list with a blank subject gets no subject at all.
                        l_objEWSContactGroup.Subject = p_sysDistListItem.DLName;
                    }
                    //// members
                    if (p_sysDistListItem.Members != null)
                    {
                        foreach (DistListEntry item in p_sysDistListItem.Members)
                        {
                            GroupMember l_objgroupMember = null;
                            // A member is added only when both name and address are present,
                            // with its name, its address and the SMTP routing type.
                            if (!String.IsNullOrEmpty(item.Name) && !String.IsNullOrEmpty(item.EmailID))
                            {
                                // Each entry becomes a one-off SMTP member. Entries missing a name
                                // or an address are skipped silently.
                                l_objgroupMember = new GroupMember(item.Name, item.EmailID, "SMTP");
                                l_objEWSContactGroup.Members.Add(l_objgroupMember);
                            }
                        }
                    }
                    ////categories
                    if (p_sysDistListItem.Categories != null)
                    {
                        // Categories split on ';' only. "Red;Blue" gives two categories, while
                        // "Red,Blue" stays a single category.
                        string[] arrTemp = (p_sysDistListItem.Categories).Split(';');
                        foreach(string strCategory in arrTemp)
                        {
                            if (!String.IsNullOrEmpty(strCategory))
                            {
                            var categoryTemp = strCategory.Trim();
                            l_objEWSContactGroup.Categories.Add(categoryTemp);
                            }
                        }                        
                    }
                }  
            }
            catch (System.Exception Exp)
            {
                // Returns the group as built up to the point of failure. addItem still saves it.
                m_objLogFile.LogError("Office365Engine", sourceRoutine, Exp);
            }
            return l_objEWSContactGroup;
        }


        /// <summary>
        /// To Convert Appointment(Calendar) Class To Exchange(Calendar) Type
        /// </summary>
        /// <param name="p_sysAppointmentItem">Appointment Object</param>
        /// <param name="p_objExchangeService">Instance of ExchangeService object.</param>
        /// <returns>Returns the converted Appointment Object</returns>
        internal Appointment ConvertCalendarTOEWSCalendar(TORTEZA.SysMessagingItems.AppointmentItem p_sysAppointmentItem, ExchangeService p_objExchangeService)
        {
            // Builds an Appointment from the item, either from the ICS file or from its fields,
            // and then applies the shared fields below. Mapping errors are logged and the partly
            // filled appointment is returned. This method does not return null.
            string sourceRoutine = "ConvertCalendarTOEWSCalendar";
            Appointment l_objEWSAppointment = new Appointment(p_objExchangeService);
            try
            {
                // An existing ICS file provides the whole appointment as MIME. The body, times,
                // recurrence and attachments from the fields are then skipped, but the subject and
                // the other fields below still override it. A path to a missing file counts as none.
                if (!String.IsNullOrEmpty(p_sysAppointmentItem.ICSPath) && File.Exists(p_sysAppointmentItem.ICSPath))
                {
                    if (File.Exists(p_sysAppointmentItem.ICSPath))
                    {
                        // The array is sized from the file length, and the whole ICS is read into
                        // it at once.
                        FileInfo info = new FileInfo(p_sysAppointmentItem.ICSPath);
                        byte[] array = new byte[info.Length];
                        using (FileStream stream = new FileStream(p_sysAppointmentItem.ICSPath, FileMode.Open))
                        {
                            stream.Read(array, 0, array.Length);
                        }
                        // The ICS content is given as MIME with the "UTF8" label, the same way the
                        // mail converter handles EML files.
                        l_objEWSAppointment.MimeContent = new MimeContent("UTF8", array);
                    }
                }
                else if (p_sysAppointmentItem != null)
                {
                    //// Body Type
                    if (p_sysAppointmentItem.HTMLBody != null && p_sysAppointmentItem.HTMLBody != "")
                    {
                        // Body order is HTML, then RTF, then the plain body. The first non-empty
                        // one wins.
                        l_objEWSAppointment.Body = p_sysAppointmentItem.HTMLBody;
                        l_objEWSAppointment.Body.BodyType = BodyType.HTML;
                    }
                    else if (p_sysAppointmentItem.RTFBody != null && p_sysAppointmentItem.RTFBody != "")
                    {
                        // The RTF's plain text becomes a text body.
                        l_objEWSAppointment.Body = getRtfText(p_sysAppointmentItem.RTFBody);
                        l_objEWSAppointment.Body.BodyType = BodyType.Text;
                    }
                    else if (p_sysAppointmentItem.Body != null && p_sysAppointmentItem.Body != "")
                    {
                        l_objEWSAppointment.Body = p_sysAppointmentItem.Body;
                        l_objEWSAppointment.Body.BodyType = BodyType.Text;
                    }

                    //// Start Time
                    if (p_sysAppointmentItem.Start > DateTime.MinValue && p_sysAppointmentItem.Start < DateTime.MaxValue)
                    {
                        // For an all-day event the time of day is removed: a Start of 15:45:10
                        // becomes 00:00:00 on the same day. This also overwrites Start on the
                        // source item itself.
                        if (p_sysAppointmentItem.AllDayEvent == true)
                        {
                            TimeSpan tsTemp = new TimeSpan(p_sysAppointmentItem.Start.Hour, p_sysAppointmentItem.Start.Minute, p_sysAppointmentItem.Start.Second);
                            p_sysAppointmentItem.Start = p_sysAppointmentItem.Start.Subtract(tsTemp);
                            l_objEWSAppointment.Start = p_sysAppointmentItem.Start;
                        }
                        else
                        {
                            l_objEWSAppointment.Start = p_sysAppointmentItem.Start;
                        }
                    }
                    //// End Time
                    if (p_sysAppointmentItem.End > DateTime.MinValue && p_sysAppointmentItem.End < DateTime.MaxValue)
                    {
                        if (p_sysAppointmentItem.AllDayEvent == true)
                        {
                            // Date keeps only the calendar day, so an End of 23:59 becomes
                            // midnight at the start of that day.
                            l_objEWSAppointment.End = p_sysAppointmentItem.End.Date;
                        }
                        else
                        {
                            l_objEWSAppointment.End = p_sysAppointmentItem.End;
                        }
                    }
                    //// Recurrence
                    if (p_sysAppointmentItem.IsRecurring)
                    {
                        // A null pattern from the helper leaves the appointment without
                        // recurrence, so it is saved as a single occurrence.
                        Recurrence l_objEWSRecurrence = this.setRecurrenceForAppointment(p_sysAppointmentItem);
                        if (l_objEWSRecurrence != null)
                            l_objEWSAppointment.Recurrence = l_objEWSRecurrence;
                    }
                    //// Attachments
                    if (p_sysAppointmentItem.Attachments != null && p_sysAppointmentItem.Attachments.Count > 0)
                    {
                        foreach (TORTEZA.SysMessagingItems.Attachment attachment in p_sysAppointmentItem.Attachments)
                        {
                            l_objEWSAppointment.Attachments.AddFileAttachment(attachment.FileName, attachment.AsArray);
                        }
                    }
                }

                // These fields apply on both paths, so on the ICS path they override what the MIME
                // content set.
                if (p_sysAppointmentItem != null)
                {

                    //// Subject
                    if (p_sysAppointmentItem.Subject != null && p_sysAppointmentItem.Subject != "")
                    {                       
                        // Only trailing NUL characters are cut: "Review\0\0" becomes "Review".
                        // NULs inside the text remain.
                        if (p_sysAppointmentItem.Subject.Contains(Convert.ToChar(0)))
                        {
                            l_objEWSAppointment.Subject = p_sysAppointmentItem.Subject.TrimEnd(new char[] { '\0' });
                        }
                        else
                        {
                            l_objEWSAppointment.Subject = p_sysAppointmentItem.Subject;
                        }
                    }
                    ////Location
                    if (p_sysAppointmentItem.Location != null && p_sysAppointmentItem.Location != "")
                    {
                        l_objEWSAppointment.Location = p_sysAppointmentItem.Location;
                    }
                    ////IsReminderSet
                    l_objEWSAppointment.IsReminderSet = p_sysAppointmentItem.ReminderSet;
                    // The reminder flag is always copied. Minutes and due time are copied only
                    // when it is on, and the due time only when it is not a MinValue or MaxValue
                    // sentinel.
                    if (p_sysAppointmentItem.ReminderSet == true)
                    {
                        ////ReminderMinutesBeforeStart
                        l_objEWSAppointment.ReminderMinutesBeforeStart = p_sysAppointmentItem.ReminderMinutesBeforeStart;
                        if (DateTime.MinValue != p_sysAppointmentItem.ReminderTime && DateTime.MaxValue != p_sysAppointmentItem.ReminderTime)
                        {
                            l_objEWSAppointment.ReminderDueBy = p_sysAppointmentItem.ReminderTime;
                        }
                    }
                    ////StartTimeZone
                    if (p_sysAppointmentItem.StartTimeZone != null)
                    {
                        // Whenever the source names a zone, the machine's local zone is used. The
                        // source zone and its offset are only written to the log, not converted.
                        l_objEWSAppointment.StartTimeZone = TimeZoneInfo.Local;
                        m_objLogFile.LogError("Office365Engine", sourceRoutine + "StartTimeZoneOffset" , p_sysAppointmentItem.StartTimeZoneOffset);
                        m_objLogFile.LogError("Office365Engine", sourceRoutine + "StartTimeZone" , p_sysAppointmentItem.StartTimeZone);
                    }
                    ////EndTimeZone
                    if (p_sysAppointmentItem.EndTimeZone != null)
                    {
                        m_objLogFile.LogError("Office365Engine", sourceRoutine + "EndTimeZoneOffset" , p_sysAppointmentItem.EndTimeZoneOffset);
                        m_objLogFile.LogError("Office365Engine", sourceRoutine + "EndTimeZone" , p_sysAppointmentItem.EndTimeZone);
                        l_objEWSAppointment.EndTimeZone = TimeZoneInfo.Local;
                    }
                    ////FreeBusyStatus
                    if (p_sysAppointmentItem.BusyStatus >= 0)
                    {
                        // 0 to 5 map to Free, Tentative, Busy, OOF, WorkingElsewhere and NoData.
                        // Above 5 gives Free, and negative values leave the status unset.
                        switch (p_sysAppointmentItem.BusyStatus)
                        {
                            case 0:
                                l_objEWSAppointment.LegacyFreeBusyStatus = LegacyFreeBusyStatus.Free;
                                break;
                            case 1:
                                l_objEWSAppointment.LegacyFreeBusyStatus = LegacyFreeBusyStatus.Tentative;
                                break;
                            case 2:
                                l_objEWSAppointment.LegacyFreeBusyStatus = LegacyFreeBusyStatus.Busy;
                                break;
                            case 3:
                                l_objEWSAppointment.LegacyFreeBusyStatus = LegacyFreeBusyStatus.OOF;
                                break;
                            case 4:
                                l_objEWSAppointment.LegacyFreeBusyStatus = LegacyFreeBusyStatus.WorkingElsewhere;
                                break;
                            case 5:
                                l_objEWSAppointment.LegacyFreeBusyStatus = LegacyFreeBusyStatus.NoData;
                                break;
                            default:
                                l_objEWSAppointment.LegacyFreeBusyStatus = LegacyFreeBusyStatus.Free;
                                break;
                        }
                    }
                    ////Importance
                    if (p_sysAppointmentItem.Importance >= 0 && p_sysAppointmentItem.Importance < 3)
                    {
                        // As for mail, only 0 to 2 are mapped, and other values leave Importance
                        // unset.
                        switch (p_sysAppointmentItem.Importance)
                        {
                            case 2:
                                l_objEWSAppointment.Importance = Importance.High;
                                break;
                            case 1:
                                l_objEWSAppointment.Importance = Importance.Normal;
                                break;
                            case 0:
                                l_objEWSAppointment.Importance = Importance.Low;
                                break;
                            default:
                                l_objEWSAppointment.Importance = Importance.Normal;
                                break;
                        }
                    }
                    //// Categories
                    if (p_sysAppointmentItem.Categories != null)
                    {
                        // Split on ';' and ',' and trimmed after splitting, so empty and blank
                        // pieces are dropped: "A; ;B" gives "A" and "B".
                        char[] charArr = { ';', ',' };
                        string[] arrTemp = (p_sysAppointmentItem.Categories).Split(charArr);
                        foreach (string str in arrTemp)
                        {
                            var categoryTemp = str.Trim();
                            if (!String.IsNullOrEmpty(categoryTemp))
                            {
                                l_objEWSAppointment.Categories.Add(categoryTemp);
                            }
                        }
                    }
                    ////Sensitivity
                    if (p_sysAppointmentItem.Sensitivity >= 0)
                    {
                        // 0 to 3 are mapped. Other non-negative values become Normal, and
                        // negatives leave Sensitivity unset.
                        switch (p_sysAppointmentItem.Sensitivity)
                        {
                            case 0:
                                l_objEWSAppointment.Sensitivity = Sensitivity.Normal;
                                break;
                            case 1:
                                l_objEWSAppointment.Sensitivity = Sensitivity.Personal;
                                break;
                            case 2:
                                l_objEWSAppointment.Sensitivity = Sensitivity.Private;
                                break;
                            case 3:
                                l_objEWSAppointment.Sensitivity = Sensitivity.Confidential;
                                break;
                            default:
                                l_objEWSAppointment.Sensitivity = Sensitivity.Normal;
                                break;
                        }
                    }
                    ////ResponseRequested
                    if (p_sysAppointmentItem.ResponseRequested == true)
                    {
                        // Only true is copied. A false source value leaves the library default in
                        // place.
                        l_objEWSAppointment.IsResponseRequested = true;
                    }                   
                    // Any exception while setting the flag is ignored, so the attendee mapping
                    // below still runs.
                    try
                    {
                        if (p_sysAppointmentItem.FlagStatus >= 0)
                        {
                            switch (p_sysAppointmentItem.FlagStatus)
                            {
                                case 0:
                                    l_objEWSAppointment.Flag.FlagStatus = ItemFlagStatus.NotFlagged;
                                    break;
                                case 1:
                                    l_objEWSAppointment.Flag.FlagStatus = ItemFlagStatus.Complete;
                                    break;
                                case 2:
                                    l_objEWSAppointment.Flag.FlagStatus = ItemFlagStatus.Flagged;
                                    break;
                                default:
                                    l_objEWSAppointment.Flag.FlagStatus = ItemFlagStatus.NotFlagged;
                                    break;
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                    //// OptionalAttendees
                    if (p_sysAppointmentItem.OptionalAttendees != null)
                    {
                        char[] charArr = { ';' };
                        string[] arrTemp = (p_sysAppointmentItem.OptionalAttendees).Split(charArr);
                        foreach (string str in arrTemp)
                        {
                            if (!String.IsNullOrEmpty(str))
                            {
                                l_objEWSAppointment.OptionalAttendees.Add(str);
                            }
                        }
                    }
                    //// RequiredAttendees
                    if (p_sysAppointmentItem.RequiredAttendees != null)
                    {
                        char[] charArr = { ';' };
                        // Required attendees use the same split rule as optional ones.
                        string[] arrTemp = (p_sysAppointmentItem.RequiredAttendees).Split(charArr);
                        foreach (string str in arrTemp)
                        {
                            if (!String.IsNullOrEmpty(str))
                            {
                                l_objEWSAppointment.RequiredAttendees.Add(str);
                            }
                        }
                    }

                }

            }
            catch (System.Exception Exp)
            {
                // A failure stops the remaining mapping. The appointment is returned with what was
                // set before it.
                m_objLogFile.LogError("Office365Engine", sourceRoutine, Exp);
            }
            return l_objEWSAppointment;
        }

        /// <summary>
        /// To Convert Task Object to EWS Task type.
        /// </summary>
        /// <param name="p_sysTaskItem">TaskItem Object</param>
        /// <param name="p_objExchangeService">Instance of ExchangeService object.</param>
        /// <returns>Returns the converted Task Object</returns>
        internal Task ConvertTaskToEWSTask(TORTEZA.SysMessagingItems.TaskItem p_sysTaskItem, ExchangeService p_objExchangeService)
        {
            // Builds a Task from the item. Dates equal to DateTime.MinValue, and counts at zero or
            // below, count as unset and are skipped. Errors are logged and the partly filled task
            // is returned, so addItem may save it.
            string sourceRoutine = "ConvertTaskToEWSTask";
            Task l_objEWSTask = new Task(p_objExchangeService);
            try
            {
                if (p_sysTaskItem != null)
                {
                    //// start
                    if (p_sysTaskItem.CommonStart != DateTime.MinValue)
                    {
                        // StartDate comes from CommonStart first and is replaced below by
                        // StartDate whenever that one is set, so StartDate wins when both exist.
                        l_objEWSTask.StartDate = p_sysTaskItem.CommonStart;
                    }
                    //// Body Type
                    if (p_sysTaskItem.HTMLBody != null && p_sysTaskItem.HTMLBody != "")
                    {
                        l_objEWSTask.Body = p_sysTaskItem.HTMLBody;
                        l_objEWSTask.Body.BodyType = BodyType.HTML;
                    }
                    else if (p_sysTaskItem.RTFBody != null && p_sysTaskItem.RTFBody != "")
                    {
                        // The RTF's plain text becomes a text body.
                        l_objEWSTask.Body = getRtfText(p_sysTaskItem.RTFBody);
                        l_objEWSTask.Body.BodyType = BodyType.Text;
                    }
                    else if (p_sysTaskItem.Body != null && p_sysTaskItem.Body != "")
                    {
                        l_objEWSTask.Body = p_sysTaskItem.Body;
                        l_objEWSTask.Body.BodyType = BodyType.Text;
                    }
                    ////Importance
                    if (p_sysTaskItem.Importance >= 0)
                    {
                        switch (p_sysTaskItem.Importance)
                        {
                            case 0:
                                l_objEWSTask.Importance = Importance.Low;
                                break;
                            case 1:
                                l_objEWSTask.Importance = Importance.Normal;
                                break;
                            case 2:
                                l_objEWSTask.Importance = Importance.High;
                                break;
                            default:
                                l_objEWSTask.Importance = Importance.Normal;
                                break;
                        }
                    }
                    ////Status
                    switch (p_sysTaskItem.Status)
                    {
                        // Only these five statuses are mapped. Any other value leaves the library
                        // default.
                        case Status.NotStarted:
                            l_objEWSTask.Status = TaskStatus.NotStarted;
                            break;
                        case Status.InProgress:
                            l_objEWSTask.Status = TaskStatus.InProgress;
                            break;
                        case Status.Completed:
                            l_objEWSTask.Status = TaskStatus.Completed;
                            break;
                        case Status.WaitingForOtherPerson:
                            l_objEWSTask.Status = TaskStatus.WaitingOnOthers;
                            break;
                        case Status.Deferred:
                            l_objEWSTask.Status = TaskStatus.Deferred;
                            break;
                    }
                    ////Sensitivity
                    if (p_sysTaskItem.Sensitivity >= 0)
                    {
                        switch (p_sysTaskItem.Sensitivity)
                        {
                            case 0:
                                l_objEWSTask.Sensitivity = Sensitivity.Normal;
                                break;
                            case 1:
                                l_objEWSTask.Sensitivity = Sensitivity.Personal;
                                break;
                            case 2:
                                l_objEWSTask.Sensitivity = Sensitivity.Private;
                                break;
                            case 3:
                                l_objEWSTask.Sensitivity = Sensitivity.Confidential;
                                break;
                            default:
                                l_objEWSTask.Sensitivity = Sensitivity.Normal;
                                break;
                        }
                    }
                    ////IsReminderSet
                    if (p_sysTaskItem.ReminderSet == true)
                    {
                        l_objEWSTask.IsReminderSet = true;
                    }
                    else
                    {
                        l_objEWSTask.IsReminderSet = false;
                    }
                    ////ReminderMinutesBeforeStart
                    if (p_sysTaskItem.ReminderMinutesBeforeStart > 0)
                    {
                        // Zero or negative minutes leave the default reminder lead time.
                        l_objEWSTask.ReminderMinutesBeforeStart = p_sysTaskItem.ReminderMinutesBeforeStart;
                    }
                    ////ReminderDueBy
                    if (p_sysTaskItem.ReminderTime != DateTime.MinValue)
                    {
                        // The due-by time is set even when IsReminderSet was false.
                        l_objEWSTask.ReminderDueBy = p_sysTaskItem.ReminderTime;
                    }
                    //// Subject
                    if (p_sysTaskItem.Subject != null && p_sysTaskItem.Subject != "")
                    {
                        l_objEWSTask.Subject = p_sysTaskItem.Subject;
                    }
                    //// due
                    if (p_sysTaskItem.DueDate > DateTime.MinValue)
                    {
                        l_objEWSTask.DueDate = p_sysTaskItem.DueDate;
                    }
                    //// estart
                    if (p_sysTaskItem.StartDate > DateTime.MinValue)
                    {
                        // This overwrites the value taken from CommonStart above.
                        l_objEWSTask.StartDate = p_sysTaskItem.StartDate;
                    }
                    //// complete
                    if (p_sysTaskItem.DateCompleted > DateTime.MinValue)
                    {
                        l_objEWSTask.CompleteDate = p_sysTaskItem.DateCompleted;
                    }
                    //// Categories
                    if (p_sysTaskItem.Categories != null)
                    {
                        // Split on ',' and ';' and trimmed, so empty and blank entries are
                        // dropped.
                        char[] charArr = { ',', ';' };
                        string[] arrTemp = (p_sysTaskItem.Categories).Split(charArr);
                        foreach (string str in arrTemp)
                        {
                            var categoryTemp = str.Trim();
                            if (categoryTemp != "")
                            {
                                l_objEWSTask.Categories.Add(categoryTemp);
                            }
                        }
                    }
                    //// PercentComplete
                    if (p_sysTaskItem.PercentComplete > 0)
                    {
                        // A zero percentage leaves the default rather than writing 0.
                        l_objEWSTask.PercentComplete = p_sysTaskItem.PercentComplete;
                    }
                    //// ActualWork
                    if (p_sysTaskItem.ActualWork > 0)
                    {
                        l_objEWSTask.ActualWork = p_sysTaskItem.ActualWork;
                    }
                    //// TotalWork
                    if (p_sysTaskItem.TotalWork > 0)
                    {
                        l_objEWSTask.TotalWork = p_sysTaskItem.TotalWork;
                    }
                    //// Mileage
                    if (!String.IsNullOrEmpty(p_sysTaskItem.Mileage))
                    {
                        l_objEWSTask.Mileage = p_sysTaskItem.Mileage;
                    }
                    //// Companies
                    if (!String.IsNullOrEmpty(p_sysTaskItem.Companies))
                    {
                        //// Companies
                        char[] symbolsBetweenValues = { ';' };
                        // Companies split on ';' only here, unlike contacts, where ',' also
                        // separates entries.
                        string[] companies = p_sysTaskItem.Companies.Split(symbolsBetweenValues, StringSplitOptions.RemoveEmptyEntries);
                        foreach (String str in companies)
                        {
                            l_objEWSTask.Companies.Add(str);
                        }
                    }
                    //// BillingInformation
                    if (!String.IsNullOrEmpty(p_sysTaskItem.BillingInformation))
                    {
                        l_objEWSTask.BillingInformation = p_sysTaskItem.BillingInformation;
                    }
                    //// Recurrence
                    if (p_sysTaskItem.IsRecurring && p_sysTaskItem.ObjectRecurrence != null)
                    {
                        // The result of the helper is assigned as it is, even when it returns
                        // null.
                        Recurrence l_objEWSRecurrence = this.setRecurrenceForTask(p_sysTaskItem);
                        l_objEWSTask.Recurrence = l_objEWSRecurrence;
                    }                   
                    //// Attachments
                    if (p_sysTaskItem.Attachments != null && p_sysTaskItem.Attachments.Count > 0)
                    {
                        foreach (TORTEZA.SysMessagingItems.Attachment attachment in p_sysTaskItem.Attachments)
                        {
                            // Each attachment is added under its own file name, including
                            // duplicates.
                            l_objEWSTask.Attachments.AddFileAttachment(attachment.FileName, attachment.AsArray);
                        }
                    }
                }
            }
            catch (System.Exception Exp)
            {
                m_objLogFile.LogError("Office365Engine", sourceRoutine, Exp);
            }
            return l_objEWSTask;
        }
       
        /// <summary>
        /// To prepare the Recurrence object of Contact Calendar
        /// </summary>
        /// <param name="p_sysAppointmentItem">Appointment Object</param>
        /// <returns>Recurrence instance</returns>
        private Recurrence setRecurrenceForAppointment(TORTEZA.SysMessagingItems.AppointmentItem p_sysAppointmentItem)
        {
            // Turns the appointment's recurrence into an EWS pattern: daily, weekly, absolute or
            // relative monthly, absolute or relative yearly. It returns null without a recurrence
            // object or for an unknown pattern. If an error happens after the pattern is built, it
            // is logged and the partly set pattern is returned; if it happens before, null is
            // returned.
            string sourceRoutine = "setRecurrenceForAppointment";
            Recurrence l_objEWSRecurrence = null;
            DayOfTheWeek[] l_arrDayOfTheWeek = null;
            try
            {
                if (p_sysAppointmentItem.RecurrenceObject != null)
                {
                    switch (p_sysAppointmentItem.RecurrenceObject.RecurrencePattern)
                    {
                        case RecType.Daily:
                            // A positive interval builds the pattern with its start and interval.
                            // Otherwise a bare daily pattern is built, and its start is set just
                            // below.
                            if (p_sysAppointmentItem.RecurrenceObject.DailyRecurrence.Interval > 0)
                            {
                                l_objEWSRecurrence = new Recurrence.DailyPattern(p_sysAppointmentItem.RecurrenceObject.RecurrenceStartDate, p_sysAppointmentItem.RecurrenceObject.DailyRecurrence.Interval);
                            }
                            else
                            {
                                // A bare pattern gets no interval from the source, so the library
                                // default applies.
                                l_objEWSRecurrence = new Recurrence.DailyPattern();
                            }
                            //// start
                            if (p_sysAppointmentItem.RecurrenceObject.RecurrenceStartDate != DateTime.MinValue)
                            {
                                // The start and end dates are copied here when set, before the end
                                // rule below is chosen.
                                l_objEWSRecurrence.StartDate = p_sysAppointmentItem.RecurrenceObject.RecurrenceStartDate;
                            }
                            if (p_sysAppointmentItem.RecurrenceObject.RecurrenceEndDate != DateTime.MinValue)
                            {
                                l_objEWSRecurrence.EndDate = p_sysAppointmentItem.RecurrenceObject.RecurrenceEndDate;
                            }
                            // A start later than the end usually means the end was left at
                            // DateTime.MinValue. Then NoEndDate gives a series with no end, or a
                            // positive Occurrence gives that count; with Occurrence at 0, neither
                            // is set.
                            if (p_sysAppointmentItem.RecurrenceObject.DailyRecurrence.NoEndDate || p_sysAppointmentItem.RecurrenceObject.RecurrenceStartDate > p_sysAppointmentItem.RecurrenceObject.RecurrenceEndDate)
                            {
                                //// No end date
                                if (p_sysAppointmentItem.RecurrenceObject.DailyRecurrence.NoEndDate)
                                {
                                    l_objEWSRecurrence.NeverEnds();
                                }
                                else if (p_sysAppointmentItem.RecurrenceObject.DailyRecurrence.Occurrence > 0)
                                {
                                    l_objEWSRecurrence.NumberOfOccurrences = p_sysAppointmentItem.RecurrenceObject.DailyRecurrence.Occurrence;
                                }
                            }
                            else
                            {
                                //// End after occurrences
                                if (p_sysAppointmentItem.RecurrenceObject.DailyRecurrence.EndAfter)
                                {
                                    // The EndAfter count is copied without checking that it is
                                    // positive.
                                    l_objEWSRecurrence.NumberOfOccurrences = p_sysAppointmentItem.RecurrenceObject.DailyRecurrence.Occurrence;
                                }
                                //// End after
                                else if (p_sysAppointmentItem.RecurrenceObject.DailyRecurrence.EndBy)
                                {
                                    // EndBy sets both dates again from the source, the same values
                                    // as the assignments above.
                                    l_objEWSRecurrence.StartDate = p_sysAppointmentItem.RecurrenceObject.RecurrenceStartDate;
                                    l_objEWSRecurrence.EndDate = p_sysAppointmentItem.RecurrenceObject.RecurrenceEndDate;
                                }
                            }
                            break;
                        case RecType.Monthly:
                            if (p_sysAppointmentItem.RecurrenceObject.MonthlyRecurrence.RecSubType == RecSubType.Absolute)
                            {
                                // DayOfMonth is parsed from text: "15" means the 15th. Non-numeric
                                // or empty text throws before a pattern exists, so the error is
                                // logged and null is returned, and the appointment gets no
                                // recurrence.
                                l_objEWSRecurrence = new Recurrence.MonthlyPattern(p_sysAppointmentItem.RecurrenceObject.RecurrenceStartDate, p_sysAppointmentItem.RecurrenceObject.MonthlyRecurrence.Interval, Int32.Parse(p_sysAppointmentItem.RecurrenceObject.MonthlyRecurrence.DayOfMonth));
                            }
                            else
                            {
                                // Only the first day in the list is used: "1;3" gives Monday. An
                                // empty day string gives null from getWeekDays, so [0] throws and
                                // null is returned.
                                l_arrDayOfTheWeek = this.getWeekDays(p_sysAppointmentItem.RecurrenceObject.MonthlyRecurrence.Week_Day);
                                // Week 0 to 4 map to First, Second, Third, Fourth and Last.
                                DayOfTheWeekIndex index = this.getWeekIndex(p_sysAppointmentItem.RecurrenceObject.MonthlyRecurrence.Week);
                                l_objEWSRecurrence = new Recurrence.RelativeMonthlyPattern(p_sysAppointmentItem.RecurrenceObject.RecurrenceStartDate, p_sysAppointmentItem.RecurrenceObject.MonthlyRecurrence.Interval, l_arrDayOfTheWeek[0], index);
                            }
                            // For monthly patterns, EndAfter is checked first. A count is then
                            // used even if NoEndDate is also set, unlike the daily and weekly
                            // cases.
                            if (p_sysAppointmentItem.RecurrenceObject.MonthlyRecurrence.EndAfter)
                            {
                                l_objEWSRecurrence.NumberOfOccurrences = p_sysAppointmentItem.RecurrenceObject.MonthlyRecurrence.Occurrence;
                            }
                            else if (p_sysAppointmentItem.RecurrenceObject.MonthlyRecurrence.NoEndDate || p_sysAppointmentItem.RecurrenceObject.RecurrenceStartDate > p_sysAppointmentItem.RecurrenceObject.RecurrenceEndDate)
                            {
                                if (p_sysAppointmentItem.RecurrenceObject.MonthlyRecurrence.NoEndDate)
                                {
                                    l_objEWSRecurrence.NeverEnds();
                                }
                                else if (p_sysAppointmentItem.RecurrenceObject.MonthlyRecurrence.Occurrence > 0)
                                {
                                    l_objEWSRecurrence.NumberOfOccurrences = p_sysAppointmentItem.RecurrenceObject.MonthlyRecurrence.Occurrence;
                                }
                            }
                            else if (p_sysAppointmentItem.RecurrenceObject.MonthlyRecurrence.EndBy)
                            {
                                l_objEWSRecurrence.StartDate = p_sysAppointmentItem.RecurrenceObject.RecurrenceStartDate;
                                l_objEWSRecurrence.EndDate = p_sysAppointmentItem.RecurrenceObject.RecurrenceEndDate;
                            }
                            break;
                        case RecType.Weekly:
                            // Every day listed is used. Unknown entries stay default(DayOfTheWeek)
                            // in the array.
                            l_arrDayOfTheWeek = this.getWeekDays(p_sysAppointmentItem.RecurrenceObject.WeeklyRecurrence.WeekDays);
                            // The interval comes straight from the source, with no positive check
                            // as in the daily case.
                            l_objEWSRecurrence = new Recurrence.WeeklyPattern(p_sysAppointmentItem.RecurrenceObject.RecurrenceStartDate, p_sysAppointmentItem.RecurrenceObject.WeeklyRecurrence.Interval, l_arrDayOfTheWeek);

                            // Weekly ending follows the daily rules. Unlike daily, the start and
                            // end dates are not copied up front, only in the EndBy branch.
                            if (p_sysAppointmentItem.RecurrenceObject.WeeklyRecurrence.NoEndDate || p_sysAppointmentItem.RecurrenceObject.RecurrenceStartDate > p_sysAppointmentItem.RecurrenceObject.RecurrenceEndDate)
                            {
                                if (p_sysAppointmentItem.RecurrenceObject.WeeklyRecurrence.NoEndDate)
                                {
                                    l_objEWSRecurrence.NeverEnds();
                                }
                                else if (p_sysAppointmentItem.RecurrenceObject.WeeklyRecurrence.Occurrence > 0)
                                {
                                    l_objEWSRecurrence.NumberOfOccurrences = p_sysAppointmentItem.RecurrenceObject.WeeklyRecurrence.Occurrence;
                                }
                            }
                            else
                            {
                                if (p_sysAppointmentItem.RecurrenceObject.WeeklyRecurrence.EndAfter)
                                {
                                    l_objEWSRecurrence.NumberOfOccurrences = p_sysAppointmentItem.RecurrenceObject.WeeklyRecurrence.Occurrence;
                                }
                                else if (p_sysAppointmentItem.RecurrenceObject.WeeklyRecurrence.EndBy)
                                {
                                    l_objEWSRecurrence.StartDate = p_sysAppointmentItem.RecurrenceObject.RecurrenceStartDate;
                                    l_objEWSRecurrence.EndDate = p_sysAppointmentItem.RecurrenceObject.RecurrenceEndDate;
                                }
                            }
                            break;
                        case RecType.Yearly:
                            // The month number is cast to Months and mapped by name, so an
                            // out-of-range number returns default(Month).
                            Month monthEnum = setMonthForAppointment((Months)p_sysAppointmentItem.RecurrenceObject.YearlyRecurrence.MonthOfYearEnum);
                            if (p_sysAppointmentItem.RecurrenceObject.YearlyRecurrence.RecSubType == RecSubType.Absolute)
                            {
                                // As in monthly, DayOfMonth must parse as an integer, otherwise
                                // null is returned.
                                l_objEWSRecurrence = new Recurrence.YearlyPattern(p_sysAppointmentItem.RecurrenceObject.RecurrenceStartDate, monthEnum, Int32.Parse(p_sysAppointmentItem.RecurrenceObject.YearlyRecurrence.DayOfMonth));
                            }
                            else
                            {
                                // getWeekDays accepts English day names as well as digits, so an
                                // enum name such as "Friday" maps directly, and only the first day
                                // is used.
                                l_arrDayOfTheWeek = this.getWeekDays(p_sysAppointmentItem.RecurrenceObject.YearlyRecurrence.WeekDaysEnum.ToString());
                                DayOfTheWeekIndex index = this.getWeekIndex((Int32)p_sysAppointmentItem.RecurrenceObject.YearlyRecurrence.WeekEnum);
                                l_objEWSRecurrence = new Recurrence.RelativeYearlyPattern(p_sysAppointmentItem.RecurrenceObject.RecurrenceStartDate, monthEnum, l_arrDayOfTheWeek[0], index);
                            }
                            // Yearly ending is NoEndDate, then EndAfter with a positive count,
                            // then EndBy. The start-after-end test used by the other patterns is
                            // not applied here.
                            if (p_sysAppointmentItem.RecurrenceObject.YearlyRecurrence.NoEndDate)
                            {
                                if (p_sysAppointmentItem.RecurrenceObject.YearlyRecurrence.NoEndDate)
                                {
                                    l_objEWSRecurrence.NeverEnds();
                                }
                            }
                            else if (p_sysAppointmentItem.RecurrenceObject.YearlyRecurrence.EndAfter)
                            {
                                if (p_sysAppointmentItem.RecurrenceObject.YearlyRecurrence.Occurrence > 0)
                                {
                                    l_objEWSRecurrence.NumberOfOccurrences = p_sysAppointmentItem.RecurrenceObject.YearlyRecurrence.Occurrence;
                                }
                            }
                            else if (p_sysAppointmentItem.RecurrenceObject.YearlyRecurrence.EndBy)
                            {
                                l_objEWSRecurrence.StartDate = p_sysAppointmentItem.RecurrenceObject.RecurrenceStartDate;
                                l_objEWSRecurrence.EndDate = p_sysAppointmentItem.RecurrenceObject.RecurrenceEndDate;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (System.Exception Exp)
            {
                // The error is logged, and the pattern object, if already built, is returned with
                // its remaining settings unset.
                m_objLogFile.LogError("Office365Engine", sourceRoutine, Exp);
            }
            return l_objEWSRecurrence;
        }

        /// <summary>
        /// To prepare the recurrence object of Task
        /// <param name="p_sysTaskItem">TaskItem Object</param>
        /// </summary>
        /// <returns>Instance of Recurrence</returns>
        private Recurrence setRecurrenceForTask(TORTEZA.SysMessagingItems.TaskItem p_sysTaskItem)
        {
            // Same mapping as for appointments, with these differences. The absolute monthly start
            // keeps only its date part. A monthly EndAfter needs a positive count. Weekly and
            // yearly patterns copy the start and end dates up front, and a monthly EndBy end keeps
            // only its date part.
            string sourceRoutine = "setRecurrenceForTask";
            Recurrence l_objEWSRecurrence = null;
            DayOfTheWeek[] l_arrDayOfTheWeek = null;
            try
            {
                // A null recurrence object returns null, and the caller assigns that to the task
                // unchanged.
                if (p_sysTaskItem.ObjectRecurrence != null)
                {
                    switch (p_sysTaskItem.ObjectRecurrence.RecurrencePattern)
                    {
                        case RecType.Daily:
                            if (p_sysTaskItem.ObjectRecurrence.DailyRecurrence.Interval > 0)
                            {
                                l_objEWSRecurrence = new Recurrence.DailyPattern(p_sysTaskItem.ObjectRecurrence.RecurrenceStartDate, p_sysTaskItem.ObjectRecurrence.DailyRecurrence.Interval);
                            }
                            else
                            {
                                l_objEWSRecurrence = new Recurrence.DailyPattern();
                            }
                            //// start
                            if (p_sysTaskItem.ObjectRecurrence.RecurrenceStartDate != DateTime.MinValue)
                            {
                                l_objEWSRecurrence.StartDate = p_sysTaskItem.ObjectRecurrence.RecurrenceStartDate;
                            }
                            if (p_sysTaskItem.ObjectRecurrence.RecurrenceEndDate != DateTime.MinValue)
                            {
                                l_objEWSRecurrence.EndDate = p_sysTaskItem.ObjectRecurrence.RecurrenceEndDate;
                            }
                            if (p_sysTaskItem.ObjectRecurrence.DailyRecurrence.NoEndDate || p_sysTaskItem.ObjectRecurrence.RecurrenceStartDate > p_sysTaskItem.ObjectRecurrence.RecurrenceEndDate)
                            {
                                //// No end date
                                if (p_sysTaskItem.ObjectRecurrence.DailyRecurrence.NoEndDate)
                                {
                                    l_objEWSRecurrence.NeverEnds();
                                }
                                else if (p_sysTaskItem.ObjectRecurrence.DailyRecurrence.Occurrence > 0)
                                {
                                    l_objEWSRecurrence.NumberOfOccurrences = p_sysTaskItem.ObjectRecurrence.DailyRecurrence.Occurrence;
                                }
                            }
                            else
                            {
                                //// End after occurrences
                                if (p_sysTaskItem.ObjectRecurrence.DailyRecurrence.EndAfter)
                                {
                                    l_objEWSRecurrence.NumberOfOccurrences = p_sysTaskItem.ObjectRecurrence.DailyRecurrence.Occurrence;
                                }
                                //// End after
                                else if (p_sysTaskItem.ObjectRecurrence.DailyRecurrence.EndBy)
                                {
                                    l_objEWSRecurrence.StartDate = p_sysTaskItem.ObjectRecurrence.RecurrenceStartDate;
                                    l_objEWSRecurrence.EndDate = p_sysTaskItem.ObjectRecurrence.RecurrenceEndDate;
                                }
                            }
                            break;
                        case RecType.Monthly:
                            if (p_sysTaskItem.ObjectRecurrence.MonthlyRecurrence.RecSubType == RecSubType.Absolute)
                            {
                                // Date drops the time of day: a 09:30 start becomes 00:00 on the
                                // same day.
                                l_objEWSRecurrence = new Recurrence.MonthlyPattern(p_sysTaskItem.ObjectRecurrence.RecurrenceStartDate.Date, p_sysTaskItem.ObjectRecurrence.MonthlyRecurrence.Interval, Int32.Parse(p_sysTaskItem.ObjectRecurrence.MonthlyRecurrence.DayOfMonth));
                            }
                            else
                            {
                                l_arrDayOfTheWeek = this.getWeekDays(p_sysTaskItem.ObjectRecurrence.MonthlyRecurrence.Week_Day);
                                DayOfTheWeekIndex index = this.getWeekIndex(p_sysTaskItem.ObjectRecurrence.MonthlyRecurrence.Week);
                                l_objEWSRecurrence = new Recurrence.RelativeMonthlyPattern(p_sysTaskItem.ObjectRecurrence.RecurrenceStartDate, p_sysTaskItem.ObjectRecurrence.MonthlyRecurrence.Interval, l_arrDayOfTheWeek[0], index);
                            }
                            // A zero count under EndAfter falls through to the NoEndDate and EndBy
                            // checks rather than setting zero occurrences.
                            if (p_sysTaskItem.ObjectRecurrence.MonthlyRecurrence.EndAfter && p_sysTaskItem.ObjectRecurrence.MonthlyRecurrence.Occurrence > 0)
                            {
                                l_objEWSRecurrence.NumberOfOccurrences = p_sysTaskItem.ObjectRecurrence.MonthlyRecurrence.Occurrence;
                            }
                            else if (p_sysTaskItem.ObjectRecurrence.MonthlyRecurrence.NoEndDate || p_sysTaskItem.ObjectRecurrence.RecurrenceStartDate > p_sysTaskItem.ObjectRecurrence.RecurrenceEndDate)
                            {
                                if (p_sysTaskItem.ObjectRecurrence.MonthlyRecurrence.NoEndDate)
                                {
                                    l_objEWSRecurrence.NeverEnds();
                                }
                                else if (p_sysTaskItem.ObjectRecurrence.MonthlyRecurrence.Occurrence > 0)
                                {
                                    l_objEWSRecurrence.NumberOfOccurrences = p_sysTaskItem.ObjectRecurrence.MonthlyRecurrence.Occurrence;
                                }
                            }
                            else if (p_sysTaskItem.ObjectRecurrence.MonthlyRecurrence.EndBy)
                            {
                                l_objEWSRecurrence.StartDate = p_sysTaskItem.ObjectRecurrence.RecurrenceStartDate;
                                // The end keeps only its date part, so an end at 17:00 becomes
                                // midnight at the start of that day.
                                l_objEWSRecurrence.EndDate = p_sysTaskItem.ObjectRecurrence.RecurrenceEndDate.Date;
                            }
                            break;
                        case RecType.Weekly:
                            l_arrDayOfTheWeek = this.getWeekDays(p_sysTaskItem.ObjectRecurrence.WeeklyRecurrence.WeekDays);
                            // All listed days are used, as for appointments.
                            l_objEWSRecurrence = new Recurrence.WeeklyPattern(p_sysTaskItem.ObjectRecurrence.RecurrenceStartDate, p_sysTaskItem.ObjectRecurrence.WeeklyRecurrence.Interval, l_arrDayOfTheWeek);
                            //// start
                            if (p_sysTaskItem.ObjectRecurrence.RecurrenceStartDate != DateTime.MinValue)
                            {
                                // Unlike the appointment helper, start and end dates are copied
                                // here, before the end rule is chosen.
                                l_objEWSRecurrence.StartDate = p_sysTaskItem.ObjectRecurrence.RecurrenceStartDate;
                            }
                            if (p_sysTaskItem.ObjectRecurrence.RecurrenceEndDate != DateTime.MinValue)
                            {
                                l_objEWSRecurrence.EndDate = p_sysTaskItem.ObjectRecurrence.RecurrenceEndDate;
                            }
                            if (p_sysTaskItem.ObjectRecurrence.WeeklyRecurrence.NoEndDate || p_sysTaskItem.ObjectRecurrence.RecurrenceStartDate > p_sysTaskItem.ObjectRecurrence.RecurrenceEndDate)
                            {
                                //// No end date
                                if (p_sysTaskItem.ObjectRecurrence.WeeklyRecurrence.NoEndDate)
                                {
                                    l_objEWSRecurrence.NeverEnds();
                                }
                                else if (p_sysTaskItem.ObjectRecurrence.WeeklyRecurrence.Occurrence > 0)
                                {
                                    l_objEWSRecurrence.NumberOfOccurrences = p_sysTaskItem.ObjectRecurrence.WeeklyRecurrence.Occurrence;
                                }
                            }
                            else
                            {
                                //// End after occurrences
                                if (p_sysTaskItem.ObjectRecurrence.WeeklyRecurrence.EndAfter)
                                {
                                    l_objEWSRecurrence.NumberOfOccurrences = p_sysTaskItem.ObjectRecurrence.WeeklyRecurrence.Occurrence;
                                }
                                //// End after
                                else if (p_sysTaskItem.ObjectRecurrence.WeeklyRecurrence.EndBy)
                                {
                                    l_objEWSRecurrence.StartDate = p_sysTaskItem.ObjectRecurrence.RecurrenceStartDate;
                                    l_objEWSRecurrence.EndDate = p_sysTaskItem.ObjectRecurrence.RecurrenceEndDate;
                                }
                            }
                            break;
                        case RecType.Yearly:
                            Month monthEnum = setMonthForAppointment((Months)p_sysTaskItem.ObjectRecurrence.YearlyRecurrence.MonthOfYearEnum);
                            if (p_sysTaskItem.ObjectRecurrence.YearlyRecurrence.RecSubType == RecSubType.Absolute)
                            {
                                l_objEWSRecurrence = new Recurrence.YearlyPattern(p_sysTaskItem.ObjectRecurrence.RecurrenceStartDate, monthEnum, Int32.Parse(p_sysTaskItem.ObjectRecurrence.YearlyRecurrence.DayOfMonth));
                            }
                            else
                            {
                                l_arrDayOfTheWeek = this.getWeekDays(p_sysTaskItem.ObjectRecurrence.YearlyRecurrence.WeekDaysEnum.ToString());
                                DayOfTheWeekIndex index = this.getWeekIndex((Int32)p_sysTaskItem.ObjectRecurrence.YearlyRecurrence.WeekEnum);
                                l_objEWSRecurrence = new Recurrence.RelativeYearlyPattern(p_sysTaskItem.ObjectRecurrence.RecurrenceStartDate, monthEnum, l_arrDayOfTheWeek[0], index);
                            }
                            //// start
                            if (p_sysTaskItem.ObjectRecurrence.RecurrenceStartDate != DateTime.MinValue)
                            {
                                l_objEWSRecurrence.StartDate = p_sysTaskItem.ObjectRecurrence.RecurrenceStartDate;
                            }
                            if (p_sysTaskItem.ObjectRecurrence.RecurrenceEndDate != DateTime.MinValue)
                            {
                                l_objEWSRecurrence.EndDate = p_sysTaskItem.ObjectRecurrence.RecurrenceEndDate;
                            }
                            // Same end order as the appointment yearly case: NoEndDate, then
                            // EndAfter with a positive count, then EndBy.
                            if (p_sysTaskItem.ObjectRecurrence.YearlyRecurrence.NoEndDate)
                            {
                                if (p_sysTaskItem.ObjectRecurrence.YearlyRecurrence.NoEndDate)
                                {
                                    l_objEWSRecurrence.NeverEnds();
                                }
                            }
                            else if (p_sysTaskItem.ObjectRecurrence.YearlyRecurrence.EndAfter)
                            {
                                if (p_sysTaskItem.ObjectRecurrence.YearlyRecurrence.Occurrence > 0)
                                {
                                    l_objEWSRecurrence.NumberOfOccurrences = p_sysTaskItem.ObjectRecurrence.YearlyRecurrence.Occurrence;
                                }
                            }
                            else if (p_sysTaskItem.ObjectRecurrence.YearlyRecurrence.EndBy)
                            {
                                l_objEWSRecurrence.StartDate = p_sysTaskItem.ObjectRecurrence.RecurrenceStartDate;
                                l_objEWSRecurrence.EndDate = p_sysTaskItem.ObjectRecurrence.RecurrenceEndDate;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (System.Exception Exp)
            {
                m_objLogFile.LogError("Office365Engine", sourceRoutine, Exp);
            }
            return l_objEWSRecurrence;
        }

        /// <summary>
        /// Gives the plain text of an RTF body, read through a RichTextBox
        /// </summary>
        /// <param name="p_Rtf">RTF body</param>
        /// <returns>the body's plain text</returns>
        private static string getRtfText(string p_Rtf)
        {
            // The RichTextBox parses the RTF, and its Text property gives the plain text without
            // formatting. The using block disposes the control even when parsing throws.
            using (RichTextBox myrich = new RichTextBox())
            {
                // Invalid RTF makes this setter throw. Callers do not catch it locally, so their
                // outer catch logs it and ends the mapping.
                myrich.Rtf = p_Rtf;
                return myrich.Text;
            }
        }

        /// <summary>
        /// set the Month from string
        /// </summary>
        /// <param name="p_Months">Month as Enum type</param>
        /// <returns>Month as Microsoft.Exchange.WebServices.Data.Month</returns> 
        private static Month setMonthForAppointment(TORTEZA.SysMessagingItems.Months p_Months)
        {
            string sourceRoutine = "setMonthForAppointment";
            // Starts at default(Month), the enum's zero value, which is returned for any Months
            // value not listed below.
            Month objMonth = new Month();
            try
            {
                switch (p_Months)
                {                        
                    case Months.April:
                        objMonth = Month.April;
                        break;
                    case Months.August:
                        objMonth = Month.August;
                        break;
                    case Months.December:
                        objMonth = Month.December;
                        break;
                    case Months.February:
                        objMonth = Month.February;
                        break;
                    case Months.January:
                        objMonth = Month.January;
                        break;
                    case Months.July:
                        objMonth = Month.July;
                        break;
                    case Months.June:
                        objMonth = Month.June;
                        break;
                    case Months.March:
                        objMonth = Month.March;
                        break;
                    case Months.May:
                        objMonth = Month.May;
                        break;
                    case Months.November:
                        objMonth = Month.November;
                        break;
                    case Months.October:
                        objMonth = Month.October;
                        break;
                    case Months.September:
                        objMonth = Month.September;
                        break;
                    // Unlisted values keep default(Month).
                    default:
                        break;
                }
            }
            catch (System.Exception Exp)
            {
                m_objLogFile.LogError("Office365Engine", sourceRoutine, Exp);
            }
            return objMonth;
        }

        /// <summary>
        /// to get the Week Index value
        /// </summary>
        /// <param name="p_WeekIndex"> value for Week Index</param>
        /// <returns>returns week index as Microsoft.Exchange.WebServices.Data.DayOfTheWeekIndex</returns>
        private DayOfTheWeekIndex getWeekIndex(Int32 p_WeekIndex)
        {
            string sourceRoutine = "getWeekIndex";
            // Returns default(DayOfTheWeekIndex) for values outside 0 to 4.
            DayOfTheWeekIndex index = default(DayOfTheWeekIndex);

            try
            {
                switch (p_WeekIndex)
                {
                    case 0:
                        index = DayOfTheWeekIndex.First;
                        break;
                    case 1:
                        index = DayOfTheWeekIndex.Second;
                        break;
                    case 2:
                        index = DayOfTheWeekIndex.Third;
                        break;
                    case 3:
                        index = DayOfTheWeekIndex.Fourth;
                        break;
                    case 4:
                        // Index 4 maps to Last, not a fifth occurrence, so "fifth Friday" and
                        // "last Friday" come out the same.
                        index = DayOfTheWeekIndex.Last;
                        break;
                    // Other values keep the default index.
                    default:
                        break;
                }
            }
            catch (System.Exception Exp)
            {
                m_objLogFile.LogError("Office365Engine", sourceRoutine, Exp);
            }
            return index;
        }

        /// <summary>
        /// To Convert day in week one have to pass string of days like following:-
        /// Strings are:- 1-Monday,  2-Tuesday,  3-Wednesday,  4-Thrusday,  5-Friday,  6-Saturday,  0-Sunday
        /// </summary>
        /// <param name="p_WeekDays">week days as string </param>
        /// <returns>Collection of DayOfWeek</returns>
        private DayOfTheWeek[] getWeekDays(string p_WeekDays)
        {
            // Splits on ';' and maps each piece. Digits 0 to 6, where 0 is Sunday, and English day
            // names are both accepted. "1;5" gives Monday and Friday, while "0;Sat" gives Sunday
            // and a default entry, since "Sat" matches no case. Returns null for null or empty
            // input.
            DayOfTheWeek[] l_objDayOfTheWeek = null;
            int l_intDayCount = 0;
            try
            {
                // Callers index [0] of the result, so null here makes them throw.
                if (String.IsNullOrEmpty(p_WeekDays))
                    return l_objDayOfTheWeek;

                string[] splitTypeString = new string[] { ";" };
                //// Splitting the string
                string[] strDayOfWeek = p_WeekDays.Split(splitTypeString, StringSplitOptions.RemoveEmptyEntries);
                // The array length equals the number of non-empty pieces, including unrecognized
                // ones.
                l_intDayCount = strDayOfWeek.Length;
                l_objDayOfTheWeek = new DayOfTheWeek[l_intDayCount];
                for (int i = 0; i < l_intDayCount; i++)
                {
                    // Matching is exact and case-sensitive: "monday" or " Monday" with a space
                    // match no case.
                    switch (strDayOfWeek[i])
                    {
                        case "1":
                        case "Monday":
                            l_objDayOfTheWeek[i] = DayOfTheWeek.Monday;
                            break;
                        case "2":
                        case "Tuesday":
                            l_objDayOfTheWeek[i] = DayOfTheWeek.Tuesday;
                            break;
                        case "3":
                        case "Wednesday":
                            l_objDayOfTheWeek[i] = DayOfTheWeek.Wednesday;
                            break;
                        case "4":
                        case "Thursday":
                            l_objDayOfTheWeek[i] = DayOfTheWeek.Thursday;
                            break;
                        case "5":
                        case "Friday":
                            l_objDayOfTheWeek[i] = DayOfTheWeek.Friday;
                            break;
                        case "6":
                        case "Saturday":
                            l_objDayOfTheWeek[i] = DayOfTheWeek.Saturday;
                            break;
                        case "0":
                        case "Sunday":
                            l_objDayOfTheWeek[i] = DayOfTheWeek.Sunday;
                            break;
                        // Unmatched entries stay default(DayOfTheWeek) in the array rather than
                        // being removed.
                        default:
                            break;
                    }
                }
            }
            catch (Exception Exp)
            {
                m_objLogFile.LogError("Office365Engine", "getWeekDays", Exp);
            }
            return l_objDayOfTheWeek;
        }

        /// <summary>
        /// To Get the Folder Type
        /// </summary>
        /// <param name="p_objFolderType">Folder Type of the Folder</param>
        /// <returns>Folder Type of the Folder</returns>
        private string GetFolderType(string p_objFolderType)
        {
            // Maps a folder type name to an IPF folder class. Null or empty input returns an empty
            // string, and any other unknown name returns IPF.Note.
            string sourceRoutine = "GetFolderType";
            string l_objFolderType = "";
            try
            {
                if (!String.IsNullOrEmpty(p_objFolderType))
                {
                    switch (p_objFolderType)
                    {
                        // All, NOTE and OTHERS, like the default branch, give plain mail folders.
                        case "All":
                        case "NOTE":
                        case "OTHERS":
                            l_objFolderType = "IPF.Note";
                            break;
                        case "APPOINTMENT":
                            l_objFolderType = "IPF.Appointment";
                            break;
                        case "CONTACT":
                        case "CONTACTGROUP":
                            l_objFolderType = "IPF.Contact";
                            break;
                        case "TASK":
                            l_objFolderType = "IPF.Task";
                            break;
                        case "JOURNAL":
                            l_objFolderType = "IPF.Journal";
                            break;
                        case "STICKYNOTE":
                            l_objFolderType = "IPF.StickyNote";
                            break;
                        default:
                            l_objFolderType = "IPF.Note";
                            break;
                    }
                }
            }
            catch (System.Exception Exp)
            {
                m_objLogFile.LogError("Office365Engine", sourceRoutine, Exp);
            }
            return l_objFolderType;
        }

        /// <summary>
        /// Server certificate validation used during Autodiscover and service calls. Accepts only certificates without policy errors.
        /// </summary>
        /// <param name="sender">Object Sender</param>
        /// <param name="certificate">X509Certificate instance</param>
        /// <param name="chain">X509Chain instance</param>
        /// <param name="sslPolicyErrors">SslPolicyErrors instance</param>
        /// <returns>Returns true if the certificate is valid</returns>
        private bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // A name mismatch, an untrusted chain or a missing certificate is refused. The
            // connection then throws, so Authenticate returns null.
            return sslPolicyErrors == SslPolicyErrors.None;
        }


        #region Serialization

        internal bool DeSerializeObjects(string SerializeobjPath)
        {
            // Reads m_noOfSerItem objects back from the pause file in write order and raises the
            // event once per object. The file is deleted afterwards whatever happens. Returns true
            // when the loop ends normally, including after a stop request. Returns false when the
            // file is missing or a read fails.
            string sourceRoutine = "DeSerializeObjects";
            bool lblSerilizedObj = false;
            BinaryFormatter bf = null;
            Stream ms = null;
            try
            {
                // A single formatter reads all items from the same stream.
                bf = new BinaryFormatter();

                // A missing file returns false before anything is read, and no file is deleted.
                if (!File.Exists(SerializeobjPath))
                    return false;

                // If the open fails, ms stays null, and the first Deserialize call below throws
                // and is logged.
                ms = File.Open(SerializeobjPath, FileMode.Open);
            }
            catch (Exception Exp)
            {
                m_objLogFile.LogError("Office365Engine", sourceRoutine, Exp);
            }
            try
            {
                // The loop count comes from the counter, not the file, so the file must hold at
                // least that many objects.
                for (int i = 0; i < m_noOfSerItem; i++)
                {
                    // A stop leaves the loop at once. The finally block still closes and deletes
                    // the file.
                    if (isExportStopped)
                    {
                        break;
                    }
                    // Each call continues from the stream's current position, so the i-th read
                    // returns the i-th item written.
                    m_objSerializeParams = (SerializeParams)bf.Deserialize(ms);

                    if (eve_ExportDeserialisedObj != null)
                    {
                        // The handler runs on this thread before the next read. An exception from
                        // it ends the loop, is logged, and still leads to the file being deleted.
                        m_isItemDeSerialised = true;
                        eve_ExportDeserialisedObj(m_objSerializeParams);
                    }
                }
                
                // Reached when every read and handler call completed or a stop ended the loop
                // early.
                lblSerilizedObj = true;
            }
            catch (Exception Exp)
            {
                m_objLogFile.LogError("Office365Engine", sourceRoutine, Exp);
            }
            finally
            {
                // The stream is closed before the delete, since the file cannot be deleted while
                // this open handle holds it.
                if (ms != null)
                    ms.Close();                
                // The file is deleted even after a failed read, so items not yet read are not
                // replayed.
                if (File.Exists(SerializeobjPath))
                    File.Delete(SerializeobjPath);
            }
            return lblSerilizedObj;
        }


        /// <summary>
        /// Used during pausing
        /// </summary>
        internal bool SeriliazeFailedObject(string SerializeobjPath, SerializeParams p_ObjSerializeParam)
        {
            // Appends one item to the pause file, creating the file if needed, and counts it in
            // m_noOfSerItem. Three calls with the same path leave three objects in the file and
            // the counter at 3, which DeSerializeObjects then reads back.
            string sourceRoutine = "SeriliazeFailedObject";
            bool lblSerilizedObj = false;
            // The pause flag is set before any check, so it is true even when the path is empty or
            // the write fails.
            m_IsPaused = true;
            BinaryFormatter bf = null;
            Stream ms = null;
            try
            {
                bf = new BinaryFormatter();

                // An empty path is logged and false is returned, with the counter unchanged.
                if (String.IsNullOrEmpty(SerializeobjPath))
                {
                    m_objLogFile.LogError("Office365Engine", sourceRoutine, "SerializeFilePath is null.");
                    return false;
                }
                // A new file is created at position zero. An existing file is opened in Append
                // mode, so earlier items stay in front in write order.
                if (!File.Exists(SerializeobjPath))
                {
                    ms = File.Open(SerializeobjPath, FileMode.OpenOrCreate);
                }
                else
                {
                    ms = File.Open(SerializeobjPath, FileMode.Append);
                }
            }
            catch (Exception Exp)
            {
                m_objLogFile.LogError("Office365Engine", sourceRoutine, Exp);
            }
            try
            {
                // If the file could not be opened, ms is null and Serialize throws. The error is
                // logged, and false is returned with the counter unchanged.
                bf.Serialize(ms, p_ObjSerializeParam);
                // The counter goes up only after a complete write, keeping it equal to the number
                // of objects in the file.
                m_noOfSerItem++;
                lblSerilizedObj = true;
                m_isItemSerialised = true;
            }
            catch (Exception Exp)
            {
                m_objLogFile.LogError("Office365Engine", sourceRoutine, Exp);
            }
            finally
            {
                // The file is closed after each item, so the next call reopens it and appends
                // after this one.
                if (ms != null)
                    ms.Close();
            }            
            return lblSerilizedObj;
        }

        internal bool StopExportProcess()
        {
            // Requests a stop of a running replay. Nothing in this class clears the flag, so later
            // DeSerializeObjects calls on this instance stop before their first item and delete
            // the file.
            string sourceRoutine = "StopExportProcess";
            bool lblStoped = false;
            try
            {
                // DeSerializeObjects reads this flag before each item, so a replay in progress
                // stops after the item being handled.
                this.isExportStopped = true;
            }
            catch (Exception Exp)
            {
                m_objLogFile.LogError("Office365Engine", sourceRoutine, Exp);
            }
            return lblStoped;
        }
        #endregion
        #region Autodiscover callback

        /// <summary>
        /// Callback function for the services to autodiscover the url
        /// </summary>
        /// <param name="redirectionUrl"> The URL to check</param>
        /// <returns>Returns true if redirectionURL == "https://autodiscover-s.outlook.com/autodiscover/autodiscover.xml"</returns>
        private bool RedirectionUrlValidationCallback(String redirectionUrl)
        {
            // Accepts an Autodiscover redirection only when the URL equals one fixed string
            // exactly, with a case-sensitive comparison.
            bool redirectionValidated = false;

            // A URL differing only in letter case, scheme or a trailing slash is refused. That
            // redirection is then not followed, and Authenticate returns null.
            if (redirectionUrl == "https://autodiscover-s.outlook.com/autodiscover/autodiscover.xml")
            {
                redirectionValidated = true;
            }

            return redirectionValidated;
        }

        #endregion
    }
}
