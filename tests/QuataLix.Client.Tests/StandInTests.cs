/*
 * Runs the client, held in the static App of AppFixture, against the gmztad fixture and checks its
 * tray, menus, forms and files. Each test first calls gmztad.Reset, sometimes with an edit to the
 * state it serves, and then drives the client. Clicks run on the UI thread through OnUi, and Until
 * waits for the expected result to appear. The "app" collection keeps these tests from running in
 * parallel with others in that collection, because they all share the one client.
 */
using QuataLix.Client.Data;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;
using static QuataLix.Client.Tests.AppFixture;

namespace QuataLix.Client.Tests
{
    /// <summary>
    /// Each job through the pipe against the gmztad stand-in, the client run as its start runs it.
    /// </summary>
    [Collection("app")]
    public class StandInTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// xUnit makes one StandIn for this class and passes the same instance to every test in it.
        /// </summary>
        private readonly StandIn gmztad;

        public StandInTests(StandIn gmztad)
        {
            this.gmztad = gmztad;
        }

        [Fact]
        public void The_tray_goes_online_and_fills_the_network()
        {
            // These checks come straight after Reset with no Until, so they rely on the tray
            // already showing the reset state when Reset returns.
            gmztad.Reset();

            Assert.Equal(AppStatus.Online, App.notifyIcon1.Tag);
            Assert.Equal("当前用户：Alice", App.当前用户名MenuItem.Text);
            Assert.Equal("设备名称：office-pc", App.我的设备MenuItem.Text);
            Assert.Equal("设备地址：100.64.0.1", App.设备地址MenuItem.Text);
            // The expected order is the copy item, then the two group items, then the peer Bob.
            Assert.Equal(new[] { "点击复制设备IP", "我的设备", "标签设备", "Bob" }, Names(App.授权设备MenuItem.MenuItems));
            Assert.Equal(new[] { "gateway" }, Names(App.出口网关MenuItem.MenuItems));
        }

        [Fact]
        public void The_heartbeat_reply_sets_the_options_and_the_accounts()
        {
            // With both default routes advertised, the client shows this device as the exit
            // gateway.
            gmztad.Reset(state => state["Prefs"]["AdvertiseRoutes"] = new JArray("0.0.0.0/0", "::/0"));
            Assert.True(App.将本机作为出口网关MenuItem.Checked);

            // This Reset sets no routes, yet the gateway item must read unchecked, so each Reset
            // starts from the base state and not from the previous edit.
            gmztad.Reset(state =>
            {
                state["Prefs"]["ShieldsUp"] = true;
                state["Prefs"]["RouteAll"] = true;
            });
            Assert.False(App.将本机作为出口网关MenuItem.Checked);
            Assert.False(App.允许传入连接MenuItem.Checked);
            Assert.True(App.使用子网路由MenuItem.Checked);
            Assert.Equal(new[] { "alice@home.example" }, Names(App.当前用户名MenuItem.MenuItems));
        }

        [Fact]
        public void Choosing_a_gateway_and_choosing_it_again()
        {
            gmztad.Reset();
            var gateway = App.出口网关MenuItem.MenuItems["gateway"];

            // A second click on the same gateway must clear it, and the icon must go back to the
            // online one.
            OnUi(() => gateway.PerformClick());
            Until(() => gateway.Checked && App.notifyIcon1.Icon == Properties.Resources.出口网关);

            OnUi(() => gateway.PerformClick());
            Until(() => !gateway.Checked && App.notifyIcon1.Icon == Properties.Resources.在线);
        }

        [Fact]
        public void Switching_account()
        {
            gmztad.Reset();
            // Wait until exactly one other account is listed before clicking index 0.
            Until(() => App.当前用户名MenuItem.MenuItems.Count == 1);

            OnUi(() => App.当前用户名MenuItem.MenuItems[0].PerformClick());
            Until(() => App.ClientID == "nSELF2" && Names(App.当前用户名MenuItem.MenuItems).SequenceEqual(new[] { "alice@acme.example" }));
        }

        [Fact]
        public void A_deep_link_opens_the_device_and_signs_it_and_a_bad_link_shows_the_error()
        {
            gmztad.Reset();

            // The query value em carries %40, which must show as '@' in the form.
            Program.Main(new[] { "feiwang://v1/sign?nk=nodekey:abc123&tp=tlpub:def456&dn=张三的手机&os=android&em=bob%40acme.example" });
            var trust = (TrustFrom)OpenForm("飞网零信任");
            Assert.Contains("bob@acme.example", trust.设备信息Label.Text);
            Assert.Contains("设备名称：张三的手机", trust.设备信息Label.Text);
            // The click runs on the form's own thread through Invoke.
            trust.Invoke(new MethodInvoker(() => trust.签名Button.PerformClick()));
            Until(() => gmztad.Output.Contains("signed nodekey:abc123 tlpub:def456") && !trust.Visible);

            // This link carries only nk, and it must open the error box instead of the form.
            Program.Main(new[] { "feiwang://v1/sign?nk=nodekey:abc123" });
            var error = OpenForm("错误!");
            error.Invoke(new MethodInvoker(error.Close));
        }

