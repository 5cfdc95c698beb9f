using QuataLix.Client.Data;
using System;
using System.Windows.Forms;
using QuataLix.Client1;

namespace QuataLix.Client
{
    /// <summary>
    /// Shows the device that asks to be trusted through a deep link; 签名 asks gmztad to sign it.
    /// </summary>
    public partial class TrustFrom : Form
    {
        private readonly Verify_Deeplink_Return device;

        public TrustFrom(Verify_Deeplink_Return device)
        {
            InitializeComponent();
            this.device = device;
            设备信息Label.Text = "以下设备请求加入飞网，确认后签名：\r\n\r\n"
                + "设备名称：" + device.DeviceName + "\r\n"
                + "操作系统：" + device.OSName + "\r\n"
                + "用户邮箱：" + device.EmailAddress + "\r\n"
                + "节点密钥：" + device.NodeKey;
        }

        private async void 签名Button_Click(object sender, EventArgs e)
        {
            签名Button.Enabled = false;
            await 飞网文件传输.from1.SendJson("Sign", new TrustSingMachine { NodeKey = device.NodeKey, RotationPublic = device.TLPub });
            Close();
        }
    }
}
