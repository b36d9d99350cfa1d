/*
 * Collects who is migrated and with which accounts. In impersonation mode each admin signs in on a
 * background thread behind a modal progress window, the presenter lists the users, and the grid
 * holds a checkbox, a source user and a combo of destination users. In the other mode the grid has
 * text columns for both users and both passwords. CSV loading is offered in both modes and reads
 * in the layout of the current one. Switching mode rebuilds the grid's columns and empties it, and
 * GetSelectedOptions commits any pending edit before the presenter turns the ticked rows into
 * ExportOptions.
 */
namespace Office365ExpressMigrator.View
{
    using Microsoft.Exchange.WebServices.Data;
    using Office365ExpressMigrator.Classes;
    using Office365ExpressMigrator.Classes.Common;
    using Office365ExpressMigrator.Presenter;
    using SysFramework.Tools;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Sign-in of the source and destination accounts and the grid of pairs to migrate. With
    /// impersonation, each admin signs in and the source users fill the grid, with the
    /// destination users offered for each pair; without it, pairs with their passwords come from a
    /// CSV file. The presenter reads and writes the members below.
    /// </summary>
    public class Office365SourceView : UserControl
    {
        #region Members

        public static log4net.ILog m_objLogFile = log4net.LogManager.GetLogger("Office365SourceView");
        /// <summary>
        /// Created in the constructor once both tables exist; every grid fill, sign-in and CSV read
        /// goes through it.
        /// </summary>
        private Office365SourcePresenter m_objPresenter;

        /// <summary>
        /// Each list is cleared when a sign-in of its side starts; the target list is what
        /// OfferTargetUsers puts into the destination combo column.
        /// </summary>
        internal List<string> m_SourceImpersonatedUsers = new List<string>();
        internal List<string> m_TargetImpersonatedUsers = new List<string>();
        /// <summary>
        /// Set only after Authenticate returns a service, so a failed sign-in leaves the previous
        /// admin's values in place.
        /// </summary>
        internal string m_SourceAdminEmail;
        internal string m_SourceAdminPass;
        internal string m_TargetAdminEmail;
        internal string m_TargetAdminPass;
        /// <summary>
        /// Like the credentials, replaced only by a successful sign-in of the same side.
        /// </summary>
        internal ExchangeService m_objSourceService;
        internal ExchangeService m_objTargetService;

        /// <summary>
        /// Pairs of the grid in each mode: [select, source, destination] and [select, source,
        /// source password, destination, destination password].
        /// </summary>
        internal DataTable m_objImpersonatedDT;
        internal DataTable m_objWithoutImpersonatedDT;

        /// <summary>
        /// Columns are rebuilt on each mode switch, so a column looked up by name exists only in
        /// the layout that adds it.
        /// </summary>
        internal DataGridView dataGridUserList;
        internal RadioButton RdBtnWithImp;
        internal RadioButton RdBtnWithoutImp;
        internal CueTextBox TxtBoxSourceEmail;
        internal CueTextBox TxtBoxSourcePass;
        internal CueTextBox TxtBoxTargetEmail;
        internal CueTextBox TxtBoxTargetPass;
        private GroupBox GrpBoxSource;
        private GroupBox GrpBoxTarget;
        private Button BtnSourceSignIn;
        private Button BtnTargetSignIn;
        private Button BtnLoadCSV;
        #endregion

        #region Constructor

