namespace QuataLix.Client
{
    partial class TrustFrom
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
            this.设备信息Label = new System.Windows.Forms.Label();
            this.按钮Panel = new System.Windows.Forms.FlowLayoutPanel();
            this.签名Button = new System.Windows.Forms.Button();
            this.取消Button = new System.Windows.Forms.Button();
            this.按钮Panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // 设备信息Label
            // 
            this.设备信息Label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.设备信息Label.Name = "设备信息Label";
            this.设备信息Label.Padding = new System.Windows.Forms.Padding(12);
            this.设备信息Label.TabIndex = 0;
            // 
            // 按钮Panel
            // 
            this.按钮Panel.AutoSize = true;
            this.按钮Panel.Controls.Add(this.取消Button);
            this.按钮Panel.Controls.Add(this.签名Button);
            this.按钮Panel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.按钮Panel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.按钮Panel.Name = "按钮Panel";
            this.按钮Panel.Padding = new System.Windows.Forms.Padding(6);
            this.按钮Panel.TabIndex = 1;
            // 
            // 签名Button
            // 
            this.签名Button.AutoSize = true;
            this.签名Button.Name = "签名Button";
            this.签名Button.TabIndex = 1;
            this.签名Button.Text = "签名";
            this.签名Button.UseVisualStyleBackColor = true;
            this.签名Button.Click += new System.EventHandler(this.签名Button_Click);
            // 
            // 取消Button
            // 
            this.取消Button.AutoSize = true;
            this.取消Button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.取消Button.Name = "取消Button";
            this.取消Button.TabIndex = 2;
            this.取消Button.Text = "取消";
            this.取消Button.UseVisualStyleBackColor = true;
            // 
            // TrustFrom
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.取消Button;
            this.ClientSize = new System.Drawing.Size(384, 252);
            this.Controls.Add(this.设备信息Label);
            this.Controls.Add(this.按钮Panel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TrustFrom";
            this.Text = "飞网零信任";
            this.按钮Panel.ResumeLayout(false);
            this.按钮Panel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public System.Windows.Forms.Label 设备信息Label;
        private System.Windows.Forms.FlowLayoutPanel 按钮Panel;
        public System.Windows.Forms.Button 签名Button;
        public System.Windows.Forms.Button 取消Button;
    }
}
