namespace SelsaLin
{
    partial class ETextBox
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.txb = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txb
            // 
            this.txb.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txb.Location = new System.Drawing.Point(0, 0);
            this.txb.Multiline = true;
            this.txb.Name = "txb";
            this.txb.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txb.Size = new System.Drawing.Size(150, 150);
            this.txb.TabIndex = 0;
            this.txb.TextChanged += new System.EventHandler(this.txb_TextChanged);
            this.txb.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txb_KeyDown);
            this.txb.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txb_KeyPress);
            this.txb.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txb_KeyUp);
            this.txb.MouseDown += new System.Windows.Forms.MouseEventHandler(this.txb_MouseDown);
            this.txb.MouseEnter += new System.EventHandler(this.txb_MouseEnter);
            this.txb.MouseLeave += new System.EventHandler(this.txb_MouseLeave);
            this.txb.MouseMove += new System.Windows.Forms.MouseEventHandler(this.txb_MouseMove);
            this.txb.MouseUp += new System.Windows.Forms.MouseEventHandler(this.txb_MouseUp);
            this.txb.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.txb_MouseWheel);
            // 
            // ETextBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.txb);
            this.Name = "ETextBox";
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ETextBox_MouseDown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TextBox txb;
    }
}
