namespace Office365ExpressMigrator.View
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The report of a migration: one row per pair with the items written per kind, the progress,
    /// the status and the time taken. The Manager finds a pair's row by its SourceID.
    /// </summary>
    public class ExportReportView : UserControl
    {
        #region Members

        internal DataGridView dataGrdVwExportReport;
        #endregion

        #region Constructor

        public ExportReportView()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Adds the row of a pair with nothing written yet.
        /// </summary>
        internal void AddPair(string p_strSourceID, string p_strDestinationID, string p_strStatus)
        {
            dataGrdVwExportReport.Rows.Add(p_strSourceID, p_strDestinationID, 0, 0, 0, 0, 0, 0, p_strStatus, TimeSpan.Zero.ToString());
        }

        /// <summary>
        /// Sets a cell of the pair's row, and the time taken when it is given.
        /// </summary>
        internal void SetValue(string p_strSourceID, string p_strColumn, object p_objValue, long p_lTimeInSeconds = -1)
        {
            foreach (DataGridViewRow objRow in dataGrdVwExportReport.Rows)
            {
                if (p_strSourceID.Equals(objRow.Cells["SourceID"].Value))
                {
                    objRow.Cells[p_strColumn].Value = p_objValue;
                    if (p_lTimeInSeconds >= 0)
                    {
                        objRow.Cells["Time"].Value = TimeSpan.FromSeconds(p_lTimeInSeconds).ToString();
                    }
                    break;
                }
            }
        }
        #endregion

        #region Layout

        private void InitializeComponent()
        {
            base.SuspendLayout();
            this.dataGrdVwExportReport = new DataGridView
            {
                Name = "dataGrdVwExportReport",
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                ReadOnly = true,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            string[,] arrColumns = { { "SourceID", "Source" }, { "DestinationID", "Destination" }, { "Mails", "Mails" }, { "Contacts", "Contacts" }, { "Calendars", "Calendars" },
                { "Tasks", "Tasks" }, { "Journals", "Journals" }, { "Progress", "Progress %" }, { "Status", "Status" }, { "Time", "Time" } };
            for (int i = 0; i < arrColumns.GetLength(0); i++)
            {
                dataGrdVwExportReport.Columns.Add(arrColumns[i, 0], arrColumns[i, 1]);
                dataGrdVwExportReport.Columns[i].FillWeight = i < 2 ? 200 : 60;
            }
            base.Controls.Add(this.dataGrdVwExportReport);
            base.Name = "ExportReportView";
            base.Size = new Size(900, 260);
            base.ResumeLayout(false);
        }
        #endregion
    }
}
