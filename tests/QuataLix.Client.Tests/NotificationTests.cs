/*
 * Integration tests that drive the one shared tray app, either by feeding service notifications
 * into NamedPipeClientHelper.SplitBody or by acting as the service on the named pipe, and then
 * checking the tray icon, tooltip and menu items. Notifications are built from the NetMap fragment
 * below plus a State or Prefs part. Tests that need a real pipe switch the app's monitor off
 * through WithService and serve one connection themselves. Feeds that open a message box run on a
 * task, while the test finds the box by its title and closes it.
 */
using QuataLix.Client.Data;
using QuataLix.Client.Helper;
using System;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using static QuataLix.Client.Tests.AppFixture;

namespace QuataLix.Client.Tests
{
    /// <summary>
    /// Every class in the "app" collection shares one AppFixture, and xUnit runs the tests of one
    /// collection one at a time.
    /// </summary>
    [Collection("app")]
    public class NotificationTests
    {
        const string NetMap = @"""NetMap"": {
            ""SelfNode"": { ""StableID"": ""nSELF"", ""Name"": ""office-pc.acme.fw."", ""User"": ""1001"", ""ComputedName"": ""office-pc"",
                ""Hostinfo"": { ""Hostname"": ""OFFICE"" }, ""AllowedIPs"": [""100.64.0.1/32""] },
            ""UserProfiles"": { ""1001"": { ""DisplayName"": ""Alice"" }, ""1002"": { ""DisplayName"": ""Bob"" } },
            ""Peers"": [
                { ""StableID"": ""nLAPTOP"", ""ComputedName"": ""laptop"", ""User"": ""1001"", ""Online"": true, ""Addresses"": [""100.64.0.2/32""], ""AllowedIPs"": [""100.64.0.2/32""] },
                { ""StableID"": ""nGW"", ""ComputedName"": ""gateway"", ""User"": ""1001"", ""Online"": true, ""Addresses"": [""100.64.0.3/32""], ""AllowedIPs"": [""100.64.0.3/32"", ""::3/128"", ""0.0.0.0/0""] },
                { ""StableID"": ""nPRN"", ""ComputedName"": ""printer"", ""User"": ""1001"", ""Tags"": [""tag:printer""], ""Online"": true, ""Addresses"": [""100.64.0.4/32""], ""AllowedIPs"": [""100.64.0.4/32""] },
                { ""StableID"": ""nBOB"", ""ComputedName"": ""bob-phone"", ""User"": ""1002"", ""Online"": true, ""Addresses"": [""100.64.0.5/32""], ""AllowedIPs"": [""100.64.0.5/32""] },
                { ""StableID"": ""nOLD"", ""ComputedName"": ""old-pc"", ""User"": ""1001"", ""Online"": false, ""Addresses"": [""100.64.0.6/32""], ""AllowedIPs"": [""100.64.0.6/32""] } ] }";

        [Fact]
        public void Running_state_with_a_netmap_fills_the_tray()
        {
            // Here the feed is marshalled to the UI thread through Invoke. State 6 with a netmap
            // is expected to mark the tray as online.
            OnUi(() => Feed(new NamedPipeClientHelper(), @"{""State"": 6, " + NetMap + "}"));

            Assert.Equal(AppStatus.Online, App.notifyIcon1.Tag);
            Assert.Same(Properties.Resources.在线, App.notifyIcon1.Icon);
            Assert.True(App.离开飞网MenuItem.Visible);
            Assert.False(App.进入飞网MenuItem.Visible);
            // The network name is the label between the device name and the ".fw." suffix of
            // SelfNode.Name, so "office-pc.acme.fw." gives acme.
            Assert.Equal("当前网络：acme", App.当前网络名MenuItem.Text);
            Assert.Equal("当前用户：Alice", App.当前用户名MenuItem.Text);
            // The device name is ComputedName followed by Hostinfo.Hostname in parentheses. The
            // address is the first AllowedIPs entry without its /32.
            Assert.Equal("设备名称：office-pc(OFFICE)", App.我的设备MenuItem.Text);
            Assert.Equal("设备地址：100.64.0.1", App.设备地址MenuItem.Text);
            Assert.Equal("nSELF", App.ClientID);
            // The devices menu holds a copy item, the own-devices group and the tagged group, then
            // one submenu per other user, named by that user's display name.
            Assert.Equal(new[] { "点击复制设备IP", "我的设备", "标签设备", "Bob" }, Names(App.授权设备MenuItem.MenuItems));
            // printer is missing because it is tagged, and old-pc because it is offline.
            Assert.Equal(new[] { "laptop", "gateway" }, Names(App.授权设备MenuItem.MenuItems["我的设备"].MenuItems));
            // Each device item's Tag is the bare address with its prefix length removed.
            Assert.Equal("100.64.0.5", App.授权设备MenuItem.MenuItems["Bob"].MenuItems[0].Tag);
            Assert.Equal(new[] { "gateway" }, Names(App.出口网关MenuItem.MenuItems));
            // The gateway item's Tag joins the peer's StableID and its first AllowedIPs entry with
            // a comma.
            Assert.Equal("nGW,100.64.0.3/32", App.出口网关MenuItem.MenuItems[0].Tag);
        }

        [Fact]
        public void A_second_gateway_that_goes_offline_leaves_the_gateway_menu()
        {
            var helper = new NamedPipeClientHelper();
            // A second exit-capable peer of the other user is spliced in just before the printer
            // entry.
            string gateway2 = @"{ ""StableID"": ""nGW2"", ""ComputedName"": ""gateway2"", ""User"": ""1002"", ""Online"": true, ""Addresses"": [""100.64.0.7/32""], ""AllowedIPs"": [""100.64.0.7/32"", ""::7/128"", ""0.0.0.0/0""] }, ";
            Feed(helper, @"{""State"": 6, " + NetMap.Replace(@"{ ""StableID"": ""nPRN""", gateway2 + @"{ ""StableID"": ""nPRN""") + "}");
            Assert.Equal(new[] { "gateway", "gateway2" }, Names(App.出口网关MenuItem.MenuItems));

            // The same netmap with gateway2 offline rebuilds the gateway menu without it.
            Feed(helper, @"{""State"": 6, " + NetMap.Replace(@"{ ""StableID"": ""nPRN""", gateway2.Replace("true", "false") + @"{ ""StableID"": ""nPRN""") + "}");
            Assert.Equal(new[] { "gateway" }, Names(App.出口网关MenuItem.MenuItems));
        }

        [Fact]
        public void Another_service_version_shows_the_update_notice_and_the_mismatch_box()
        {
            // Each box waits to be read, so the notification is fed from a thread of its own.
            var fed = Task.Run(() => Feed(new NamedPipeClientHelper(), @"{""Version"": ""2.0.0"", ""Prefs"": { ""ControlURL"": ""https://login.acme.example"" }}"));
            // OpenForm polls the open forms until a visible one has this title. The notice must
            // name both the new version and the ControlURL host.
            var update = OpenForm("发现新版本");
            Assert.Contains("2.0.0", BoxText(update));
            Assert.Contains("login.acme.example", BoxText(update));
            // Close is marshalled to the box's own thread; only after that can the feeding task
            // finish.
            update.Invoke(new MethodInvoker(update.Close));
            fed.Wait();

            // A Version equal to ClientVersion must open no notice, which is why this feed can run
            // on the test thread.
            Feed(new NamedPipeClientHelper(), @"{""Version"": """ + App.ClientVersion + @""", ""Prefs"": { ""ControlURL"": ""https://login.acme.example"" }}");
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Text == "发现新版本");

            // An ErrMessage reporting a version mismatch opens an error box that lists both
            // versions, separated by CRLF.
            fed = Task.Run(() => Feed(new NamedPipeClientHelper(), @"{""Version"": ""2.0.0"", ""ErrMessage"": ""GotCommand: Version mismatch""}"));
            var mismatch = OpenForm("错误");
            Assert.Contains("客户端版本:" + App.ClientVersion + "\r\n服务端版本:2.0.0", BoxText(mismatch));
            mismatch.Invoke(new MethodInvoker(mismatch.Close));
            fed.Wait();
        }

        /// <summary>
        /// Runs test against a gmztad pipe of the test's own; the monitor stays off meanwhile,
        /// unless the client itself starts it again.
        /// </summary>
        static void WithService(Action<NamedPipeServerStream, Task> test)
        {
            // A null cancellationTokenSource means the monitor is off. The sleep gives the stopped
            // monitor time before the test claims the pipe name.
            App.StopThread();
            Thread.Sleep(700);
            try
            {
                // One instance only, and asynchronous, so the connection can be awaited while the
                // test body starts the client.
                using (var server = new NamedPipeServerStream("ProtectedPrefix\\Administrators\\Pellerel\\gmztad", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    // The connection task is passed on unawaited, so the test can trigger the
                    // client's connect first and wait afterwards.
                    test(server, server.WaitForConnectionAsync());
                }
            }
            finally
            {
                // The monitor is started only if it is still off, so one the client restarted
                // during the test is left running.
                if (App.cancellationTokenSource == null)
                {
                    App.StartThread();
                }
            }
        }

        [Fact]
        public void Waiting_stopped_and_logged_out_states_set_the_tray()
        {
            // State 2 applies only on a connected pipe.
            WithService((server, accepted) =>
            {
                var helper = new NamedPipeClientHelper();
                helper.BuildSend();
                // Waiting for the accepted connection means the helper counts as connected before
                // any state is fed.
                accepted.Wait();

                // State 3 keeps the tray online but shows the approval item and disables the
                // device and gateway menus.
                Feed(helper, @"{""State"": 3}");
                Assert.Equal(AppStatus.Online, App.notifyIcon1.Tag);
                Assert.Equal("待批准设备", App.notifyIcon1.Text);
                Assert.True(App.待批准入网MenuItem.Visible);
                Assert.False(App.授权设备MenuItem.Enabled);
                Assert.False(App.出口网关MenuItem.Enabled);

                Feed(helper, @"{""State"": 4}");
                Assert.Equal(AppStatus.Disconnected, App.notifyIcon1.Tag);
                Assert.Equal("点击连接飞网", App.notifyIcon1.Text);
                Assert.True(App.进入飞网MenuItem.Visible);
                Assert.False(App.离开飞网MenuItem.Visible);

                // State 2 on a connected helper logs out. It hides the network and approval items
                // and sets firstLog, so the next login is treated as a first one.
                Feed(helper, @"{""State"": 2}");
                Assert.Equal(AppStatus.Offline, App.notifyIcon1.Tag);
                Assert.Same(Properties.Resources.离线, App.notifyIcon1.Icon);
                Assert.Equal("双击登录飞网", App.notifyIcon1.Text);
                Assert.False(App.当前网络名MenuItem.Visible);
                Assert.False(App.待批准入网MenuItem.Visible);
                Assert.True(App.firstLog);
                helper.Dispose();
            });
        }

        [Fact]
        public void A_reply_over_two_reads_with_no_CRLF_after_it_is_read_whole()
        {
            WithService((server, accepted) =>
            {
                // SendMethod writes the Login request and returns a task that completes once the
                // reply has been handled.
                var sent = App.SendMethod(App.MessageList["Login"]);
                accepted.Wait();
                byte[] body = Encoding.UTF8.GetBytes(@"{""Error"": ""登录被拒绝""}");
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 500 Internal Server Error\r\nContent-Length: " + body.Length + "\r\n\r\n");
                server.Write(head, 0, head.Length);
                // `{"Error": "` is 11 bytes, so the first 12 bytes end inside the first three-byte
                // character. The client must join the two reads by Content-Length, since no CRLF
                // follows the body.
                server.Write(body, 0, 12);
                server.Flush();
                Thread.Sleep(300);
                server.Write(body, 12, body.Length - 12);

                // The Error field of a failed reply appears as the text of this box.
                var error = OpenForm("错误!");
                Assert.Equal("登录被拒绝", BoxText(error));
                error.Invoke(new MethodInvoker(error.Close));
                Assert.True(sent.Wait(5000));
            });
        }

        [Fact]
        public void A_watch_that_ends_or_falls_silent_lets_the_monitor_try_again()
        {
            WithService((server, accepted) =>
            {
                // Build blocks while it reads the watch, so it runs on its own task.
                Task.Run(() => new NamedPipeClientHelper().Build());
                accepted.Wait();
                var request = new StringBuilder();
                // The request is read byte by byte up to its blank line, so the whole head is
                // taken before the reply starts.
                while (!request.ToString().EndsWith("\r\n\r\n"))
                {
                    request.Append((char)server.ReadByte());
                }
                // The service closes the watch after its head.
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n");
                server.Write(head, 0, head.Length);
                server.Disconnect();
                // Ending the watch with no chunks must bring the monitor back within 5 seconds.
                Until(() => App.cancellationTokenSource != null, 5);
            });
            WithService((server, accepted) =>
            {
                Task.Run(() => new NamedPipeClientHelper().Build());
                accepted.Wait();
                // The service takes the watch request and then says nothing.
                var closed = Task.Run(() =>
                {
                    // Read returns 0 only once the client closes its end, so this loop ends when
                    // the client gives up on the silent watch.
                    while (server.Read(new byte[4096], 0, 4096) > 0)
                    {
                    }
                });
                Assert.True(closed.Wait(8000), "the silent watch was left open");
                Until(() => App.cancellationTokenSource != null);
            });
        }

        [Fact]
        public void Prefs_in_a_notification_set_the_options_and_the_gateway()
        {
            var helper = new NamedPipeClientHelper();
            // The netmap comes first so that the gateway item named by ExitNodeID exists.
            Feed(helper, @"{""State"": 6, " + NetMap + "}");
            Feed(helper, @"{""Prefs"": { ""ShieldsUp"": true, ""CorpDNS"": true, ""RouteAll"": true, ""ExitNodeAllowLANAccess"": true,
                ""ForceDaemon"": true, ""AdvertiseRoutes"": [""0.0.0.0/0"", ""::/0""], ""ExitNodeID"": ""nGW"" }}");

            // ShieldsUp true unchecks the allow-incoming item. AdvertiseRoutes with both default
            // routes checks the item for using this machine as a gateway.
            Assert.False(App.允许传入连接MenuItem.Checked);
            Assert.True(App.使用UniDNS设置MenuItem.Checked);
            Assert.True(App.使用子网路由MenuItem.Checked);
            Assert.True(App.允许通过出口网关访问本地网络MenuItem.Checked);
            Assert.True(App.无人值守MenuItem.Checked);
            Assert.True(App.将本机作为出口网关MenuItem.Checked);
            Assert.True(App.出口网关MenuItem.MenuItems["gateway"].Checked);
            // An ExitNodeID that matches a gateway checks that item and switches the tray to the
            // gateway icon.
            Assert.Same(Properties.Resources.出口网关, App.notifyIcon1.Icon);

            // An empty ExitNodeID clears the gateway check and returns the icon to the online one.
            Feed(helper, @"{""Prefs"": { ""ShieldsUp"": false, ""ExitNodeID"": """" }}");
            Assert.True(App.允许传入连接MenuItem.Checked);
            Assert.False(App.出口网关MenuItem.MenuItems["gateway"].Checked);
            Assert.Same(Properties.Resources.在线, App.notifyIcon1.Icon);
        }

        [Fact]
        public void SplitBody_joins_a_chunk_over_reads_and_takes_several_in_one()
        {
            var helper = new NamedPipeClientHelper();
            // Two chunks in one read are applied in order: state 3 shows the approval item, and
            // state 4 leaves the tray disconnected.
            Feed(helper, @"{""State"": 3}", @"{""State"": 4}");
            Assert.True(App.待批准入网MenuItem.Visible);
            Assert.Equal(AppStatus.Disconnected, App.notifyIcon1.Tag);

            // The text is ASCII, so its character count equals its byte count. The padding pushes
            // the chunk past 300 bytes so that it spans all three reads below.
            string json = @"{""State"": 6, ""Padding"": """ + new string('x', 300) + @"""}";
            byte[] all = Encoding.UTF8.GetBytes(json.Length.ToString("x") + "\r\n" + json + "\r\n");
            int length = 0;
            string buffer = "";
            foreach (var (start, count) in new[] { (0, 100), (100, 100), (200, all.Length - 200) })
            {
                // The state stays disconnected until the last piece arrives, because a chunk is
                // applied only once it is complete.
                Assert.Equal(AppStatus.Disconnected, App.notifyIcon1.Tag);
                // length and buffer carry the unfinished chunk from one call to the next, and the
                // return value becomes the next buffer.
                buffer = helper.SplitBody(all.AsSpan(start, count), ref length, ref buffer);
            }
            // After the final piece nothing is pending: buffer is null and length is zero.
            Assert.Null(buffer);
            Assert.Equal(0, length);
            Assert.Equal(AppStatus.Online, App.notifyIcon1.Tag);

            // Reads that end inside a length line, inside a character and inside a chunk's CRLF.
            json = @"{""State"": 6, " + NetMap.Replace("office-pc.acme.fw.", "office-pc.总部.fw.") + "}";
            // With non-ASCII text the length line must be the byte count. The trailing "0\r\n\r\n"
            // is the terminating chunk.
            all = Encoding.UTF8.GetBytes(Encoding.UTF8.GetByteCount(json).ToString("x") + "\r\n" + json + "\r\n" + "0\r\n\r\n");
            // character points one past the first byte of the multi-byte character. crlf is
            // all.Length minus 6, which splits the data chunk's CRLF between its CR and LF, since
            // the final five bytes are the terminator.
            int character = Array.IndexOf(all, Encoding.UTF8.GetBytes("总")[0]) + 1, crlf = all.Length - 6;
            foreach (var (start, end) in new[] { (0, 1), (1, character), (character, crlf), (crlf, all.Length) })
            {
                buffer = helper.SplitBody(all.AsSpan(start, end - start), ref length, ref buffer);
            }
            // The network name survives being split across reads in the middle of a character.
            Assert.Equal("当前网络：总部", App.当前网络名MenuItem.Text);
            Assert.Null(buffer);
        }
    }
}
