/*
 * A dialog for an optional start-date interval. Ticking the checkbox enables the From and To
 * pickers. Apply checks the range and stores it, while Reset, or Apply with the box unticked,
 * clears the selection. Both buttons close the form. Callers read the public flag and date fields
 * after the form has closed.
 */
namespace Office365ExpressMigrator.View.DateFilters
{
    using Office365ExpressMigrator.Classes.Common;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class CalendarDateFilters : Form
    {
        private string CLASS_NAME = "CalendarDateFilters";
        private IContainer components;
        private Panel panel_Bottom;
        private Panel panel_Main;
        private TableLayoutPanel tableLayoutPanel1;
        public CheckBox ChkBoxInterval;
        private Label label2;
        private Label label1;
        private Button BtnReset;
        private Button BtnApply;
        private Label lblTitle;
        public DateTimePicker dateTimePickerTo;
        public DateTimePicker dateTimePickerFrom;
        /// <summary>
        /// The logger is static, so every instance of this dialog shares it.
        /// </summary>
        public static log4net.ILog m_objLogFile = log4net.LogManager.GetLogger("CalendarDateFilters");
        /// <summary>
        /// This is set true only by an Apply with a valid range. Reset, or Apply with the box
        /// unticked, sets it false.
        /// </summary>
        public bool m_IsDateFiletersSelected;
        /// <summary>
        /// These dates stay at MinValue until a valid Apply. Reset does not clear them, so check
        /// the flag before trusting them.
        /// </summary>
        public DateTime m_FromDate = DateTime.MinValue;
        public DateTime m_ToDate = DateTime.MinValue;
        private Office365ExpressMigrator.Classes.MovablePanel movablePanel1;
        private PictureBox pictureBox1;

        public CalendarDateFilters()
        {
            this.InitializeComponent();
        }

        private void BtnApply_Click(object sender, EventArgs e)
        {
            string methodName = "BtnApply_Click";
            try
            {
                if (this.ChkBoxInterval.Checked)
                {
                    // Only the date parts are compared. A From of 14:00 and a To of 09:00 on the
                    // same day therefore passes, and equal days count as a valid range.
                    if (((this.dateTimePickerFrom.Value == DateTime.MinValue) || (this.dateTimePickerTo.Value == DateTime.MinValue)) || (this.dateTimePickerFrom.Value.Date > this.dateTimePickerTo.Value.Date))
                    {
                        // The form stays open after this alert, so the user can correct the dates
                        // and press Apply again.
                        SysFramework.Tools.SysUtil.ShowAlert(MessageClass.PRODUCT_TITLE_WITHOUT_VERSION, MessageClass.CAL_FILTER_IS_NOT_APPLIED, SysFramework.Tools.Choice.OK, SysFramework.Tools.IconType.InformationError);
                    }
                    else
                    {
                        this.m_IsDateFiletersSelected = true;
                        // The full picker values are stored, including the time of day, not just
                        // the date parts used in the check.
                        this.m_FromDate = this.dateTimePickerFrom.Value;
                        this.m_ToDate = this.dateTimePickerTo.Value;
                        base.Close();
                    }
                }
                else
                {
                    // With the box unticked, Apply has the same effect as Reset: no filter, and
                    // the form closes.
                    this.m_IsDateFiletersSelected = false;
                    base.Close();
                }
            }
            catch (Exception exception)
            {
                // The error is only logged. The form stays open and the flag keeps its earlier
                // value.
                m_objLogFile.Error(this.CLASS_NAME + "->" + methodName + ": " + exception.Message);
                m_objLogFile.Error("Stack Trace: " + exception.StackTrace);
            }
        }

        private void BtnReset_Click(object sender, EventArgs e)
        {
            string methodName = "BtnReset_Click";
            try
            {
                this.m_IsDateFiletersSelected = false;
                base.Close();
            }
            catch (Exception exception)
            {
                m_objLogFile.Error(this.CLASS_NAME + "->" + methodName + ": " + exception.Message);
                m_objLogFile.Error("Stack Trace: " + exception.StackTrace);
            }
        }

        private void CalendarDateFilters_Load(object sender, EventArgs e)
        {
            try
            {
                this.lblTitle.Text = "Calendar Date Filter";
            }
            catch (Exception)
            {
            }
        }

        private void ChkBoxInterval_CheckedChanged(object sender, EventArgs e)
        {
            // This keeps the pickers usable only while the interval is ticked. The designer starts
            // them disabled to match the initially unticked box.
            if (this.ChkBoxInterval.Checked)
            {
                this.dateTimePickerFrom.Enabled = true;
                this.dateTimePickerTo.Enabled = true;
            }
            else
            {
                this.dateTimePickerFrom.Enabled = false;
                this.dateTimePickerTo.Enabled = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CalendarDateFilters));
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.movablePanel1 = new Office365ExpressMigrator.Classes.MovablePanel();
            this.pictureBox1 = new PictureBox();
            this.lblTitle = new Label();
            this.panel_Bottom = new Panel();
            this.BtnReset = new Button();
            this.BtnApply = new Button();
            this.panel_Main = new Panel();
            this.dateTimePickerTo = new DateTimePicker();
            this.label2 = new Label();
            this.dateTimePickerFrom = new DateTimePicker();
            this.label1 = new Label();
            this.ChkBoxInterval = new CheckBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.movablePanel1.SuspendLayout();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.panel_Bottom.SuspendLayout();
            this.panel_Main.SuspendLayout();
            base.SuspendLayout();
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel1.Controls.Add(this.movablePanel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel_Bottom, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.panel_Main, 0, 1);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Margin = new Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 29f));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 35f));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(597, 175);
            this.tableLayoutPanel1.TabIndex = 0;
            this.movablePanel1.BackgroundImage = Properties.Resources.sectionheader;
            this.movablePanel1.Controls.Add(this.pictureBox1);
            this.movablePanel1.Controls.Add(this.lblTitle);
            this.movablePanel1.Dock = DockStyle.Fill;
            this.movablePanel1.DoubleBuffer = false;
            this.movablePanel1.IsCurledEdge = false;
            this.movablePanel1.Location = new Point(0, 0);
            this.movablePanel1.Margin = new Padding(0);
            this.movablePanel1.Movable = true;
            this.movablePanel1.Name = "movablePanel1";
            this.movablePanel1.PanelBorderColor = Classes.MovablePanel.BorderColor.Default;
            this.movablePanel1.Size = new System.Drawing.Size(597, 29);
            this.movablePanel1.TabIndex = 0;
            this.pictureBox1.BackColor = Color.Transparent;
            this.pictureBox1.Image = (Image) resources.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(15, 7);
            this.pictureBox1.Margin = new Padding(0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(16, 16);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            this.lblTitle.AutoSize = true;
            this.lblTitle.BackColor = Color.Transparent;
            this.lblTitle.Font = new Font("Segoe UI", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblTitle.ForeColor = Color.White;
            this.lblTitle.Location = new Point(37, 7);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(38, 13);
            this.lblTitle.TabIndex = 1;
            this.lblTitle.Text = "label1";
            this.panel_Bottom.BackgroundImage = Properties.Resources.back3;
            this.panel_Bottom.Controls.Add(this.BtnReset);
            this.panel_Bottom.Controls.Add(this.BtnApply);
            this.panel_Bottom.Dock = DockStyle.Fill;
            this.panel_Bottom.Location = new Point(0, 140);
            this.panel_Bottom.Margin = new Padding(0);
            this.panel_Bottom.Name = "panel_Bottom";
            this.panel_Bottom.Size = new System.Drawing.Size(597, 35);
            this.panel_Bottom.TabIndex = 1;
            this.BtnReset.BackColor = Color.White;
            this.BtnReset.Font = new Font("Segoe UI", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.BtnReset.ForeColor = Color.MidnightBlue;
            this.BtnReset.Location = new Point(488, 6);
            this.BtnReset.Name = "BtnReset";
            this.BtnReset.Size = new System.Drawing.Size(75, 23);
            this.BtnReset.TabIndex = 1;
            this.BtnReset.Text = "&Reset";
            this.BtnReset.UseVisualStyleBackColor = false;
            this.BtnReset.Click += new EventHandler(this.BtnReset_Click);
            this.BtnApply.BackColor = Color.White;
            this.BtnApply.Font = new Font("Segoe UI", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.BtnApply.ForeColor = Color.MidnightBlue;
            this.BtnApply.Location = new Point(392, 6);
            this.BtnApply.Name = "BtnApply";
            this.BtnApply.Size = new System.Drawing.Size(75, 23);
            this.BtnApply.TabIndex = 0;
            this.BtnApply.Text = "&Apply";
            this.BtnApply.UseVisualStyleBackColor = false;
            this.BtnApply.Click += new EventHandler(this.BtnApply_Click);
            this.panel_Main.BackgroundImage = Properties.Resources.back;
            this.panel_Main.Controls.Add(this.dateTimePickerTo);
            this.panel_Main.Controls.Add(this.label2);
            this.panel_Main.Controls.Add(this.dateTimePickerFrom);
            this.panel_Main.Controls.Add(this.label1);
            this.panel_Main.Controls.Add(this.ChkBoxInterval);
            this.panel_Main.Dock = DockStyle.Fill;
            this.panel_Main.Location = new Point(0, 29);
            this.panel_Main.Margin = new Padding(0);
            this.panel_Main.Name = "panel_Main";
            this.panel_Main.Size = new System.Drawing.Size(597, 111);
            this.panel_Main.TabIndex = 2;
            this.dateTimePickerTo.Enabled = false;
            this.dateTimePickerTo.Location = new Point(363, 55);
            this.dateTimePickerTo.Name = "dateTimePickerTo";
            this.dateTimePickerTo.Size = new System.Drawing.Size(200, 22);
            this.dateTimePickerTo.TabIndex = 4;
            this.label2.AutoSize = true;
            this.label2.BackColor = Color.Transparent;
            this.label2.Font = new Font("Segoe UI", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label2.Location = new Point(319, 58);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(26, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "&To :";
            this.dateTimePickerFrom.Enabled = false;
            this.dateTimePickerFrom.Location = new Point(87, 55);
            this.dateTimePickerFrom.Name = "dateTimePickerFrom";
            this.dateTimePickerFrom.Size = new System.Drawing.Size(200, 22);
            this.dateTimePickerFrom.TabIndex = 2;
            this.label1.AutoSize = true;
            this.label1.BackColor = Color.Transparent;
            this.label1.Font = new Font("Segoe UI", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label1.Location = new Point(32, 58);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(40, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "&From :";
            this.ChkBoxInterval.AutoSize = true;
            this.ChkBoxInterval.BackColor = Color.Transparent;
            this.ChkBoxInterval.Font = new Font("Segoe UI", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.ChkBoxInterval.Location = new Point(35, 23);
            this.ChkBoxInterval.Name = "ChkBoxInterval";
            this.ChkBoxInterval.Size = new System.Drawing.Size(119, 17);
            this.ChkBoxInterval.TabIndex = 0;
            this.ChkBoxInterval.Text = "Start Date &Interval";
            this.ChkBoxInterval.UseVisualStyleBackColor = false;
            this.ChkBoxInterval.CheckedChanged += new EventHandler(this.ChkBoxInterval_CheckedChanged);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(597, 175);
            base.Controls.Add(this.tableLayoutPanel1);
            this.Font = new Font("Segoe UI", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            base.FormBorderStyle = FormBorderStyle.None;
            base.Icon = (Icon) resources.GetObject("$this.Icon");
            base.Name = "CalendarDateFilters";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "CalendarDateFilters";
            base.Load += new EventHandler(this.CalendarDateFilters_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.movablePanel1.ResumeLayout(false);
            this.movablePanel1.PerformLayout();
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.panel_Bottom.ResumeLayout(false);
            this.panel_Main.ResumeLayout(false);
            this.panel_Main.PerformLayout();
            base.ResumeLayout(false);
        }
    }
}
