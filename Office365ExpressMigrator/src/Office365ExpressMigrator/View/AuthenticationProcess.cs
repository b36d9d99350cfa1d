/*
 * A borderless wait dialog, centered on screen, that shows a processing image and a fixed
 * "Processing authentication" message under a draggable title strip. The designer code builds the
 * layout, and the Load handler fills in the title text.
 */
namespace Office365ExpressMigrator.View
{
    using Office365ExpressMigrator.Classes.Common;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class AuthenticationProcess : Form
    {
        private IContainer components;
        private Panel Panel_Bottom;
        private Panel Panel_Main;
        private TableLayoutPanel tableLayoutPanel1;
        private Label LblTitle;
        private Classes.MovablePanel movablePanel1;
        private PictureBox pictureBox1;
        private Label Label1;

        public AuthenticationProcess()
        {
            this.InitializeComponent();
        }

        private void AuthenticationProcess_Load(object sender, EventArgs e)
        {
            try
            {
                // This replaces the designer's "label1" placeholder with the shared product title.
                // Any failure is ignored, so the dialog still shows with the placeholder text.
                this.LblTitle.Text = MessageClass.PRODUCT_TITLE_WITHOUT_VERSION;
            }
            catch (Exception)
            {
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

        /// <summary>
        /// The table stacks three rows: a 29-pixel draggable header, a body that takes the
        /// remaining height, and a 35-pixel footer.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AuthenticationProcess));
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.Panel_Main = new Panel();
            this.Label1 = new Label();
            this.pictureBox1 = new PictureBox();
            this.Panel_Bottom = new Panel();
            this.movablePanel1 = new Office365ExpressMigrator.Classes.MovablePanel();
            this.LblTitle = new Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.Panel_Main.SuspendLayout();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.movablePanel1.SuspendLayout();
            base.SuspendLayout();
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel1.Controls.Add(this.Panel_Main, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.Panel_Bottom, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.movablePanel1, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Margin = new Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 29f));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 35f));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(375, 197);
            this.tableLayoutPanel1.TabIndex = 0;
            this.Panel_Main.BackgroundImage = Properties.Resources.back;
            this.Panel_Main.BackgroundImageLayout = ImageLayout.Stretch;
            this.Panel_Main.Controls.Add(this.Label1);
            this.Panel_Main.Controls.Add(this.pictureBox1);
            this.Panel_Main.Dock = DockStyle.Fill;
            this.Panel_Main.Location = new Point(0, 29);
            this.Panel_Main.Margin = new Padding(0);
            this.Panel_Main.Name = "Panel_Main";
            this.Panel_Main.Size = new System.Drawing.Size(375, 133);
            this.Panel_Main.TabIndex = 1;
            this.Label1.AutoSize = true;
            this.Label1.BackColor = Color.Transparent;
            this.Label1.Location = new Point(137, 57);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(159, 13);
            this.Label1.TabIndex = 1;
            this.Label1.Text = "Processing authentication . . .";
            this.pictureBox1.BackColor = Color.Transparent;
            this.pictureBox1.Image = Properties.Resources.Processing__2_;
            this.pictureBox1.Location = new Point(31, 24);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(84, 89);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.Panel_Bottom.BackgroundImage = Properties.Resources.back3;
            this.Panel_Bottom.Dock = DockStyle.Fill;
            this.Panel_Bottom.Location = new Point(0, 162);
            this.Panel_Bottom.Margin = new Padding(0);
            this.Panel_Bottom.Name = "Panel_Bottom";
            this.Panel_Bottom.Size = new System.Drawing.Size(375, 35);
            this.Panel_Bottom.TabIndex = 2;
            this.movablePanel1.BackgroundImage = Properties.Resources.sectionheader;
            this.movablePanel1.Controls.Add(this.LblTitle);
            this.movablePanel1.Dock = DockStyle.Fill;
            this.movablePanel1.DoubleBuffer = false;
            this.movablePanel1.IsCurledEdge = false;
            this.movablePanel1.Location = new Point(0, 0);
            this.movablePanel1.Margin = new Padding(0);
            this.movablePanel1.Movable = true;
            this.movablePanel1.Name = "movablePanel1";
            this.movablePanel1.PanelBorderColor = Classes.MovablePanel.BorderColor.Default;
            this.movablePanel1.Size = new System.Drawing.Size(375, 29);
            this.movablePanel1.TabIndex = 3;
            this.LblTitle.AutoSize = true;
            this.LblTitle.BackColor = Color.Transparent;
            this.LblTitle.ForeColor = Color.White;
            this.LblTitle.Location = new Point(12, 7);
            this.LblTitle.Name = "LblTitle";
            this.LblTitle.Size = new System.Drawing.Size(38, 13);
            this.LblTitle.TabIndex = 0;
            this.LblTitle.Text = "label1";
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(375, 197);
            base.Controls.Add(this.tableLayoutPanel1);
            this.Font = new Font("Segoe UI", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            base.FormBorderStyle = FormBorderStyle.None;
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.Name = "AuthenticationProcess";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "AuthenticationProcess";
            base.Load += new EventHandler(this.AuthenticationProcess_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.Panel_Main.ResumeLayout(false);
            this.Panel_Main.PerformLayout();
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.movablePanel1.ResumeLayout(false);
            this.movablePanel1.PerformLayout();
            base.ResumeLayout(false);
        }
    }
}