        public Office365SourceView()
        {
            this.InitializeComponent();
            // The column names match the grid's column names, and MainForm reads
            // SourceOffice365UserID and DestinationOffice365UserID from whichever table is chosen.
            m_objImpersonatedDT = CreateTable("SourceOffice365UserID", "DestinationOffice365UserID");
            m_objWithoutImpersonatedDT = CreateTable("SourceOffice365UserID", "SourcePassword", "DestinationOffice365UserID", "DestinationPassword");
            m_objPresenter = new Office365SourcePresenter(this);
            // Called by hand because Checked is set in InitializeComponent before the handler is
            // attached, so no event has laid out the grid yet; it must follow the presenter's
            // creation, since the handler calls the presenter.
            RdBtnWithImp_CheckedChanged(this, EventArgs.Empty);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Checks the ticked pairs; returns the options of the run, or null after an alert.
        /// </summary>
        internal ExportOptions GetSelectedOptions()
        {
            ExportOptions objExportOptions;
            // Commits a cell still being edited, such as a just-ticked checkbox, so the presenter
            // sees its value.
            dataGridUserList.EndEdit();
            // Null when the presenter reports false.
            return m_objPresenter.GetSelectedOptions(out objExportOptions) ? objExportOptions : null;
        }

        /// <summary>
        /// Loads the pairs of a CSV file in the format of the chosen mode.
        /// </summary>
        internal void LoadCSVFile(string p_strPath)
        {
            if (RdBtnWithImp.Checked)
            {
                // The true argument is passed only in impersonation mode.
                m_objPresenter.ReadCSVFile(p_strPath, true);
            }
            else
            {
                m_objPresenter.ReadCSVFile(p_strPath);
            }
            OfferTargetUsers();
        }

        /// <summary>
        /// Signs the source or the destination admin in while the progress window shows, keeps
        /// the service and the credentials, and lists the users: the source users fill the grid,
        /// the destination users are offered for the destination column.
        /// </summary>
        internal void SignIn(bool p_IsSource)
        {
            string strMethodName = "SignIn";
            try
            {
                CueTextBox objEmail = p_IsSource ? TxtBoxSourceEmail : TxtBoxTargetEmail;
                CueTextBox objPass = p_IsSource ? TxtBoxSourcePass : TxtBoxTargetPass;
                // An empty address gives the side's credentials message even if the password is
                // also empty; only a filled address with an empty password gives ENTER_PASSWORD.
                if (string.IsNullOrEmpty(objEmail.Text) || string.IsNullOrEmpty(objPass.Text))
                {
                    ShowAlert(string.IsNullOrEmpty(objEmail.Text) ? (p_IsSource ? MessageClass.ENTER_SOURCE_CREDENTIALS : MessageClass.ENTER_TARGET_CREDENTIALS) : MessageClass.ENTER_PASSWORD);
                    return;
                }
                string strEmail = objEmail.Text;
                string strPass = objPass.Text;
                // Written by the worker thread and read after ShowDialog returns; the thread
                // queues the Close only after its last write, so the read sees the final value.
                ExchangeService objService = null;
                (p_IsSource ? m_SourceImpersonatedUsers : m_TargetImpersonatedUsers).Clear();

                // The work runs off the UI thread; the window closes itself when it ends.
                AuthenticationProcess objAuthProcess = new AuthenticationProcess();
                // The thread starts from Shown, so the window exists and has a handle when the
                // thread's BeginInvoke asks it to close.
                objAuthProcess.Shown += delegate
                {
                    new Thread(delegate ()
                    {
                        objService = m_objPresenter.Authenticate(strEmail, strPass, ExchangeVersion.Exchange2013_SP1);
                        // The service, address and password are kept only on success, and the user
                        // listing runs on this same worker thread.
                        if (objService != null && p_IsSource)
                        {
                            m_objSourceService = objService;
                            m_SourceAdminEmail = strEmail;
                            m_SourceAdminPass = strPass;
                            m_objPresenter.GetSourceUsers();
                        }
                        else if (objService != null)
                        {
                            m_objTargetService = objService;
                            m_TargetAdminEmail = strEmail;
                            m_TargetAdminPass = strPass;
                            m_objPresenter.GetTargetUsers();
                        }
                        // Close is marshalled to the UI thread and queued on success and on
                        // failure alike, which ends ShowDialog.
                        objAuthProcess.BeginInvoke(new MethodInvoker(objAuthProcess.Close));
                    }) { IsBackground = true }.Start();
                };
                // Blocks, with the UI still handling messages, until the worker closes the window.
                objAuthProcess.ShowDialog();
                objAuthProcess.Dispose();

                // The same invalid-credentials alert serves both sides.
                if (objService == null)
                {
                    ShowAlert(MessageClass.INVALID_ADMINID_AND_PASSWORD);
                }
                else if (p_IsSource)
                {
                    // Only a source sign-in refills the grid; a destination sign-in only refreshes
                    // the combo items below.
                    dataGridUserList.Rows.Clear();
                    m_objPresenter.FillDataGridView();
                }
                OfferTargetUsers();
            }
            catch (Exception e)
            {
                m_objLogFile.Error("Office365SourceView->" + strMethodName + ": " + e.Message);
                m_objLogFile.Error("Stack Trace: " + e.StackTrace);
            }
        }

        private static void ShowAlert(string p_strMessage)
        {
            SysUtil.ShowAlert(MessageClass.PRODUCT_TITLE_WITHOUT_VERSION, p_strMessage, Choice.OK, IconType.Error);
        }

        /// <summary>
        /// The bool Select column always comes first; for example, ("A", "B") gives Select, A, B.
        /// </summary>
        private static DataTable CreateTable(params string[] p_arrColumns)
        {
            DataTable objTable = new DataTable();
            objTable.Columns.Add("Select", typeof(bool));
            foreach (string strColumn in p_arrColumns)
            {
                objTable.Columns.Add(strColumn, typeof(string));
            }
            return objTable;
        }

        /// <summary>
        /// Lays the grid out for the mode: 3 columns with impersonation, 5 without. Only the
        /// impersonation mode signs admins in.
        /// </summary>
        private void RdBtnWithImp_CheckedChanged(object sender, EventArgs e)
        {
            bool bWithImp = RdBtnWithImp.Checked;
            // Rows are cleared before the columns, and the grid is empty after every switch; rows
            // loaded from CSV in the other mode are not kept in the grid.
            dataGridUserList.Rows.Clear();
            dataGridUserList.Columns.Clear();
            // Named Column1, though its header reads Select.
            dataGridUserList.Columns.Add(new DataGridViewCheckBoxColumn { Name = "Column1", HeaderText = "Select", Width = 50 });
            AddColumn(new DataGridViewTextBoxColumn(), "SourceOffice365UserID", "Source Office365 User ID");
            if (bWithImp)
            {
                AddColumn(new DataGridViewComboBoxColumn(), "DestinationOffice365UserID", "Destination Office365 User ID");
            }
            else
            {
                AddColumn(new DataGridViewTextBoxColumn(), "SourcePassword", "Source Password");
                AddColumn(new DataGridViewTextBoxColumn(), "DestinationOffice365UserID", "Destination Office365 User ID");
                AddColumn(new DataGridViewTextBoxColumn(), "DestinationPassword", "Destination Password");
            }
            // Admin sign-in is unavailable in the mode without impersonation.
            GrpBoxSource.Enabled = bWithImp;
            GrpBoxTarget.Enabled = bWithImp;
            if (bWithImp)
            {
                // Refilled only in impersonation mode, from what the presenter holds.
                m_objPresenter.FillDataGridView();
            }
            OfferTargetUsers();
        }

        /// <summary>
        /// Offers the destination users in the destination column of the impersonation layout.
        /// Set again after rows are added: under Mono, a combo cell added after its column's items
        /// loses its value when first edited.
        /// </summary>
        private void OfferTargetUsers()
        {
            // The cast yields null in the text-box layout, so nothing happens there.
            DataGridViewComboBoxColumn objColumn = dataGridUserList.Columns["DestinationOffice365UserID"] as DataGridViewComboBoxColumn;
            if (objColumn != null)
            {
                // Cleared first so that repeated calls do not add the same users twice.
                objColumn.Items.Clear();
                objColumn.Items.AddRange(m_TargetImpersonatedUsers.ToArray());
            }
        }

        private void AddColumn(DataGridViewColumn p_objColumn, string p_strName, string p_strHeader)
        {
            p_objColumn.Name = p_strName;
            p_objColumn.HeaderText = p_strHeader;
            p_objColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridUserList.Columns.Add(p_objColumn);
        }

        private void BtnLoadCSV_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog objDialog = new OpenFileDialog())
            {
                objDialog.Filter = "CSV files (*.csv)|*.csv";
                // A cancelled dialog loads nothing; the using block disposes the dialog in both
                // cases.
                if (objDialog.ShowDialog() == DialogResult.OK)
                {
                    LoadCSVFile(objDialog.FileName);
                }
            }
        }
        #endregion