        [Fact]
        public void A_file_goes_to_the_chosen_device()
        {
            gmztad.Reset();
            string file = Path.Combine(gmztad.Folder, "报告.txt");
            File.WriteAllText(file, "飞网");

            // A second start as its own process, as a user starts it; there the mutex is not seen.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QuataLix.Client.exe");
            // The file path is passed to the second process, which must exit within 30000 ms. The
            // window that then opens with three devices belongs to the client already running.
            Assert.True(Process.Start("mono", "\"" + exe + "\" \"" + file + "\"").WaitForExit(30000));
            Until(() => App.Visible && App.myDevice.Nodes.Count == 3);
            OnUi(() =>
            {
                App.myDevice.SelectedNode = App.myDevice.Nodes.Cast<TreeNode>().Single(n => n.Text == "laptop");
                App.发送Button.PerformClick();
            });
            // The file is expected under inbox, in the chosen device's folder, with its name
            // unchanged.
            string received = Path.Combine(gmztad.Folder, "inbox", "laptop", "报告.txt");
            Until(() => File.Exists(received) && File.ReadAllText(received) == "飞网");
            Until(() => !App.Visible);
        }

        [Fact]
        public void A_refused_prefs_edit_shows_the_error_box()
        {
            gmztad.Reset();

            // The returned task is discarded; this test only checks that the refusal opens the
            // error box.
            _ = App.SendPrefs(new Prefs_Config { ExitNodeID = "nLAPTOP", ExitNodeIDSet = true });
            var error = OpenForm("错误!");
            error.Invoke(new MethodInvoker(error.Close));
        }

        [Fact]
        public void Offering_this_device_as_a_gateway_keeps_its_other_routes()
        {
            gmztad.Reset(state => state["Prefs"]["AdvertiseRoutes"] = new JArray("192.168.1.0/24"));

            OnUi(() => App.将本机作为出口网关MenuItem.PerformClick());
            Until(() => App.将本机作为出口网关MenuItem.Checked);
            // The existing route stays first and the two default routes are added after it.
            // Unchecking removes only those two.
            Assert.Equal(new[] { "192.168.1.0/24", "0.0.0.0/0", "::/0" }, App.AdvertiseRoutes);

            OnUi(() => App.将本机作为出口网关MenuItem.PerformClick());
            Until(() => !App.将本机作为出口网关MenuItem.Checked);
            Assert.Equal(new[] { "192.168.1.0/24" }, App.AdvertiseRoutes);
        }

        [Fact]
        public void Leaving_then_connecting_again_and_again()
        {
            gmztad.Reset();

            // Again and again, as a user does; under a tray (trayer) the icon is painted while it changes.
            for (int round = 0; round < 5; round++)
            {
                OnUi(() => App.离开飞网MenuItem.PerformClick());
                Until(() => App.notifyIcon1.Tag is AppStatus.Disconnected && App.进入飞网MenuItem.Visible && !App.离开飞网MenuItem.Visible
                    && App.notifyIcon1.Icon == Properties.Resources.离线);

                OnUi(() => App.进入飞网MenuItem.PerformClick());
                Until(() => App.notifyIcon1.Tag is AppStatus.Online && App.离开飞网MenuItem.Visible && !App.进入飞网MenuItem.Visible
                    && App.notifyIcon1.Icon == Properties.Resources.在线);
            }
        }

        [Fact]
        public void Logging_in_opens_the_login_url_once()
        {
            // A stand-in xdg-open on PATH records what the browser would be asked to open.
            string bin = Path.Combine(gmztad.Folder, "bin"), opened = Path.Combine(gmztad.Folder, "opened.txt");
            Directory.CreateDirectory(bin);
            // Each call to the script adds its arguments as one line to opened.txt, so the line
            // count is the number of opens.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$@\" >> '" + opened + "'\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            // The folder is put first on PATH so that this script is found before any other
            // xdg-open.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
            gmztad.Reset(state =>
            {
                // State 2 together with LoggedOut puts the tray in Offline.
                state["State"] = 2;
                state["Prefs"]["LoggedOut"] = true;
            });
            Assert.Equal(AppStatus.Offline, App.notifyIcon1.Tag);

            OnUi(() => App.登录飞网MenuItem.PerformClick());
            Until(() => File.Exists(opened));
            OnUi(() => App.登录飞网MenuItem.PerformClick());
            // The same URL comes again on the bus before the next state does.
            gmztad.Reset(state => state["State"] = 2);

            // Assert.Single fails if the second click or the repeated URL opened the browser
            // again.
            string url = Assert.Single(File.ReadAllLines(opened));
            Assert.StartsWith("https://login.acme.example/a/", url);
        }
    }
}
