/*
 * A form that holds a source and a target selection as plain read/write properties, with no other
 * behaviour. The designer step only sets scaling and the caption, and creates a components
 * container for Dispose to release.
 */
namespace Office365ExpressMigrator.View
{
    using Office365ExpressMigrator.Classes;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class BaseForm : Form
    {
        private Source m_Source;
        private Target m_Target;
        private IContainer components;

        public BaseForm()
        {
            this.InitializeComponent();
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
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "BaseForm";
        }

        /// <summary>
        /// The getter and setter store the value as given, with no check and no change
        /// notification.
        /// </summary>
        public Source SourceType
        {
            get
            {
                return this.m_Source;
            }
            set
            {
                this.m_Source = value;
            }
        }
        /// <summary>
        /// This works the same way as SourceType: a plain stored value with no validation.
        /// </summary>
        public Target TargetType
        {
            get
            {
                return this.m_Target;
            }
            set
            {
                this.m_Target = value;
            }
        }
    }
}