        #region Layout

        /// <summary>
        /// A box with the address and password of one admin and its sign-in button.
        /// </summary>
        private GroupBox CreateAdminBox(string p_strTitle, int p_iLeft, out CueTextBox p_objEmail, out CueTextBox p_objPass, out Button p_objSignIn)
        {
            // Boxes at left 12 and 456, each 432 wide, end at 444 and 888, leaving a 12-pixel gap
            // and lining up with the grid's right edge at 12 + 876 = 888.
            GroupBox objBox = new GroupBox { Text = p_strTitle, Location = new Point(p_iLeft, 34), Size = new Size(432, 80) };
            p_objEmail = new CueTextBox { Location = new Point(80, 19), Size = new Size(250, 21) };
            p_objPass = new CueTextBox { Location = new Point(80, 47), Size = new Size(250, 21), PasswordChar = '*' };
            p_objSignIn = new Button { Text = "Sign in", Location = new Point(340, 45), Size = new Size(80, 25) };
            objBox.Controls.Add(new Label { Text = "Admin ID", Location = new Point(10, 22), AutoSize = true });
            objBox.Controls.Add(new Label { Text = "Password", Location = new Point(10, 50), AutoSize = true });
            objBox.Controls.AddRange(new Control[] { p_objEmail, p_objPass, p_objSignIn });
            return objBox;
        }

