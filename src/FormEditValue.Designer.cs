namespace SelsaLin
{
    partial class FormEditValue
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

        private void InitializeComponent()
        {
            this.txbValue = new System.Windows.Forms.TextBox();
            this.lblCaption = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // txbValue
            // 
            this.txbValue.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.txbValue.Location = new System.Drawing.Point(0, 29);
            this.txbValue.Name = "txbValue";
            this.txbValue.Size = new System.Drawing.Size(158, 20);
            this.txbValue.TabIndex = 0;
            this.txbValue.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.txbValue_PreviewKeyDown);
            // 
            // lblCaption
            // 
            this.lblCaption.AutoSize = true;
            this.lblCaption.Location = new System.Drawing.Point(0, 0);
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new System.Drawing.Size(53, 13);
            this.lblCaption.TabIndex = 1;
            this.lblCaption.Text = "lblCaption";
            // 
            // FormEditValue
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(158, 49);
            this.Controls.Add(this.lblCaption);
            this.Controls.Add(this.txbValue);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FormEditValue";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "FormEditValue";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox txbValue;
        private System.Windows.Forms.Label lblCaption;
    }
}
