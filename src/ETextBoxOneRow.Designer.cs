namespace SelsaLin
{
    partial class ETextBoxOneRow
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
            this.txb.Name = "txb";
            this.txb.Size = new System.Drawing.Size(126, 20);
            this.txb.TabIndex = 0;
            this.txb.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txb_KeyDown);
            // 
            // ETextBoxOneRow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.txb);
            this.MaximumSize = new System.Drawing.Size(9999, 20);
            this.Name = "ETextBoxOneRow";
            this.Size = new System.Drawing.Size(126, 20);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ETextBoxOneRow_MouseDown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TextBox txb;
    }
}