        /// <summary>
        /// Each sign-in button passes its side to SignIn. Only RdBtnWithImp gets a CheckedChanged
        /// handler; it fires on checking and on unchecking, so it covers a switch in either
        /// direction.
        /// </summary>
        private void InitializeComponent()
        {
            base.SuspendLayout();
            this.RdBtnWithImp = new RadioButton { Text = "With impersonation", Location = new Point(12, 8), AutoSize = true, Checked = true };
            this.RdBtnWithoutImp = new RadioButton { Text = "Without impersonation", Location = new Point(200, 8), AutoSize = true };
            this.BtnLoadCSV = new Button { Text = "Load CSV...", Location = new Point(788, 5), Size = new Size(100, 25), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            this.GrpBoxSource = CreateAdminBox("Source Office365 admin", 12, out this.TxtBoxSourceEmail, out this.TxtBoxSourcePass, out this.BtnSourceSignIn);
            this.GrpBoxTarget = CreateAdminBox("Destination Office365 admin", 456, out this.TxtBoxTargetEmail, out this.TxtBoxTargetPass, out this.BtnTargetSignIn);
            this.dataGridUserList = new DataGridView
            {
                Name = "dataGridUserList",
                Location = new Point(12, 122),
                Size = new Size(876, 170),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                AllowUserToAddRows = false,
                RowHeadersVisible = false
            };
            this.RdBtnWithImp.CheckedChanged += new EventHandler(this.RdBtnWithImp_CheckedChanged);
            this.BtnSourceSignIn.Click += delegate { this.SignIn(true); };
            this.BtnTargetSignIn.Click += delegate { this.SignIn(false); };
            this.BtnLoadCSV.Click += new EventHandler(this.BtnLoadCSV_Click);
            base.Controls.AddRange(new Control[] { this.RdBtnWithImp, this.RdBtnWithoutImp, this.BtnLoadCSV, this.GrpBoxSource, this.GrpBoxTarget, this.dataGridUserList });
            base.Name = "Office365SourceView";
            base.Size = new Size(900, 300);
            base.ResumeLayout(false);
        }
        #endregion
    }
}
