namespace Office365ExpressMigrator.View
{
    using Office365ExpressMigrator.Classes;
    using Office365ExpressMigrator.Classes.Common;
    using SYSLocalLibrary;
    using System;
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

        public MainForm(string sourceType, string targetType)
        {
            this.SourceType = (Source)Enum.Parse(typeof(Source), sourceType);
            this.TargetType = (Target)Enum.Parse(typeof(Target), targetType);
            ClassObjects.ResourceStrManager = new ClassResourceManager("Office365ExpressMigrator.Properties.Texts", typeof(MainForm).Assembly);
            this.InitializeComponent();
            this.Text = MessageClass.PRODUCT_TITLE_WITHOUT_VERSION;
        }

        private void InitializeComponent()
        {
            base.SuspendLayout();
            this.m_objSourceView = new Office365SourceView();
            this.m_objSourceView.Dock = DockStyle.Top;
            base.Controls.Add(this.m_objSourceView);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(900, 600);
            this.Font = new Font("Segoe UI", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            base.Name = "MainForm";
            base.StartPosition = FormStartPosition.CenterScreen;
            base.ResumeLayout(false);
        }
    }
}
