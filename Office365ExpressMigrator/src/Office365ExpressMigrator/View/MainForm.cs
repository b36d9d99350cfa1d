/*
 * Hosts the migration screen. The source view supplies the ticked pairs and their credentials.
 * Start turns them, with the ticked item types and the calendar range, into export parameters for
 * a new Manager, and the Manager's events update the report grid through OnUI. Start, Stop and
 * Resume are enabled or disabled from the Status cells of the report rows, so they follow each
 * pair's status rather than a separate flag.
 */
namespace Office365ExpressMigrator.View
{
    using Office365ExpressMigrator.Classes;
    using Office365ExpressMigrator.Classes.Common;
    using Office365ExpressMigrator.Model;
    using Office365ExpressMigrator.View.DateFilters;
    using SysFramework.Tools;
    using SYSLocalLibrary;
    using System;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Main window of the migrator, opened for one source type and one target type.
    /// </summary>
    public class MainForm : BaseForm
    {
        /// <summary>
        /// Sign-in and the pairs to migrate, at the top of the window.
        /// </summary>
        internal Office365SourceView m_objSourceView;

        /// <summary>
        /// The report of the migration, at the bottom of the window.
        /// </summary>
        internal ExportReportView m_objExportReport;

        public static log4net.ILog m_objLogFile = log4net.LogManager.GetLogger("MainForm");
        /// <summary>
        /// Null until the first Start; each Start replaces it with a new Manager, and Stop and
        /// Resume act on the latest one.
        /// </summary>
        private Manager m_objManager;
        /// <summary>
        /// One dialog for the form's lifetime, so a date range applied once stays in force for
        /// later runs until it is changed there.
        /// </summary>
        internal CalendarDateFilters m_objCalendarFilter;
        internal CheckBox ChkBoxMails;
        internal CheckBox ChkBoxContacts;
        internal CheckBox ChkBoxCalendars;
        internal CheckBox ChkBoxTasks;
        private Button BtnCalendarFilter;
        internal Button BtnStart;
        internal Button BtnStop;
        internal Button BtnResume;
        private Panel PnlOptions;

        public MainForm(string sourceType, string targetType)
        {
            // Enum.Parse throws an ArgumentException on a name that is not a member, so
            // "Office365" is the only value accepted for either argument.
            this.SourceType = (Source)Enum.Parse(typeof(Source), sourceType);
            this.TargetType = (Target)Enum.Parse(typeof(Target), targetType);
            ClassObjects.ResourceStrManager = new ClassResourceManager("Office365ExpressMigrator.Properties.Texts", typeof(MainForm).Assembly);
            this.InitializeComponent();
            this.Text = MessageClass.PRODUCT_TITLE_WITHOUT_VERSION;
            this.m_objCalendarFilter = new CalendarDateFilters();
        }

        #region Migration

        /// <summary>
        /// The run's filter: the ticked item types, and the calendar range of the Calendar Date
        /// Filter dialog when one was applied.
        /// </summary>
        private FilterOptions GetFilterOptions()
        {
            FilterOptions objFilterOptions = new FilterOptions();
            objFilterOptions.IsMailSelected = ChkBoxMails.Checked;
            objFilterOptions.IsContactSelected = ChkBoxContacts.Checked;
            objFilterOptions.IsCalendarSelected = ChkBoxCalendars.Checked;
            objFilterOptions.IsTaskSelected = ChkBoxTasks.Checked;
            // Without an applied range, IsCalFilterSelected and the calendar dates keep the
            // defaults of a new FilterOptions.
            if (m_objCalendarFilter.m_IsDateFiletersSelected)
            {
                objFilterOptions.IsCalFilterSelected = true;
                objFilterOptions.CalFromDate = m_objCalendarFilter.m_FromDate;
                objFilterOptions.CalToDate = m_objCalendarFilter.m_ToDate;
            }
            return objFilterOptions;
        }

