/*
 * Supplies the migrator's shared helpers: a static slot for the resource manager, a static class
 * that turns fixed keys into text, plain holders for credentials, options and parameters, event
 * arguments for found entries, and a text box that shows a hint. Every MessageClass property reads
 * ClassObjects.ResourceStrManager each time it is accessed, so that field must be assigned before
 * the first message is read. The credential, option and filter holders are filled by constructors
 * that set empty strings or fresh collections, so later reads find those fields set. They are then
 * passed together as single objects, as Office365ThreadParam and ExportThreadParams do. CueTextBox
 * sends its hint to the native control whenever the hint changes and again when its window handle
 * is created.
 */
using System;
using SYSLocalLibrary;

namespace Office365ExpressMigrator.Classes
{
    namespace Common
    {

        #region Objects

        /// <summary>
        /// Holds objects that are shared across the program through static fields. Nothing in this
        /// class creates them, so they must be assigned before first use.
        /// </summary>
        internal class ClassObjects
        {
            /// <summary>
            /// Instance Object for Resource Manager
            /// </summary>
            internal static ClassResourceManager ResourceStrManager;
        }

        #endregion

        #region Message Handling

        /// <summary>
        /// Maps each message name to its text. It does this by passing the same name as the key,
        /// with the fixed culture "en-US", to ClassObjects.ResourceStrManager.GetString. Nothing is
        /// cached: each read makes a fresh lookup, and if ResourceStrManager is still null, every
        /// getter throws NullReferenceException. Because the culture is fixed, changing the
        /// thread's UI culture does not change the text returned here. Adding a message means
        /// adding a property whose key matches the resource entry exactly.
        /// </summary>
        internal static class MessageClass
        {
            ///// <summary>
            ///// DEMO_VERSION_LIMITATION_WARNING
            ///// </summary>
            internal static string DEMO_VERSION_LIMITATION_WARNING
            {
                get
                {
                    // The property name and the key are the same string. Renaming one without the
                    // other makes the lookup use a different key.
                    return ClassObjects.ResourceStrManager.GetString("DEMO_VERSION_LIMITATION_WARNING", "en-US");
                }
            }

            ///// <summary>
            ///// NETWORK_NOT_AVAILABLE
            ///// </summary>
            internal static string NETWORK_NOT_AVAILABLE
            {
                get
                {
                    // This key is separate from NET_CONNECTION_NOT_AVAILABLE further down. Each
                    // returns its own resource entry, so editing one text leaves the other
                    // unchanged.
                    return ClassObjects.ResourceStrManager.GetString("NETWORK_NOT_AVAILABLE", "en-US");
                }
            }

            ///// <summary>
            ///// STOPPED
            ///// </summary>
            internal static string STOPPED
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("STOPPED", "en-US");
                }
            }
              
            ///// <summary>
            ///// INPROGRESS
            ///// </summary>
            internal static string INPROGRESS
            {
                get
                {
                    // Status words such as STOPPED, INPROGRESS, PENDING and COMPLETED are read
                    // fresh on every access. Two reads agree only while the resource content stays
                    // the same between them.
                    return ClassObjects.ResourceStrManager.GetString("INPROGRESS", "en-US");
                }
            }       

