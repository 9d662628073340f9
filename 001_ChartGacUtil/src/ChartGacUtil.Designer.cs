namespace ChartGacUtil
{
    partial class ChartGacUtil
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChartGacUtil));
            this.curProgressBar = new System.Windows.Forms.ProgressBar();
            this.totalprogressBar = new System.Windows.Forms.ProgressBar();
            this.curFile = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // curProgressBar
            // 
            this.curProgressBar.Location = new System.Drawing.Point(54, 144);
            this.curProgressBar.Name = "curProgressBar";
            this.curProgressBar.Size = new System.Drawing.Size(330, 11);
            this.curProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.curProgressBar.TabIndex = 0;
            // 
            // totalprogressBar
            // 
            this.totalprogressBar.Location = new System.Drawing.Point(54, 182);
            this.totalprogressBar.Name = "totalprogressBar";
            this.totalprogressBar.Size = new System.Drawing.Size(330, 11);
            this.totalprogressBar.TabIndex = 1;
            // 
            // curFile
            // 
            this.curFile.AutoSize = true;
            this.curFile.BackColor = System.Drawing.Color.Transparent;
            this.curFile.Location = new System.Drawing.Point(54, 126);
            this.curFile.Name = "curFile";
            this.curFile.Size = new System.Drawing.Size(130, 12);
            this.curFile.TabIndex = 2;
            this.curFile.Text = "Current Download File";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Location = new System.Drawing.Point(56, 162);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(117, 12);
            this.label2.TabIndex = 3;
            this.label2.Text = "Total File Download";
            // 
            // ChartGacUtil
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::ChartGacUtil.Properties.Resources.Background;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(440, 220);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.curFile);
            this.Controls.Add(this.totalprogressBar);
            this.Controls.Add(this.curProgressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ChartGacUtil";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EVLADOR Systems Downloader";
            this.Load += new System.EventHandler(this.ChartGacUtil_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ProgressBar curProgressBar;
        private System.Windows.Forms.ProgressBar totalprogressBar;
        private System.Windows.Forms.Label curFile;
        private System.Windows.Forms.Label label2;
    }
}
