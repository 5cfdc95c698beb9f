using Newtonsoft.Json;
using QuataLix.Client.Data;
using QuataLix.Client.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace QuataLix.Client1
{
    /// <summary>
    /// The tray client: the tray icon with its menu, the monitor of the gmztad pipe, and the
    /// window that sends a file to a device. The window stays hidden until a file is to be sent.
    /// </summary>
    public partial class 飞网文件传输 : Form
    {
        public static 飞网文件传输 from1;

        /// <summary>
        /// The request heads sent to gmztad (shared/protocol.md). A head that takes a body ends
        /// with Transfer-Encoding: chunked and its blank line, and the caller appends the chunks.
        /// </summary>
        public Dictionary<string, string> MessageList = new Dictionary<string, string>();

        public CancellationTokenSource cancellationTokenSource;
        public Task taskMonitorMessage;
        public bool firstLog = true;
        public string ClientID;
        public string ClientVersion = Application.ProductVersion;
        /// <summary>
        /// The routes this device advertises, from the service's last prefs.
        /// </summary>
        public string[] AdvertiseRoutes;

        private System.Threading.Timer loginUrlTimer;
        private string filePath;

        public 飞网文件传输()
        {
            InitializeComponent();
            from1 = this;
            notifyIcon1.Tag = AppStatus.Offline;
            MenuConfig(false);

            const string host = "Host: gmztad\r\n";
            const string chunked = host + "Content-Type: application/json\r\nTransfer-Encoding: chunked\r\n\r\n";
            MessageList["LoadMessage"] = "GET /v0/watch HTTP/1.1\r\n";
            MessageList["LoadMessageChunked"] = host + "\r\n";
            MessageList["ClientStatus"] = "PATCH /v0/prefs HTTP/1.1\r\n" + chunked;
            MessageList["Verify_Deeplink"] = "POST /v0/verify-deeplink HTTP/1.1\r\n" + chunked;
            MessageList["Sign"] = "POST /v0/sign HTTP/1.1\r\n" + chunked;
            MessageList["Profiles"] = "GET /v0/profiles/ HTTP/1.1\r\n" + host + "\r\n";
            MessageList["SwitchProfile"] = "POST /v0/profiles/{0} HTTP/1.1\r\n" + host + "Content-Length: 0\r\n\r\n";
            MessageList["FileTargets"] = "GET /v0/file-targets HTTP/1.1\r\n" + host + "\r\n";
            MessageList["Login"] = "POST /v0/login-interactive HTTP/1.1\r\n" + host + "Content-Length: 0\r\n\r\n";

            // The helpers Invoke on this form from other threads, so its handle exists from the start.
            CreateHandle();
        }

        #region 监控
        /// <summary>
        /// Tries the gmztad pipe every few seconds. Build stops this loop once the bus watch runs,
        /// and ReadMessage starts it again when the watch ends.
        /// </summary>
        public void StartThread()
        {
            var source = new CancellationTokenSource();
            cancellationTokenSource = source;
            Task.Run(async () =>
            {
                while (!source.IsCancellationRequested)
                {
                    try
                    {
                        await Task.Delay(2000, source.Token);
                        new NamedPipeClientHelper().Build();
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        public void StopThread()
        {
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = null;
        }
        #endregion

        #region 请求
        /// <summary>
        /// Sends one request on a new connection and handles its reply. The prefs heartbeat is
        /// followed by the account list, which keeps the accounts in step.
        /// </summary>
        public async Task SendMethod(string message)
        {
            var helper = new NamedPipeClientHelper();
            try
            {
                helper.BuildSend();
                await helper.SendMessage(message);
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                helper.Dispose();
            }
            if (message.StartsWith(MessageList["ClientStatus"]))
            {
                await SendMethod(MessageList["Profiles"]);
            }
        }

        /// <summary>
        /// Sends body as the one chunk of the request whose head is MessageList[key].
        /// </summary>
        public Task SendJson(string key, object body)
        {
            string json = JsonConvert.SerializeObject(body);
            return SendMethod(MessageList[key] + Convert.ToString(System.Text.Encoding.UTF8.GetByteCount(json), 16) + "\r\n" + json + "\r\n0\r\n\r\n");
        }

        /// <summary>
        /// A prefs edit, sent as the heartbeat is: only the members whose Set flag is true apply.
        /// </summary>
        public Task SendPrefs(Prefs_Config prefs)
        {
            return SendJson("ClientStatus", prefs);
        }
        #endregion

        #region 菜单
        /// <summary>
        /// Shows (true) or hides (false) the items that describe the joined network.
        /// </summary>
        public void MenuConfig(bool show)
        {
            当前网络名MenuItem.Visible = show;
            当前用户名MenuItem.Visible = show;
            我的设备MenuItem.Visible = show;
            设备地址MenuItem.Visible = show;
            授权设备MenuItem.Visible = show;
            代理模式MenuItem.Visible = show;
        }

        /// <summary>
        /// Remembers the login URL that was opened; after a minute it is forgotten, so the same
        /// URL can open again.
        /// </summary>
        public void StoreUrlWithTimeout(string url)
        {
            loginUrlTimer?.Dispose();
            登录飞网MenuItem.Tag = url;
            loginUrlTimer = new System.Threading.Timer(_ => ClearStoredUrlAndTimer(), null, 60000, Timeout.Infinite);
        }

        public void ClearStoredUrlAndTimer()
        {
            loginUrlTimer?.Dispose();
            loginUrlTimer = null;
            登录飞网MenuItem.Tag = null;
        }

        public void LoadUpdateCheck(string version, string host)
        {
            if (version != ClientVersion)
            {
                MessageBox.Show("飞网服务版本为 " + version + "，请从 " + host + " 下载新版客户端。", "发现新版本");
            }
        }

        /// <summary>
        /// A gateway item's Tag is "StableID,address": choosing it sets that exit gateway, and
        /// choosing the checked one clears it.
        /// </summary>
        public async void ExitNode_ClickAsync(object sender, EventArgs e)
        {
            var item = (MenuItem)sender;
            await SendPrefs(new Prefs_Config
            {
                ExitNodeID = item.Checked ? "" : item.Tag.ToString().Split(',')[0],
                ExitNodeIDSet = true,
            });
        }

        public void Device_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(((MenuItem)sender).Tag.ToString());
        }

        public async void ChangeMenuItemEvent(object sender, EventArgs e)
        {
            await SendMethod(string.Format(MessageList["SwitchProfile"], ((MenuItem)sender).Tag));
        }

        private async void 允许传入连接MenuItem_Click(object sender, EventArgs e)
        {
            await SendPrefs(new Prefs_Config { ShieldsUp = 允许传入连接MenuItem.Checked, ShieldsUpSet = true });
        }

        private async void 使用UniDNS设置MenuItem_Click(object sender, EventArgs e)
        {
            await SendPrefs(new Prefs_Config { CorpDNS = !使用UniDNS设置MenuItem.Checked, CorpDNSSet = true });
        }

        private async void 使用子网路由MenuItem_Click(object sender, EventArgs e)
        {
            await SendPrefs(new Prefs_Config { RouteAll = !使用子网路由MenuItem.Checked, RouteAllSet = true });
        }

        private async void 允许通过出口网关访问本地网络MenuItem_Click(object sender, EventArgs e)
        {
            await SendPrefs(new Prefs_Config { ExitNodeAllowLANAccess = !允许通过出口网关访问本地网络MenuItem.Checked, ExitNodeAllowLANAccessSet = true });
        }

        private async void 无人值守MenuItem_Click(object sender, EventArgs e)
        {
            await SendPrefs(new Prefs_Config { ForceDaemon = !无人值守MenuItem.Checked, ForceDaemonSet = true });
        }

        private async void 将本机作为出口网关MenuItem_Click(object sender, EventArgs e)
        {
            string[] exitRoutes = { "0.0.0.0/0", "::/0" };
            var routes = (AdvertiseRoutes ?? new string[0]).Except(exitRoutes);
            await SendPrefs(new Prefs_Config
            {
                AdvertiseRoutes = (将本机作为出口网关MenuItem.Checked ? routes : routes.Concat(exitRoutes)).ToArray(),
                AdvertiseRoutesSet = true,
            });
        }

        private async void 进入飞网MenuItem_Click(object sender, EventArgs e)
        {
            await SendPrefs(new Prefs_Config { WantRunning = true, WantRunningSet = true });
        }

        private async void 离开飞网MenuItem_Click(object sender, EventArgs e)
        {
            await SendPrefs(new Prefs_Config { WantRunning = false, WantRunningSet = true });
        }

        private async void 登录飞网MenuItem_Click(object sender, EventArgs e)
        {
            await SendMethod(MessageList["Login"]);
        }

        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && notifyIcon1.Tag is AppStatus.Disconnected)
            {
                进入飞网MenuItem_Click(sender, e);
            }
        }

        private void notifyIcon1_DoubleClick(object sender, EventArgs e)
        {
            if (notifyIcon1.Tag is AppStatus.Offline)
            {
                登录飞网MenuItem_Click(sender, e);
            }
        }

        private void 退出MenuItem_Click(object sender, EventArgs e)
        {
            notifyIcon1.Visible = false;
            notifyIcon1.Dispose();
            Application.Exit();
        }
        #endregion

        #region 文件传输
        public void AddDeviceToNodes(string name, string peerAPIURL)
        {
            Invoke(new Action(() => myDevice.Nodes.Add(new TreeNode(name) { Tag = peerAPIURL })));
        }

        /// <summary>
        /// Shows the window for the file at path and asks gmztad for the devices it can go to.
        /// </summary>
        public Task ListFileAsync(string path)
        {
            if (InvokeRequired)
            {
                return (Task)Invoke(new Func<Task>(() => ListFileAsync(path)));
            }
            filePath = path;
            文件Label.Text = "发送文件：" + Path.GetFileName(path);
            myDevice.Nodes.Clear();
            Show();
            Activate();
            return SendMethod(MessageList["FileTargets"]);
        }

        private async void 发送Button_Click(object sender, EventArgs e)
        {
            TreeNode device = myDevice.SelectedNode;
            if (device == null || filePath == null)
            {
                return;
            }
            string name = Path.GetFileName(filePath);
            try
            {
                using (var client = new WebClient())
                {
                    await client.UploadDataTaskAsync(device.Tag + "/v0/put/" + Uri.EscapeDataString(name), "PUT", File.ReadAllBytes(filePath));
                }
                notifyIcon1.ShowBalloonTip(1000, "文件发送成功", name + " 已发送到 " + device.Text, ToolTipIcon.None);
                Hide();
            }
            catch (Exception ex)
            {
                notifyIcon1.ShowBalloonTip(1000, "文件发送失败", ex.Message, ToolTipIcon.None);
            }
        }

        private void 飞网文件传输_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
        #endregion
    }
}