            ///// <summary>
            ///// MAIL_DEMO_LIMIT
            ///// </summary>
            internal static string MAIL_DEMO_LIMIT
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("MAIL_DEMO_LIMIT", "en-US");
                }
            }

            ///// <summary>
            ///// INVALID_ADMINID_AND_PASSWORD
            ///// </summary>
            internal static string INVALID_ADMINID_AND_PASSWORD
            {
                get
                {
                    // This is one of several separate login-related keys, alongside
                    // INVALID_SOURCE_CREDENTIALS, INVALID_DESTINATION_CREDENTIALS and
                    // LOGIN_FAILED. Each can be worded independently.
                    return ClassObjects.ResourceStrManager.GetString("INVALID_ADMINID_AND_PASSWORD", "en-US");
                }
            }

            ///// <summary>
            ///// PAUSE
            ///// </summary>
            internal static string PAUSE
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("PAUSE", "en-US");
                }
            }

            ///// <summary>
            ///// RESUME
            ///// </summary>
            internal static string RESUME
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("RESUME", "en-US");
                }
            }

            ///// <summary>
            ///// PENDING
            ///// </summary>
            internal static string PENDING
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("PENDING", "en-US");
                }
            }

            ///// <summary>
            ///// COMPLETED
            ///// </summary>
            internal static string COMPLETED
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("COMPLETED", "en-US");
                }
            }

            ///// <summary>
            ///// APPLICATION_ALLREADY_RUNNING
            ///// </summary>
            internal static string APPLICATION_ALLREADY_RUNNING
            {
                get
                {
                    // The key keeps the spelling "ALLREADY". Changing the spelling here alone
                    // would look up a different key.
                    return ClassObjects.ResourceStrManager.GetString("APPLICATION_ALLREADY_RUNNING", "en-US");
                }
            }

            ///// <summary>
            ///// LICENSE_ACTIVATION_SUCCESSFULL
            ///// </summary>
            internal static string LICENSE_ACTIVATION_SUCCESSFULL
            {
                get
                {
                    // "SUCCESSFULL" is part of the key text and must match the resource entry
                    // letter for letter.
                    return ClassObjects.ResourceStrManager.GetString("LICENSE_ACTIVATION_SUCCESSFULL", "en-US");
                }
            }

            ///// <summary>
            ///// LICENSE_ACTIVATION_ERROR
            ///// </summary>
            internal static string LICENSE_ACTIVATION_ERROR
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("LICENSE_ACTIVATION_ERROR", "en-US");
                }
            }

            ///// <summary>
            ///// ASK_EXIT
            ///// </summary>
            internal static string ASK_EXIT
            {
                get
                {
                    // Only the prompt text is returned. No dialog is shown and no answer is
                    // handled by this property.
                    return ClassObjects.ResourceStrManager.GetString("ASK_EXIT", "en-US");
                }
            }
          
            ///// <summary>
            ///// PRODUCT_TITLE
            ///// </summary>
            internal static string PRODUCT_TITLE
            {
                get
                {
                    // The title is not built from PRODUCT_NAME and PRODUCT_VERSION here. Each of
                    // these strings is its own resource entry, so they have to be kept in step by
                    // editing the resources.
                    return ClassObjects.ResourceStrManager.GetString("PRODUCT_TITLE", "en-US");
                }
            }

            ///// <summary>
            ///// PRODUCT_NAME
            ///// </summary>
            internal static string PRODUCT_NAME
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("PRODUCT_NAME", "en-US");
                }
            }

            ///// <summary>
            ///// PRODUCT_TITLE_WITHOUT_VERSION
            ///// </summary>
            internal static string PRODUCT_TITLE_WITHOUT_VERSION
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("PRODUCT_TITLE_WITHOUT_VERSION", "en-US");
                }
            }

            ///// <summary>
            ///// PRODUCT_VERSION
            ///// </summary>
            internal static string PRODUCT_VERSION
            {
                get
                {
                    // The version text comes from the resource table, not from the assembly's
                    // version attributes, so the two can differ.
                    return ClassObjects.ResourceStrManager.GetString("PRODUCT_VERSION", "en-US");
                }
            }

            ///// <summary>
            ///// COMPANY_NAME
            ///// </summary>
            internal static string COMPANY_NAME
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("COMPANY_NAME", "en-US");
                }
            }

            ///// <summary>
            ///// ASK_EXPORT_STOP
            ///// </summary>
            internal static string ASK_EXPORT_STOP
            {
                get
                {
                    // This key and CONTINUE_EXPORTING are distinct entries. The property only
                    // returns wording and does not pause or stop anything.
                    return ClassObjects.ResourceStrManager.GetString("ASK_EXPORT_STOP", "en-US");
                }
            }

            /// <summary>
            /// MessageClass.OFFICE365_SOURCE_ADMIN_ID_CUETEXT
            /// </summary>
            internal static string OFFICE365_SOURCE_ADMIN_ID_CUETEXT
            {
                get
                {
                    // Each of the four cue strings for source or target, admin or user is its own
                    // key, so the hints can be worded apart.
                    return ClassObjects.ResourceStrManager.GetString("OFFICE365_SOURCE_ADMIN_ID_CUETEXT", "en-US");
                }
            }

            /// <summary>
            /// MessageClass.OFFICE365_SOURCE_USER_ID_CUETEXT
            /// </summary>
            internal static string OFFICE365_SOURCE_USER_ID_CUETEXT
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("OFFICE365_SOURCE_USER_ID_CUETEXT", "en-US");
                }
            }

            /// <summary>
            /// OFFICE365_TARGET_ADMIN_ID_CUETEXT
            /// </summary>
            internal static string OFFICE365_TARGET_ADMIN_ID_CUETEXT
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("OFFICE365_TARGET_ADMIN_ID_CUETEXT", "en-US");
                }
            }

            /// <summary>
            /// MessageClass.OFFICE365_TARGET_USER_ID_CUETEXT
            /// </summary>
            internal static string OFFICE365_TARGET_USER_ID_CUETEXT
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("OFFICE365_TARGET_USER_ID_CUETEXT", "en-US");
                }
            }

            /// <summary>
            /// MessageClass.MAIL_FILTER_IS_NOT_APPLIED
            /// </summary>
            internal static string MAIL_FILTER_IS_NOT_APPLIED
            {
                get
                {
                    // There is one FILTER_IS_NOT_APPLIED key for each of the four item kinds that
                    // FilterOptions gives a date range: mail, calendar, task and journal.
                    return ClassObjects.ResourceStrManager.GetString("MAIL_FILTER_IS_NOT_APPLIED", "en-US");
                }
            }

            /// <summary>
            /// MessageClass.CAL_FILTER_IS_NOT_APPLIED
            /// </summary>
            internal static string CAL_FILTER_IS_NOT_APPLIED
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("CAL_FILTER_IS_NOT_APPLIED", "en-US");
                }
            }

            /// <summary>
            /// MessageClass.TASK_FILTER_IS_NOT_APPLIED
            /// </summary>
            internal static string TASK_FILTER_IS_NOT_APPLIED
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("TASK_FILTER_IS_NOT_APPLIED", "en-US");
                }
            }
    
            /// <summary>
            /// MessageClass.JOURNAL_FILTER_IS_NOT_APPLIED
            /// </summary>
            internal static string JOURNAL_FILTER_IS_NOT_APPLIED
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("JOURNAL_FILTER_IS_NOT_APPLIED", "en-US");
                }
            }

            /// <summary>
            /// MessageClass.INVALID_SOURCE_CREDENTIALS
            /// </summary>
            internal static string INVALID_SOURCE_CREDENTIALS
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("INVALID_SOURCE_CREDENTIALS", "en-US");
                }
            }
           
            /// <summary>
            /// MessageClass.INVALID_DESTINATION_CREDENTIALS
            /// </summary>
            internal static string INVALID_DESTINATION_CREDENTIALS
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("INVALID_DESTINATION_CREDENTIALS", "en-US");
                }
            }

            /// <summary>
            /// MessageClass.SELECT_ATLEAST_ONE_USER
            /// </summary>
            internal static string SELECT_ATLEAST_ONE_USER
            {
                get
                {
                    // "ATLEAST" is written as one word in the key and must stay that way to match
                    // the resource entry.
                    return ClassObjects.ResourceStrManager.GetString("SELECT_ATLEAST_ONE_USER", "en-US");
                }
            }

          
            /// <summary>
            /// This follows the same lookup pattern as the rest. The plural "CATEGORIES" is part of
            /// the key text.
            /// </summary>
            internal static string SELECT_ATLEAST_ONE_CATEGORIES
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("SELECT_ATLEAST_ONE_CATEGORIES", "en-US");
                }
            }
          
            ///// <summary>
            ///// MessageClass.NAME
            ///// </summary>
            internal static string NAME
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("NAME", "en-US");
                }
            }

            ///// <summary>
            ///// MessageClass.DLL
            ///// </summary>
            internal static string DLL
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("DLL", "en-US");
                }
            }    

            ///// <summary>
            ///// MessageClass.READER_XML_TAG_NAME
            ///// </summary>
            internal static string READER_XML_TAG_NAME
            {
                get
                {
                    // Names of tags, files, classes and keys are read from the same table as user
                    // messages. They therefore follow the resource content rather than constants
                    // in code.
                    return ClassObjects.ResourceStrManager.GetString("READER_XML_TAG_NAME", "en-US");
                }
            }

            ///// <summary>
            ///// MessageClass.OFFICE365_READER_NAME
            ///// </summary>
            internal static string OFFICE365_READER_NAME
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("OFFICE365_READER_NAME", "en-US");
                }
            }

            /// <summary>
            /// MessageClass.READER_XML_FILE
            /// </summary>
            internal static string READER_XML_FILE
            {
                get
                {
                    // Like the tag names, this file name can change through a resource edit
                    // without any code change.
                    return ClassObjects.ResourceStrManager.GetString("READER_XML_FILE", "en-US");
                }
            }

            ///// <summary>
            ///// MessageClass.WRITER_XML_FILE
            ///// </summary>
            internal static string WRITER_XML_FILE
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("WRITER_XML_FILE", "en-US");
                }
            }

            ///// <summary>
            ///// MessageClass.WRITER_XML_TAG_NAME
            ///// </summary>
            internal static string WRITER_XML_TAG_NAME
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("WRITER_XML_TAG_NAME", "en-US");
                }
            }

            ///// <summary>
            ///// MessageClass.CLASS_NAME
            ///// </summary>
            internal static string CLASS_NAME
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("CLASS_NAME", "en-US");
                }
            }

            ///// <summary>
            ///// MessageClass.OFFICE365_READER_KEY
            ///// </summary>
            internal static string OFFICE365_READER_KEY
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("OFFICE365_READER_KEY", "en-US");
                }
            }

            /// <summary>
            /// TEMP_FOLDER
            /// </summary>
            internal static string TEMP_FOLDER
            {
                get
                {
                    // The folder value is returned exactly as stored in the resources. No path is
                    // combined, created or checked here.
                    return ClassObjects.ResourceStrManager.GetString("TEMP_FOLDER", "en-US");
                }
            }

            ///// <summary>
            ///// CONTINUE_EXPORTING
            ///// </summary>
            internal static string CONTINUE_EXPORTING
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("CONTINUE_EXPORTING", "en-US");
                }
            }

            ///// <summary>
            ///// FOLDER_MAPPING_NOT_PROPER
            ///// </summary>
            internal static string FOLDER_MAPPING_NOT_PROPER
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("FOLDER_MAPPING_NOT_PROPER", "en-US");
                }
            }

            internal static string EXPORT_COMPLETED
            {
                get
                {
                    // This key is distinct from COMPLETED and may carry different wording.
                    return ClassObjects.ResourceStrManager.GetString("EXPORT_COMPLETED", "en-US");
                }
            }

            internal static string DUPLICATE_SOURCE_OR_TARGET
            {
                get
                {
                    // Only message text is returned. The duplicate and same-account checks
                    // themselves are not done in this class.
                    return ClassObjects.ResourceStrManager.GetString("DUPLICATE_SOURCE_OR_TARGET", "en-US");
                }
            }

            internal static string SAME_SOURCE_AND_TARGET
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("SAME_SOURCE_AND_TARGET", "en-US");
                }
            }

            internal static string ENTER_TARGET_CREDENTIALS
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("ENTER_TARGET_CREDENTIALS", "en-US");
                }
            }

            internal static string ENTER_SOURCE_CREDENTIALS
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("ENTER_SOURCE_CREDENTIALS", "en-US");
                }
            }

            internal static string NET_CONNECTION_NOT_AVAILABLE
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("NET_CONNECTION_NOT_AVAILABLE", "en-US");
                }
            }

            internal static string ENTER_PASSWORD
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("ENTER_PASSWORD", "en-US");
                }
            }

            internal static string OTHER_DEMO_LIMIT
            {
                get
                {
                    // Demo-limit wording is split across DEMO_VERSION_LIMITATION_WARNING,
                    // MAIL_DEMO_LIMIT and this key, each a separate resource entry.
                    return ClassObjects.ResourceStrManager.GetString("OTHER_DEMO_LIMIT", "en-US");
                }
            }

            internal static string REPORT_CREATED
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("REPORT_CREATED", "en-US");
                }
            }

            internal static string LOGIN_FAILED
            {
                get
                {
                    return ClassObjects.ResourceStrManager.GetString("LOGIN_FAILED", "en-US");
                }
            }
        }

        #endregion

        /// <summary>
        /// Bundles an EWS ExchangeService with a user name so both travel as one object. There is
        /// no constructor, so both fields are null until assigned.
        /// </summary>
        internal class ThreadParams
        {
            /// <summary>
            /// This holder keeps only the reference to the service. It neither creates nor disposes
            /// it.
            /// </summary>
            public Microsoft.Exchange.WebServices.Data.ExchangeService m_objExchangeService;
            public string m_ImpersonatedUser;
        }
    }

    /// <summary>
    /// Bundles filter choices, credentials, a demo flag and a data table for one export. The
    /// parameterless constructor leaves every field at its default: null references and
    /// IsDemoVersion false.
    /// </summary>
    internal class ExportThreadParams
    {
        public FilterOptions objFilterOptions;
        public bool IsDemoVersion;
        public System.Data.DataTable objDataTable;
        public Office365Credentials objO365Credentials;

        public ExportThreadParams() { }

        /// <summary>
        /// Sets only the filter and credential references. objDataTable stays null and
        /// IsDemoVersion stays false until they are assigned, and null arguments are kept as null.
        /// </summary>
        public ExportThreadParams(FilterOptions p_objFilterOptions, Office365Credentials p_objCredentials)
        {
            objFilterOptions = p_objFilterOptions;
            objO365Credentials = p_objCredentials;
        }
    }

    /// <summary>
    /// Class for Reader parameter
    /// </summary>
    internal class Office365ThreadParam
    {
        public Office365Credentials objO365Credentials;
        public FilterOptions objFilterOptions;

        /// <summary>
        /// Stores both references as given, with no null check. Later changes to those objects are
        /// visible through this holder.
        /// </summary>
        public Office365ThreadParam(Office365Credentials p_objCredentials, FilterOptions p_objFilterOptions)
        {
            objO365Credentials = p_objCredentials;
            objFilterOptions = p_objFilterOptions;
        }
    }

    /// <summary>
    /// Class for user credentials
    /// </summary>
    internal class Office365Credentials
    {
        /// <summary>
        /// Only the admin constructor sets this flag. The parameterless and user constructors leave
        /// it false.
        /// </summary>
        public bool IsWithImpersonation;
        /// <summary>
        /// Admin fields and user fields sit side by side. The constructor used decides which group
        /// is filled, and the other group stays as empty strings.
        /// </summary>
        public string SourceO365AdminID;
        public string SourceO365AdminPass;
        public string TargetO365AdminID;
        public string TargetO365AdminPass;

        public string SourceOffice365UserID;
        public string SourceOffice365UserPass;
        public string TargetOffice365UserID;
        public string TargetOffice365UserPass;

        /// <summary>
        /// Gives all eight strings an empty value, so code reading any field sees "" rather than
        /// null. IsWithImpersonation stays false.
        /// </summary>
        public Office365Credentials()
        {
            SourceO365AdminID = "";
            SourceO365AdminPass = "";
            TargetO365AdminID = "";
            TargetO365AdminPass = "";

            SourceOffice365UserID = "";
            SourceOffice365UserPass = "";
            TargetOffice365UserID = "";
            TargetOffice365UserPass = "";
        }

        /// <summary>
        /// Admin constructor: it first empties all eight strings, then fills the flag and the four
        /// admin fields, so the user fields end up empty. For example, (true, "a", "p", "b", "q")
        /// gives IsWithImpersonation true, admin IDs a and b, passwords p and q, and empty user
        /// fields. A null argument replaces the empty default with null.
        /// </summary>
        public Office365Credentials(bool p_WithImpersonation, string p_SourceAdminID, string p_SourceAdminPass, string p_TargetAdminID, string p_TargetAdminPass)
        {
            SourceO365AdminID = "";
            SourceO365AdminPass = "";
            TargetO365AdminID = "";
            TargetO365AdminPass = "";

            SourceOffice365UserID = "";
            SourceOffice365UserPass = "";
            TargetOffice365UserID = "";
            TargetOffice365UserPass = "";

            IsWithImpersonation = p_WithImpersonation;
            SourceO365AdminID = p_SourceAdminID;
            SourceO365AdminPass = p_SourceAdminPass ;
            TargetO365AdminID = p_TargetAdminID;
            TargetO365AdminPass = p_TargetAdminPass;
        }

        /// <summary>
        /// User constructor: after the same emptying step, only the four user fields are set. The
        /// admin fields stay empty and IsWithImpersonation keeps its default false. Overload
        /// resolution tells it apart from the admin constructor: four strings here, versus a bool
        /// plus four strings there.
        /// </summary>
        public Office365Credentials(string p_SourceUserID, string p_SourceUserPass, string p_TargetUserID, string p_TargetUserPass) 
        {
            SourceO365AdminID = "";
            SourceO365AdminPass = "";
            TargetO365AdminID = "";
            TargetO365AdminPass = "";

            SourceOffice365UserID = "";
            SourceOffice365UserPass = "";
            TargetOffice365UserID = "";
            TargetOffice365UserPass = "";

            SourceOffice365UserID = p_SourceUserID;
            SourceOffice365UserPass = p_SourceUserPass;
            TargetOffice365UserID = p_TargetUserID;
            TargetOffice365UserPass = p_TargetUserPass;
        }
    }

    /// <summary>
    /// Holds admin logins, filter options and one of two user tables, and which table exists
    /// depends on the constructor called. Neither constructor creates Filteroptions, so it stays
    /// null until assigned.
    /// </summary>
    internal class ExportOptions
    {
        /// <summary>
        /// Neither constructor assigns this flag, so it reads false after construction, including
        /// after the bool constructor is called with true.
        /// </summary>
        public bool IsWithImpersonation;
        public string SourceO365AdminID;
        public string SourceO365AdminPassword;

        public string TargetO365AdminID;
        public string TargetO365AdminPassword;
 
        public FilterOptions Filteroptions;

        /// <summary>
        /// Only one of the two tables is created per instance and the other stays null. Code
        /// reading rows has to use the table that matches the constructor called.
        /// </summary>
        public System.Data.DataTable WithImpersonationDataTable;
        public System.Data.DataTable WithoutImpersonationDataTable;

        /// <summary>
        /// Empties the four admin strings, then builds WithImpersonationDataTable only when the
        /// argument is true. With false, both tables stay null. Any exception while building the
        /// table is caught and discarded, so this block never makes construction throw.
        /// </summary>
        public ExportOptions(bool p_WithImpersonation)
        {
            SourceO365AdminID = "";
            SourceO365AdminPassword = "";

            TargetO365AdminID = "";
            TargetO365AdminPassword = "";

            try
            {
                if (p_WithImpersonation)
                { 
                    WithImpersonationDataTable = new System.Data.DataTable();
                    // The column names are what rows are read and written by. After a rename, a
                    // lookup by the old name finds no column.
                    WithImpersonationDataTable.Columns.Add("SourceOffice365UserID", typeof(string));
                    WithImpersonationDataTable.Columns.Add("DestinationOffice365UserID", typeof(string));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds WithoutImpersonationDataTable, pairing each source ID and password with a
        /// destination ID and password. This mirrors the four user fields of Office365Credentials.
        /// WithImpersonationDataTable stays null, and exceptions here are swallowed as in the other
        /// constructor.
        /// </summary>
        public ExportOptions() 
        {
            SourceO365AdminID = "";
            SourceO365AdminPassword = "";

            TargetO365AdminID = "";
            TargetO365AdminPassword = "";

            try
            {
                    // The column order is source ID, source password, destination ID, destination
                    // password. Access by column index must follow that order.
                    WithoutImpersonationDataTable = new System.Data.DataTable();
                    WithoutImpersonationDataTable.Columns.Add("SourceOffice365UserID", typeof(string));
                    WithoutImpersonationDataTable.Columns.Add("SourcePassword", typeof(string));

                    WithoutImpersonationDataTable.Columns.Add("DestinationOffice365UserID", typeof(string));
                    WithoutImpersonationDataTable.Columns.Add("DestinationPassword", typeof(string));
            }
            catch(Exception)
            {
            }
        }

    }

    #region Objects

    /// <summary>
    /// Event arguments to pass with the event "OnEntryFound" 
    /// </summary>
    public class OnEntryFoundEventArgs : System.EventArgs
    {
        /// <summary>
        /// Backing fields for the three public properties. Both constructors set all three.
        /// </summary>
        private int m_iEntryCount;
        private DOWNLOAD_TYPE m_objDownLoadType;
        private string m_strEntryBelongingUser;

        public int ENTRY_COUNT
        {
            get { return this.m_iEntryCount; }
            set { this.m_iEntryCount = value; }
        }

        /// <summary>
        /// C# allows a property to share its type's name, the "Color Color" case. That is why
        /// DOWNLOAD_TYPE.NONE in the constructor still reaches the enum member.
        /// </summary>
        public DOWNLOAD_TYPE DOWNLOAD_TYPE
        {
            get { return this.m_objDownLoadType; }
            set { this.m_objDownLoadType = value; }
        }

        public string ENTRY_BELONG_USER_NAME
        {
            get { return this.m_strEntryBelongingUser; }
            set { this.m_strEntryBelongingUser = value; }
        }

        /// <summary>
        /// Defaults are count 0, type NONE and an empty user name, so a listener reading an
        /// unfilled instance never gets a null name.
        /// </summary>
        public OnEntryFoundEventArgs()
        {
            this.m_strEntryBelongingUser = string.Empty;
            this.m_iEntryCount = 0;
            this.m_objDownLoadType = DOWNLOAD_TYPE.NONE;
        }

        /// <summary>
        /// The empty-string assignment is overwritten by the argument, so a null user name ends up
        /// stored as null.
        /// </summary>
        public OnEntryFoundEventArgs(int p_iEntryCount, DOWNLOAD_TYPE p_objDownLoadType, string p_strEntryBelongingUser)
        {
            m_strEntryBelongingUser = string.Empty;
            this.m_iEntryCount = p_iEntryCount;
            this.m_objDownLoadType = p_objDownLoadType;
            m_strEntryBelongingUser = p_strEntryBelongingUser;

        }
    }
    #endregion

 

    #region Class

    /// <summary>
    /// Collects which item kinds to migrate, date ranges for four of them, folder mapping, an
    /// include-folder list and a de-duplication switch. Every bool starts false and every DateTime
    /// starts at DateTime.MinValue. A range left unset therefore runs from MinValue to MinValue.
    /// </summary>
    internal class FilterOptions
    {
        public bool IsMailSelected;
        public bool IsCalendarSelected;
        public bool IsTaskSelected;
        public bool IsJournalSelected;
        /// <summary>
        /// Contacts have a selection flag but no filter flag or date range, unlike the other four
        /// kinds.
        /// </summary>
        public bool IsContactSelected;

        /// <summary>
        /// Each filter flag pairs with the From and To dates below. The dates are stored as given,
        /// with no check that From comes before To.
        /// </summary>
        public bool IsMailFilterSelected;
        public bool IsCalFilterSelected;
        public bool IsTaskFilterSelected;
        public bool IsJournalFilterSelected;

        // Mail FromDate and ToDate
        public DateTime MailFromDate;
        public DateTime MailToDate;

        // Calendar FromDate and ToDate
        public DateTime CalFromDate;
        public DateTime CalToDate;

        // Task FromDate and ToDate
        public DateTime TaskFromDate;
        public DateTime TaskToDate;

        // Journal FromDate and ToDate
        public DateTime JournalFromDate;
        public DateTime JournalToDate;

        public bool IsFolderMapping;
        /// <summary>
        /// The constructor creates this dictionary empty. Keys use the default case-sensitive
        /// comparison: Add with a key already present throws, while the indexer replaces the value.
        /// </summary>
        public System.Collections.Generic.Dictionary<string,string> FolderMappingDic;

        // Include Mail Folder
        public bool IsIncludeFolder;
        /// <summary>
        /// A non-generic ArrayList stores items as object, so readers must cast each item back. The
        /// constructor creates it empty.
        /// </summary>
        public System.Collections.ArrayList IncludeFolderList;

        // De-Duplicate Mail
        public bool IsDeDuplicateMails;

        /// <summary>
        /// Creates both collections so callers can add to them without a null check. The flags and
        /// dates keep their defaults.
        /// </summary>
        public FilterOptions()
        {
            FolderMappingDic = new System.Collections.Generic.Dictionary<string, string>();
            IncludeFolderList = new System.Collections.ArrayList();
        }
    }

    /// <summary>
    /// A text box that shows a hint by sending a native message to its window. The hint is kept in
    /// mCue and sent again when the handle is created, so a cue set before the window exists still
    /// appears once it does.
    /// </summary>
    public class CueTextBox : System.Windows.Forms.TextBox
    {
        private string mCue;

        /// <summary>
        /// Platform call to user32 SendMessage with a Unicode string as the last argument, so the
        /// cue is marshalled as UTF-16 text.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, string lp);

        /// <summary>
        /// Marked localizable, so the Windows Forms designer stores this value in per-culture
        /// resources.
        /// </summary>
        [System.ComponentModel.Localizable(true)]
        public string Cue
        {
            get
            {
                return mCue;
            }
            set
            {
                // The value is stored before sending, so OnHandleCreated can resend it if the
                // window does not exist yet.
                mCue = value;
                updateCue();
            }
        }

        /// <summary>
        /// Sends only when a handle exists and the cue is not null, and otherwise does nothing.
        /// Setting Cue to null therefore leaves any earlier hint on the control.
        /// </summary>
        private void updateCue()
        {
            if (this.IsHandleCreated && mCue != null)
            {
                // Message 0x1501 carries the cue text as its last argument, with 1 as the third
                // argument. The return value is ignored.
                SendMessage(this.Handle, 0x1501, (IntPtr)1, mCue);
            }
        }

        /// <summary>
        /// Windows Forms creates handles lazily and can recreate them, which loses native state.
        /// Resending the cue here restores it after every creation.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            // The base call comes first so the handle is set up and HandleCreated listeners have
            // run before the cue is sent.
            base.OnHandleCreated(e);
            updateCue();
        }
    }

    #endregion
}
