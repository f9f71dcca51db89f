namespace VW1404C
{
    partial class MainForm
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
            this.ConnectButton = new System.Windows.Forms.Button();
            this.OpenImageButton = new System.Windows.Forms.Button();
            this.StatusText = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // ConnectButton
            // 
            this.ConnectButton.Font = new System.Drawing.Font("Calibri", 12F);
            this.ConnectButton.Location = new System.Drawing.Point(12, 12);
            this.ConnectButton.Name = "ConnectButton";
            this.ConnectButton.Size = new System.Drawing.Size(110, 30);
            this.ConnectButton.TabIndex = 0;
            this.ConnectButton.Text = "Connect";
            this.ConnectButton.UseVisualStyleBackColor = true;
            this.ConnectButton.Click += new System.EventHandler(this.ConnectButton_Click);
            // 
            // OpenImageButton
            // 
            this.OpenImageButton.Font = new System.Drawing.Font("Calibri", 12F);
            this.OpenImageButton.Location = new System.Drawing.Point(128, 12);
            this.OpenImageButton.Name = "OpenImageButton";
            this.OpenImageButton.Size = new System.Drawing.Size(110, 30);
            this.OpenImageButton.TabIndex = 1;
            this.OpenImageButton.Text = "Open Image";
            this.OpenImageButton.UseVisualStyleBackColor = true;
            this.OpenImageButton.Click += new System.EventHandler(this.OpenImageButton_Click);
            // 
            // StatusText
            // 
            this.StatusText.AutoSize = true;
            this.StatusText.Font = new System.Drawing.Font("Calibri", 12F);
            this.StatusText.Location = new System.Drawing.Point(12, 55);
            this.StatusText.Name = "StatusText";
            this.StatusText.Size = new System.Drawing.Size(98, 19);
            this.StatusText.TabIndex = 2;
            this.StatusText.Text = "Not connected";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 260);
            this.Controls.Add(this.StatusText);
            this.Controls.Add(this.OpenImageButton);
            this.Controls.Add(this.ConnectButton);
            this.Name = "MainForm";
            this.Text = "VW1404C";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button ConnectButton;
        private System.Windows.Forms.Button OpenImageButton;
        private System.Windows.Forms.Label StatusText;
    }
}
