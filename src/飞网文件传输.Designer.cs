namespace QuataLix.Client1
{
    partial class 飞网文件传输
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
            this.components = new System.ComponentModel.Container();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.登录飞网MenuItem = new System.Windows.Forms.MenuItem();
            this.待批准入网MenuItem = new System.Windows.Forms.MenuItem();
            this.当前网络名MenuItem = new System.Windows.Forms.MenuItem();
            this.当前用户名MenuItem = new System.Windows.Forms.MenuItem();
            this.我的设备MenuItem = new System.Windows.Forms.MenuItem();
            this.设备地址MenuItem = new System.Windows.Forms.MenuItem();
            this.授权设备MenuItem = new System.Windows.Forms.MenuItem();
            this.无在线授权设备MenuItem = new System.Windows.Forms.MenuItem();
            this.代理模式MenuItem = new System.Windows.Forms.MenuItem();
            this.出口网关MenuItem = new System.Windows.Forms.MenuItem();
            this.分隔线1MenuItem = new System.Windows.Forms.MenuItem();
            this.功能选项MenuItem = new System.Windows.Forms.MenuItem();
            this.允许传入连接MenuItem = new System.Windows.Forms.MenuItem();
            this.使用UniDNS设置MenuItem = new System.Windows.Forms.MenuItem();
            this.使用子网路由MenuItem = new System.Windows.Forms.MenuItem();
            this.允许通过出口网关访问本地网络MenuItem = new System.Windows.Forms.MenuItem();
            this.无人值守MenuItem = new System.Windows.Forms.MenuItem();
            this.将本机作为出口网关MenuItem = new System.Windows.Forms.MenuItem();
            this.进入飞网MenuItem = new System.Windows.Forms.MenuItem();
            this.离开飞网MenuItem = new System.Windows.Forms.MenuItem();
            this.分隔线2MenuItem = new System.Windows.Forms.MenuItem();
            this.退出MenuItem = new System.Windows.Forms.MenuItem();
            this.文件Label = new System.Windows.Forms.Label();
            this.myDevice = new System.Windows.Forms.TreeView();
            this.按钮Panel = new System.Windows.Forms.FlowLayoutPanel();
            this.发送Button = new System.Windows.Forms.Button();
            this.按钮Panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenu = this.contextMenu1;
            this.notifyIcon1.Icon = QuataLix.Client.Properties.Resources.离线;
            this.notifyIcon1.Text = "飞网";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
            this.notifyIcon1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseClick);
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.登录飞网MenuItem,
            this.待批准入网MenuItem,
            this.当前网络名MenuItem,
            this.当前用户名MenuItem,
            this.我的设备MenuItem,
            this.设备地址MenuItem,
            this.授权设备MenuItem,
            this.代理模式MenuItem,
            this.分隔线1MenuItem,
            this.功能选项MenuItem,
            this.进入飞网MenuItem,
            this.离开飞网MenuItem,
            this.分隔线2MenuItem,
            this.退出MenuItem});
            // 
            // 登录飞网MenuItem
            // 
            this.登录飞网MenuItem.Enabled = false;
            this.登录飞网MenuItem.Index = 0;
            this.登录飞网MenuItem.Text = "登录飞网";
            this.登录飞网MenuItem.Click += new System.EventHandler(this.登录飞网MenuItem_Click);
            // 
            // 待批准入网MenuItem
            // 
            this.待批准入网MenuItem.Enabled = false;
            this.待批准入网MenuItem.Index = 1;
            this.待批准入网MenuItem.Text = "待批准入网";
            this.待批准入网MenuItem.Visible = false;
            // 
            // 当前网络名MenuItem
            // 
            this.当前网络名MenuItem.Index = 2;
            this.当前网络名MenuItem.Text = "当前网络：";
            // 
            // 当前用户名MenuItem
            // 
            this.当前用户名MenuItem.Index = 3;
            this.当前用户名MenuItem.Text = "当前用户：";
            // 
            // 我的设备MenuItem
            // 
            this.我的设备MenuItem.Index = 4;
            this.我的设备MenuItem.Text = "设备名称：";
            // 
            // 设备地址MenuItem
            // 
            this.设备地址MenuItem.Index = 5;
            this.设备地址MenuItem.Text = "设备地址：";
            // 
            // 授权设备MenuItem
            // 
            this.授权设备MenuItem.Enabled = false;
            this.授权设备MenuItem.Index = 6;
            this.授权设备MenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.无在线授权设备MenuItem});
            this.授权设备MenuItem.Text = "授权设备";
            // 
            // 无在线授权设备MenuItem
            // 
            this.无在线授权设备MenuItem.Enabled = false;
            this.无在线授权设备MenuItem.Index = 0;
            this.无在线授权设备MenuItem.Tag = "1";
            this.无在线授权设备MenuItem.Text = "无在线授权设备";
            // 
            // 代理模式MenuItem
            // 
            this.代理模式MenuItem.Enabled = false;
            this.代理模式MenuItem.Index = 7;
            this.代理模式MenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.出口网关MenuItem});
            this.代理模式MenuItem.Text = "代理模式";
            // 
            // 出口网关MenuItem
            // 
            this.出口网关MenuItem.Enabled = false;
            this.出口网关MenuItem.Index = 0;
            this.出口网关MenuItem.Text = "出口网关";
            // 
            // 分隔线1MenuItem
            // 
            this.分隔线1MenuItem.Index = 8;
            this.分隔线1MenuItem.Text = "-";
            // 
            // 功能选项MenuItem
            // 
            this.功能选项MenuItem.Enabled = false;
            this.功能选项MenuItem.Index = 9;
            this.功能选项MenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.允许传入连接MenuItem,
            this.使用UniDNS设置MenuItem,
            this.使用子网路由MenuItem,
            this.允许通过出口网关访问本地网络MenuItem,
            this.无人值守MenuItem,
            this.将本机作为出口网关MenuItem});
            this.功能选项MenuItem.Text = "功能选项";
            // 
            // 允许传入连接MenuItem
            // 
            this.允许传入连接MenuItem.Index = 0;
            this.允许传入连接MenuItem.Text = "允许传入连接";
            this.允许传入连接MenuItem.Click += new System.EventHandler(this.允许传入连接MenuItem_Click);
            // 
            // 使用UniDNS设置MenuItem
            // 
            this.使用UniDNS设置MenuItem.Index = 1;
            this.使用UniDNS设置MenuItem.Text = "使用UniDNS设置";
            this.使用UniDNS设置MenuItem.Click += new System.EventHandler(this.使用UniDNS设置MenuItem_Click);
            // 
            // 使用子网路由MenuItem
            // 
            this.使用子网路由MenuItem.Index = 2;
            this.使用子网路由MenuItem.Text = "使用子网路由";
            this.使用子网路由MenuItem.Click += new System.EventHandler(this.使用子网路由MenuItem_Click);
            // 
            // 允许通过出口网关访问本地网络MenuItem
            // 
            this.允许通过出口网关访问本地网络MenuItem.Index = 3;
            this.允许通过出口网关访问本地网络MenuItem.Text = "允许通过出口网关访问本地网络";
            this.允许通过出口网关访问本地网络MenuItem.Click += new System.EventHandler(this.允许通过出口网关访问本地网络MenuItem_Click);
            // 
            // 无人值守MenuItem
            // 
            this.无人值守MenuItem.Index = 4;
            this.无人值守MenuItem.Text = "无人值守";
            this.无人值守MenuItem.Click += new System.EventHandler(this.无人值守MenuItem_Click);
            // 
            // 将本机作为出口网关MenuItem
            // 
            this.将本机作为出口网关MenuItem.Index = 5;
            this.将本机作为出口网关MenuItem.Text = "将本机作为出口网关";
            this.将本机作为出口网关MenuItem.Click += new System.EventHandler(this.将本机作为出口网关MenuItem_Click);
            // 
            // 进入飞网MenuItem
            // 
            this.进入飞网MenuItem.Index = 10;
            this.进入飞网MenuItem.Text = "进入飞网";
            this.进入飞网MenuItem.Click += new System.EventHandler(this.进入飞网MenuItem_Click);
            this.进入飞网MenuItem.Visible = false;
            // 
            // 离开飞网MenuItem
            // 
            this.离开飞网MenuItem.Index = 11;
            this.离开飞网MenuItem.Text = "离开飞网";
            this.离开飞网MenuItem.Click += new System.EventHandler(this.离开飞网MenuItem_Click);
            this.离开飞网MenuItem.Visible = false;
            // 
            // 分隔线2MenuItem
            // 
            this.分隔线2MenuItem.Index = 12;
            this.分隔线2MenuItem.Text = "-";
            // 
            // 退出MenuItem
            // 
            this.退出MenuItem.Index = 13;
            this.退出MenuItem.Text = "退出";
            this.退出MenuItem.Click += new System.EventHandler(this.退出MenuItem_Click);
            // 
            // 文件Label
            // 
            this.文件Label.AutoEllipsis = true;
            this.文件Label.Dock = System.Windows.Forms.DockStyle.Top;
            this.文件Label.Name = "文件Label";
            this.文件Label.Padding = new System.Windows.Forms.Padding(6);
            this.文件Label.Size = new System.Drawing.Size(360, 30);
            this.文件Label.TabIndex = 0;
            this.文件Label.Text = "发送文件：";
            // 
            // myDevice
            // 
            this.myDevice.Dock = System.Windows.Forms.DockStyle.Fill;
            this.myDevice.HideSelection = false;
            this.myDevice.Name = "myDevice";
            this.myDevice.TabIndex = 1;
            // 
            // 按钮Panel
            // 
            this.按钮Panel.AutoSize = true;
            this.按钮Panel.Controls.Add(this.发送Button);
            this.按钮Panel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.按钮Panel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.按钮Panel.Name = "按钮Panel";
            this.按钮Panel.Padding = new System.Windows.Forms.Padding(6);
            this.按钮Panel.TabIndex = 2;
            // 
            // 发送Button
            // 
            this.发送Button.AutoSize = true;
            this.发送Button.Name = "发送Button";
            this.发送Button.TabIndex = 0;
            this.发送Button.Text = "发送";
            this.发送Button.UseVisualStyleBackColor = true;
            this.发送Button.Click += new System.EventHandler(this.发送Button_Click);
            // 
            // 飞网文件传输
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(360, 300);
            this.Controls.Add(this.myDevice);
            this.Controls.Add(this.文件Label);
            this.Controls.Add(this.按钮Panel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "飞网文件传输";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "飞网文件传输";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.飞网文件传输_FormClosing);
            this.按钮Panel.ResumeLayout(false);
            this.按钮Panel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenu contextMenu1;
        public System.Windows.Forms.MenuItem 登录飞网MenuItem;
        public System.Windows.Forms.MenuItem 待批准入网MenuItem;
        public System.Windows.Forms.MenuItem 当前网络名MenuItem;
        public System.Windows.Forms.MenuItem 当前用户名MenuItem;
        public System.Windows.Forms.MenuItem 我的设备MenuItem;
        public System.Windows.Forms.MenuItem 设备地址MenuItem;
        public System.Windows.Forms.MenuItem 授权设备MenuItem;
        public System.Windows.Forms.MenuItem 无在线授权设备MenuItem;
        public System.Windows.Forms.MenuItem 代理模式MenuItem;
        public System.Windows.Forms.MenuItem 出口网关MenuItem;
        private System.Windows.Forms.MenuItem 分隔线1MenuItem;
        public System.Windows.Forms.MenuItem 功能选项MenuItem;
        public System.Windows.Forms.MenuItem 允许传入连接MenuItem;
        public System.Windows.Forms.MenuItem 使用UniDNS设置MenuItem;
        public System.Windows.Forms.MenuItem 使用子网路由MenuItem;
        public System.Windows.Forms.MenuItem 允许通过出口网关访问本地网络MenuItem;
        public System.Windows.Forms.MenuItem 无人值守MenuItem;
        public System.Windows.Forms.MenuItem 将本机作为出口网关MenuItem;
        public System.Windows.Forms.MenuItem 进入飞网MenuItem;
        public System.Windows.Forms.MenuItem 离开飞网MenuItem;
        private System.Windows.Forms.MenuItem 分隔线2MenuItem;
        public System.Windows.Forms.MenuItem 退出MenuItem;
        private System.Windows.Forms.Label 文件Label;
        public System.Windows.Forms.TreeView myDevice;
        private System.Windows.Forms.FlowLayoutPanel 按钮Panel;
        public System.Windows.Forms.Button 发送Button;
    }
}