        /// <summary>
        /// Checks the ticked pairs, warns of the demo limits, fills the report with the pairs and
        /// migrates them.
        /// </summary>
        private void BtnStart_Click(object sender, EventArgs e)
        {
            string strMethodName = "BtnStart_Click";
            try
            {
                ExportOptions objOptions = m_objSourceView.GetSelectedOptions();
                // Null means GetSelectedOptions has already shown its alert, so nothing more is
                // reported here.
                if (objOptions == null)
                {
                    return;
                }
                // The demo warning shows on every Start, and the run is always flagged as demo
                // below.
                SysUtil.ShowAlert(MessageClass.PRODUCT_TITLE_WITHOUT_VERSION, MessageClass.DEMO_VERSION_LIMITATION_WARNING, Choice.OK, IconType.InformationError);

                // Admin credentials go in only with impersonation; without it the credentials
                // object is built empty and the pairs table carries the per-pair passwords.
                ExportThreadParams objParams = new ExportThreadParams(GetFilterOptions(), objOptions.IsWithImpersonation
                    ? new Office365Credentials(true, objOptions.SourceO365AdminID, objOptions.SourceO365AdminPassword, objOptions.TargetO365AdminID, objOptions.TargetO365AdminPassword)
                    : new Office365Credentials());
                objParams.IsDemoVersion = true;
                objParams.objDataTable = objOptions.IsWithImpersonation ? objOptions.WithImpersonationDataTable : objOptions.WithoutImpersonationDataTable;

                // The previous run's rows are dropped; each pair of the chosen table gets a
                // PENDING row keyed by its source ID.
                m_objExportReport.dataGrdVwExportReport.Rows.Clear();
                foreach (DataRow objRow in objParams.objDataTable.Rows)
                {
                    // SetValue stops at the first row whose SourceID matches, so when two pairs
                    // share a source ID only the first row receives updates.
                    m_objExportReport.AddPair(objRow["SourceOffice365UserID"].ToString(), objRow["DestinationOffice365UserID"].ToString(), MessageClass.PENDING);
                }

                // Handlers are attached before StartExport so events raised while it runs have a
                // listener; each update goes through OnUI because some events arrive off the UI
                // thread.
                m_objManager = new Manager(this);
                m_objManager.eUpdateCount += delegate (int p_iCount, string p_strColumn, string p_strUserID, long p_lTime) { OnUI(() => m_objExportReport.SetValue(p_strUserID, p_strColumn, p_iCount, p_lTime)); };
                m_objManager.eUpdatePercentage += delegate (int p_iPercent, string p_strUserID, long p_lTime) { OnUI(() => m_objExportReport.SetValue(p_strUserID, "Progress", p_iPercent, p_lTime)); };
                m_objManager.eUpdateStatus += delegate (string p_strUserID, string p_strStatus) { OnUI(() => m_objExportReport.SetValue(p_strUserID, "Status", p_strStatus)); };
                // Completion sets progress to 100 and the time but leaves Status unchanged.
                m_objManager.eExportCompleted += delegate (string p_strUserID, long p_lTime) { OnUI(() => m_objExportReport.SetValue(p_strUserID, "Progress", 100, p_lTime)); };
                // A STOPPED status is what later enables Resume in UpdateButtons.
                m_objManager.eReaderStopped += delegate (string p_strUserID) { OnUI(() => m_objExportReport.SetValue(p_strUserID, "Status", MessageClass.STOPPED)); };
                m_objManager.StartExport(objParams);
                BtnStart.Enabled = false;
                BtnStop.Enabled = true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Error("MainForm->" + strMethodName + ": " + ex.Message);
                m_objLogFile.Error("Stack Trace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs an update of the report on the UI thread; the Manager raises some of its events on
        /// the reader's threads.
        /// </summary>
        private void OnUI(MethodInvoker p_objUpdate)
        {
            if (m_objExportReport.InvokeRequired)
            {
                // BeginInvoke queues the work without waiting, so the raising thread is not held
                // up; UpdateButtons runs after each update on the UI thread in both branches.
                m_objExportReport.BeginInvoke(new MethodInvoker(() => { p_objUpdate(); UpdateButtons(); }));
            }
            else
            {
                p_objUpdate();
                UpdateButtons();
            }
        }

        /// <summary>
        /// Start is offered when no pair waits or runs, Stop while one runs, Resume when one is
        /// stopped.
        /// </summary>
        private void UpdateButtons()
        {
            bool bRunning = false;
            bool bStopped = false;
            // Example: rows PENDING and STOPPED set both flags, so Start is off, Resume is on, and
            // Stop stays as it was.
            foreach (DataGridViewRow objRow in m_objExportReport.dataGrdVwExportReport.Rows)
            {
                string strStatus = Convert.ToString(objRow.Cells["Status"].Value);
                bRunning |= strStatus == MessageClass.PENDING || strStatus == MessageClass.INPROGRESS;
                bStopped |= strStatus == MessageClass.STOPPED;
            }
            // Start needs no row pending, in progress or stopped; an empty report also enables it.
            BtnStart.Enabled = !bRunning && !bStopped;
            BtnResume.Enabled = bStopped;
            // Stop is only ever turned off here; Start and Resume are what turn it on.
            BtnStop.Enabled &= bRunning;
        }

        private void BtnStop_Click(object sender, EventArgs e)
        {
            // Disabled first so a second click cannot stop again; Stop is only enabled once Start
            // has created the Manager.
            BtnStop.Enabled = false;
            m_objManager.StopReader();
        }

        private void BtnResume_Click(object sender, EventArgs e)
        {
            // Stopped rows are marked INPROGRESS before UpdateButtons, so Resume turns off and
            // Stop, enabled just before, survives the AND with bRunning.
            foreach (DataGridViewRow objRow in m_objExportReport.dataGrdVwExportReport.Rows)
            {
                if (Convert.ToString(objRow.Cells["Status"].Value) == MessageClass.STOPPED)
                {
                    objRow.Cells["Status"].Value = MessageClass.INPROGRESS;
                }
            }
            BtnStop.Enabled = true;
            UpdateButtons();
            m_objManager.ResumeReader();
        }
        #endregion

        /// <summary>
        /// Controls added later dock first, so the source view takes the top edge, the options
        /// panel sits under it and the report fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            base.SuspendLayout();
            this.m_objSourceView = new Office365SourceView();
            this.m_objSourceView.Dock = DockStyle.Top;
            this.ChkBoxMails = new CheckBox { Text = "Mails", Location = new Point(12, 10), AutoSize = true, Checked = true };
            this.ChkBoxContacts = new CheckBox { Text = "Contacts", Location = new Point(82, 10), AutoSize = true, Checked = true };
            this.ChkBoxCalendars = new CheckBox { Text = "Calendars", Location = new Point(167, 10), AutoSize = true, Checked = true };
            this.ChkBoxTasks = new CheckBox { Text = "Tasks", Location = new Point(257, 10), AutoSize = true, Checked = true };
            this.BtnCalendarFilter = new Button { Text = "Calendar date filter...", Location = new Point(330, 6), Size = new Size(150, 25) };
            this.BtnStart = new Button { Text = "Start", Location = new Point(628, 6), Size = new Size(80, 25), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            this.BtnStop = new Button { Text = "Stop", Location = new Point(718, 6), Size = new Size(80, 25), Anchor = AnchorStyles.Top | AnchorStyles.Right, Enabled = false };
            this.BtnResume = new Button { Text = "Resume", Location = new Point(808, 6), Size = new Size(80, 25), Anchor = AnchorStyles.Top | AnchorStyles.Right, Enabled = false };
            this.BtnCalendarFilter.Click += delegate { this.m_objCalendarFilter.ShowDialog(this); };
            this.BtnStart.Click += new EventHandler(this.BtnStart_Click);
            this.BtnStop.Click += new EventHandler(this.BtnStop_Click);
            this.BtnResume.Click += new EventHandler(this.BtnResume_Click);
            this.PnlOptions = new Panel { Dock = DockStyle.Top, Size = new Size(900, 38) };
            this.PnlOptions.Controls.AddRange(new Control[] { this.ChkBoxMails, this.ChkBoxContacts, this.ChkBoxCalendars, this.ChkBoxTasks, this.BtnCalendarFilter, this.BtnStart, this.BtnStop, this.BtnResume });
            this.m_objExportReport = new ExportReportView();
            this.m_objExportReport.Dock = DockStyle.Fill;
            base.Controls.Add(this.m_objExportReport);
            base.Controls.Add(this.PnlOptions);
            base.Controls.Add(this.m_objSourceView);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(900, 640);
            this.Font = new Font("Segoe UI", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            base.Name = "MainForm";
            base.StartPosition = FormStartPosition.CenterScreen;
            base.ResumeLayout(false);
        }
    }
}
