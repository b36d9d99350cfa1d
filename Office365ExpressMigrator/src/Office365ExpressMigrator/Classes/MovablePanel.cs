namespace Office365ExpressMigrator.Classes
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Header panel of the borderless dialogs. While Movable is set, dragging the panel with the left
    /// mouse button moves the form that holds it.
    /// </summary>
    public class MovablePanel : Panel
    {
        /// <summary>
        /// Border colours of the panel.
        /// </summary>
        public enum BorderColor
        {
            Default
        }

        private Point m_objDragStart;
        private bool m_IsDragging;

        public bool Movable { get; set; }
        public bool IsCurledEdge { get; set; }
        public BorderColor PanelBorderColor { get; set; }

        public bool DoubleBuffer
        {
            get { return this.DoubleBuffered; }
            set { this.DoubleBuffered = value; }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (this.Movable && e.Button == MouseButtons.Left)
            {
                this.m_IsDragging = true;
                this.m_objDragStart = e.Location;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Form objForm = this.FindForm();
            if (this.m_IsDragging && objForm != null)
            {
                objForm.Location = new Point(objForm.Left + e.X - this.m_objDragStart.X, objForm.Top + e.Y - this.m_objDragStart.Y);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            this.m_IsDragging = false;
        }
    }
}
