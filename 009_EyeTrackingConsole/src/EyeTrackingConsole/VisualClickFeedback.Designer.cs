namespace EyeTrackingConsole
{
    partial class VisualClickFeedback
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VisualClickFeedback));
            this.clickPictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.clickPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // clickPictureBox
            // 
            this.clickPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("clickPictureBox.Image")));
            this.clickPictureBox.Location = new System.Drawing.Point(0, 0);
            this.clickPictureBox.Name = "clickPictureBox";
            this.clickPictureBox.Size = controlSize;
            this.clickPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.clickPictureBox.TabIndex = 0;
            this.clickPictureBox.TabStop = false;
            // 
            // VisualClickFeedback
            // 
            this.Opacity = 0D;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = controlSize;
            this.Location = new System.Drawing.Point(Coordinates.X - ClientSize.Width / 2, Coordinates.Y - ClientSize.Height / 2);
            this.Controls.Add(this.clickPictureBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "VisualClickFeedback";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.TopMost = true;
            this.TransparencyKey = System.Drawing.Color.Black;
            this.Load += new System.EventHandler(this.VisualClickFeedback_Load);
            ((System.ComponentModel.ISupportInitialize)(this.clickPictureBox)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.PictureBox clickPictureBox;
    }
}
