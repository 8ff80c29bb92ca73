namespace BatchToolUpdate
{
    partial class frmMain
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.txt_UpdateLog = new System.Windows.Forms.TextBox();
            this.pb_Update = new System.Windows.Forms.ProgressBar();
            this.lbl_Info = new System.Windows.Forms.Label();
            this.lbl_Progess = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // txt_UpdateLog
            // 
            this.txt_UpdateLog.BackColor = System.Drawing.Color.White;
            this.txt_UpdateLog.Location = new System.Drawing.Point(12, 12);
            this.txt_UpdateLog.Multiline = true;
            this.txt_UpdateLog.Name = "txt_UpdateLog";
            this.txt_UpdateLog.ReadOnly = true;
            this.txt_UpdateLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txt_UpdateLog.Size = new System.Drawing.Size(559, 175);
            this.txt_UpdateLog.TabIndex = 0;
            // 
            // pb_Update
            // 
            this.pb_Update.Location = new System.Drawing.Point(12, 216);
            this.pb_Update.Name = "pb_Update";
            this.pb_Update.Size = new System.Drawing.Size(559, 23);
            this.pb_Update.TabIndex = 1;
            // 
            // lbl_Info
            // 
            this.lbl_Info.AutoSize = true;
            this.lbl_Info.Location = new System.Drawing.Point(12, 195);
            this.lbl_Info.Name = "lbl_Info";
            this.lbl_Info.Size = new System.Drawing.Size(53, 12);
            this.lbl_Info.TabIndex = 2;
            this.lbl_Info.Text = "下载更新";
            // 
            // lbl_Progess
            // 
            this.lbl_Progess.Location = new System.Drawing.Point(471, 190);
            this.lbl_Progess.Name = "lbl_Progess";
            this.lbl_Progess.Size = new System.Drawing.Size(100, 23);
            this.lbl_Progess.TabIndex = 3;
            this.lbl_Progess.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(583, 249);
            this.Controls.Add(this.lbl_Progess);
            this.Controls.Add(this.lbl_Info);
            this.Controls.Add(this.pb_Update);
            this.Controls.Add(this.txt_UpdateLog);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "更新";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox txt_UpdateLog;
        private System.Windows.Forms.ProgressBar pb_Update;
        private System.Windows.Forms.Label lbl_Info;
        private System.Windows.Forms.Label lbl_Progess;
    }
}
