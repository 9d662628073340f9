namespace ChartGacUtil
{
    partial class IPForm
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
            this.strUrl = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.lblSlash = new System.Windows.Forms.Label();
            this.lblHttp = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // strUrl
            // 
            this.strUrl.Location = new System.Drawing.Point(71, 12);
            this.strUrl.Name = "strUrl";
            this.strUrl.Size = new System.Drawing.Size(156, 21);
            this.strUrl.TabIndex = 0;
            this.strUrl.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.strUrl_KeyPress);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(26, 39);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(218, 28);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // lblSlash
            // 
            this.lblSlash.AutoSize = true;
            this.lblSlash.Location = new System.Drawing.Point(233, 15);
            this.lblSlash.Name = "lblSlash";
            this.lblSlash.Size = new System.Drawing.Size(11, 12);
            this.lblSlash.TabIndex = 2;
            this.lblSlash.Text = "/";
            // 
            // lblHttp
            // 
            this.lblHttp.AutoSize = true;
            this.lblHttp.Location = new System.Drawing.Point(24, 15);
            this.lblHttp.Name = "lblHttp";
            this.lblHttp.Size = new System.Drawing.Size(41, 12);
            this.lblHttp.TabIndex = 2;
            this.lblHttp.Text = "http://";
            // 
            // IPForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(278, 91);
            this.ControlBox = false;
            this.Controls.Add(this.lblSlash);
            this.Controls.Add(this.lblHttp);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.strUrl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IPForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Input Server Url/IP";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnOK;
        public System.Windows.Forms.TextBox strUrl;
        private System.Windows.Forms.Label lblSlash;
        private System.Windows.Forms.Label lblHttp;
    }
}
