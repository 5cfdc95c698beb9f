/*
 * Talks to a local service over one named pipe: it writes request text, parses the HTTP-style
 * replies, and shows the results in the tray icon and menus of the form reached through t.from1.
 * Build connects, sends the LoadMessage and LoadMessageChunked messages and starts ReadMessage on
 * a task; ReadMessage passes each body part to SplitBody, which hands every complete chunk to
 * resolving_Info on the UI thread. BuildSend only connects, and SendMessage writes one request and
 * then runs ReadSendMessage to parse its reply. Both readers share the pipe and the isSplitMessage
 * flag, and each resets the flag when it starts. Replies arrive in reads of up to 65535 bytes, so
 * a chunk split across reads is carried between SplitBody calls as Latin1 text and decoded as
 * UTF-8 only once it is whole.
 */
using QuataLix.Client.Data;
using HttpOverStream.NamedPipe_Main.Helper;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using t = QuataLix.Client1.飞网文件传输;

namespace QuataLix.Client.Helper
{
    /// <summary>
    /// One instance owns one pipe for its whole life. Dispose ends that pipe, and nothing here
    /// creates a new stream, so reconnecting needs a new instance.
    /// </summary>
    public class NamedPipeClientHelper
    {
        /// <summary>
        /// Created unconnected in the constructor, on the local machine under the name PipHelpName.
        /// Build or BuildSend must connect it before any read or write, and every method here uses
        /// this same stream.
        /// </summary>
        private NamedPipeClientStream pipe;
        //帮助服务
        private string PipHelpName = "ProtectedPrefix\\Administrators\\Pellerel\\gmztad";

        //客户端端服务
        private string SendPipClientName = "O:BAG:BAD:PAI(A;OICI;GWGR;;;BU)(A;OICI;GWGR;;;SY)";


        /// <summary>
        /// True while a chunked reply is still arriving. It is the condition of both readers'
        /// do-while loops, so a reply that is not chunked is read only once. Both readers reset it
        /// on entry, and it turns false when a read ends with the final-chunk marker.
        /// </summary>
        private bool isSplitMessage;
        // One char a byte, so the part of a chunk that one read holds is kept as its bytes.
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        /// <summary>
        /// Makes resolving_Info run the update check once. It turns false after the first message
        /// that carries both a Version and a Prefs.ControlURL, and nothing here sets it back.
        /// </summary>
        private bool updateCheck = true;
        /// <summary>
        /// StableID of the exit node the service reports in use, or "" when there is none. It is
        /// matched against exit-node menu Tags of the form "StableID,address" to mark those items
        /// checked, and LoadDeviceList reads it when it creates a new item.
        /// </summary>
        public string usingExitNode = "";

        /// <summary>
        /// Only builds the stream, with impersonation level Impersonation; no connection is made
        /// until Build or BuildSend is called.
        /// </summary>
        public NamedPipeClientHelper()
        {
            pipe = new NamedPipeClientStream(".", PipHelpName, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Impersonation);
        }
        /// <summary>
        /// Connects and starts monitoring. The LoadMessage write decides the rest: only when it
        /// succeeds does this stop the form's thread, send the chunked request, reset the tray to
        /// offline and start a new ReadMessage task. The pipe is returned in either case.
        /// </summary>
        public NamedPipeClientStream Build()
        {
            // Waits at most 500 ms. If the service is not listening, Connect throws a
            // TimeoutException to the caller and nothing below runs.
            pipe.Connect(500);
            // .Result blocks until the write ends. SendMonitorMessage catches its own errors, so a
            // failed write gives false here rather than an exception.
            if (SendMonitorMessage(t.from1.MessageList["LoadMessage"]).Result)
            {
                // ReadMessage's finally later calls StartThread, but only if
                // cancellationTokenSource is null at that moment.
                t.from1.StopThread();
                //读取
                _ = SendMonitorMessage(t.from1.MessageList["LoadMessageChunked"]).Result;
                // The tray and its menus belong to the UI thread, so readers hand their changes to it.
                t.from1.Invoke(new MethodInvoker(delegate () {
                // Offline is the starting tray state; resolving_Info changes it when a later
                // message carries a State value it handles.
                t.from1.登录飞网MenuItem.Enabled = true;
                t.from1.功能选项MenuItem.Enabled = true;
                t.from1.代理模式MenuItem.Enabled = true;
                t.from1.notifyIcon1.Icon = Client.Properties.Resources.离线;
                t.from1.notifyIcon1.Text = "双击登录飞网";
                // The Tag holds the AppStatus that LoadDeviceList and resolving_Info read before
                // they change the icon or enable the exit-node menu.
                t.from1.notifyIcon1.Tag = AppStatus.Offline;
                }));
                // Any previous monitor task is disposed before a new one takes its place in
                // taskMonitorMessage.
                if (t.from1.taskMonitorMessage != null)
                {
                    t.from1.taskMonitorMessage.Dispose();
                }
                // ReadMessage blocks on reads on a pool thread, so Build returns without waiting
                // for any reply.
                t.from1.taskMonitorMessage = System.Threading.Tasks.Task.Run(ReadMessage);
            }

            return pipe;
        }
        /// <summary>
        /// Connects without sending anything or starting a reader. It serves a pipe used with
        /// SendMessage, which reads its own reply.
        /// </summary>
        public NamedPipeClientStream BuildSend()
        {
            // Same 500 ms limit as Build; a TimeoutException goes to the caller.
            pipe.Connect(500);
            return pipe;
        }
        

        /// <summary>
        /// Writes the text in Encoding.Default, which need not be the UTF-8 that SendMessage uses.
        /// It returns true once the write completes. Any exception, such as a write to a disposed
        /// or broken pipe, is swallowed and gives false.
        /// </summary>
        public async Task<bool> SendMonitorMessage(string message)
        {
            try
            {
                byte[] bytes = Encoding.Default.GetBytes(message);
                await pipe.WriteAsync(bytes, 0, bytes.Length);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Sends a UTF-8 request, then awaits ReadSendMessage on a pool thread. The returned task
        /// therefore finishes only after the whole reply has been read and acted on. A failed write
        /// throws to the caller, and no read is made.
        /// </summary>
        public async Task SendMessage(string message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            await pipe.WriteAsync(bytes, 0, bytes.Length);
            await Task.Run(ReadSendMessage);
        }
        /// <summary>
        /// Monitor reader started by Build. It reads up to 65535 bytes at a time, parses the HTTP
        /// header from the first read and keeps reading while the reply is chunked. Each body part
        /// goes to SplitBody. The undecoded tail of a split chunk lives in bufferMessage between
        /// reads, and the count of bytes that chunk still owes lives in contentLengthSum.
        /// </summary>
        public void ReadMessage()
        {
            try
            {
                //注意通过服务器关闭连接是关闭不了的，服务器关闭时一般读取不会阻止
                //使用 Task.Run() 方法创建新线程 读取数据时会阻止。
                isSplitMessage = false;
                // Points into the current read's buffer. On the first read it is moved past the
                // header, so only body bytes reach SplitBody.
                Span<byte> received = default;
                bool isHeader = true;
                //连续读取需要用到
                string bufferMessage = "";
                //当发送文件内容或其它大于65535,需要用到的长度
                int contentLengthSum = 0;
                //连续读取
                do
                {
                    try
                    {
                        //如果没有客户端端连接,这个while循环就直接跳出
                        byte[] bufferBytes = new byte[65535];
                        // A pipe closed by Dispose, for example after a timeout or an error
                        // message in resolving_Info, ends the loop before another read starts.
                        if (!pipe.IsConnected)
                        {
                            break;
                        }
                        // 创建一个超时异步操作
                        TimeSpan timeouts = TimeSpan.FromSeconds(3);  
                        // Started before the wait, so the timeout below covers a single read.
                        var readTask = pipe.ReadAsync(bufferBytes, 0, bufferBytes.Length);  
                        // WaitAny is bounded to 3 seconds, so a silent service does not hold this
                        // reader forever. On timeout the pipe is closed, which ends the pending
                        // ReadAsync before it takes any more bytes, and the loop ends.
                        int index = Task.WaitAny(new Task[] { readTask }, timeouts);  
                        if (index == -1)  
                        {  
                            // 如果WaitAny的返回值是-1，表示超时  
                            Dispose();
                            break;  
                        }  
                        // The task has completed by now, so Result does not block. If the read
                        // faulted, Result throws an AggregateException; the catch below swallows
                        // it and the loop condition decides whether to go on.
                        int length = readTask.Result;
                        if (length > 0)
                        {
                            // Keeps only the bytes of this read; the rest of the 65535-byte buffer
                            // is ignored.
                            received = bufferBytes.AsSpan().Slice(0, length);

                            //分包读取message
                            if (isHeader)
                            {
                                isHeader = false;
                                int headerLength = 0;
                                // 捕获 HTTP 请求
                                HttpRequest httpRequest = HttpRequest.Capture(received, out headerLength);
                                received = received.Slice(headerLength);

                                //判断是不是分块传输数据,当Padding=Authentication时,返回标头会有分块传输数据
                                if (httpRequest._headers.GetValues("Transfer-Encoding") != null && httpRequest._headers.GetValues("Transfer-Encoding")[0] == "chunked")
                                {
                                    // Only a chunked reply keeps the loop going. With any other
                                    // header the loop ends after this read, but the body is still
                                    // passed once to SplitBody below.
                                    isSplitMessage = true;
                                }
                            }

                            //处理结束符号
                            if (received.Length >= 5 && received.Slice(received.Length - 5).SequenceEqual(new byte[] { 0x30, 0x0D, 0x0A, 0x0D, 0x0A }))
                            {
                                // The read that ends with the final-chunk marker is the last one.
                                // The flag drops so the loop stops, and the marker's zero-length
                                // chunk still goes through SplitBody below.
                                isSplitMessage = false;
                            }

                            // SplitBody returns the undecoded tail of a chunk cut by this read, or
                            // null when every chunk in the read was complete. Storing that result
                            // in bufferMessage carries the tail into the next call, and
                            // contentLengthSum, passed by ref, keeps the count of bytes the cut
                            // chunk still owes.
                            bufferMessage = SplitBody(received, ref contentLengthSum, ref bufferMessage);
                        }
                        else
                        {
                            // A return of 0 means the service closed the watch, and the loop ends.
                            break;
                        }
                    }
                    catch (Exception ex) { }
                } while (isSplitMessage);
            }
            catch (Exception ex){ }
            finally
            {
                // Runs however the loop ended: timeout, closed pipe or exception. Nothing is
                // started while the form still holds a cancellationTokenSource.
                if (t.from1.cancellationTokenSource ==null)
                {
                    t.from1.StartThread();

                }
            }
        }

        /// <summary>
        /// Reader for the reply to one SendMessage call, run on a pool thread. A reply with
        /// Content-Length is gathered whole and handled in one UI-thread delegate, chosen by the
        /// words the text contains. A chunked reply is decoded piece by piece through SplitBody, as
        /// in ReadMessage. Unlike ReadMessage there is no timeout, so this waits until the service
        /// writes or closes the pipe.
        /// </summary>
        public void ReadSendMessage()
        {
            //注意通过服务器关闭连接是关闭不了的，服务器关闭时一般读取不会阻止
            //使用 Task.Run() 方法创建新线程 读取数据时会阻止。
            int contentLength = -1;
            isSplitMessage = false;
            Span<byte> received = default;
            bool isHeader = true;
            // Declared outside the loop because every later read of a chunked reply checks its
            // Transfer-Encoding header again.
            HttpRequest httpRequest = null;
            //连续读取需要用到
            string bufferMessage = "";
            //当发送文件内容或其它大于65535,需要用到的长度
            int contentLengthSum = 0;
            //连续读取
            do
            {
                try
                {
                    byte[] bufferBytes = new byte[65535];
                    // Blocks this pool thread until the service writes or closes; there is no time
                    // limit here.
                    int length = pipe.ReadAsync(bufferBytes, 0, bufferBytes.Length).Result;
                    if (length == 0)
                    {
                        // Zero bytes means the service closed its end. The loop ends with whatever
                        // was already handled.
                        break;
                    }
                    received = bufferBytes.AsSpan().Slice(0, length);

                    //分包读取message
                    if (isHeader)
                    {
                        isHeader = false;
                        int headerLength = 0;
                        // 捕获 HTTP 请求
                        httpRequest = HttpRequest.Capture(received, out headerLength);
                        // From here on, received holds only the body part of this read.
                        received = received.Slice(headerLength);
                        // Copied to an array because the Content-Length path below grows it with
                        // Concat.
                        var bytes = received.ToArray();

                        // Without Content-Length this branch does nothing more, and a chunked body
                        // is handled by the block after it.
                        if (httpRequest._headers.GetValues("Content-Length") != null)
                        {
                            // A body split over reads is read on until its Content-Length bytes are
                            // all in; a CRLF after the body is not counted.
                            contentLength = Int32.Parse(httpRequest._headers.GetValues("Content-Length")[0]);
                            // Reusing bufferBytes is fine because the first read's body was
                            // already copied out by ToArray. For example, Content-Length 100000
                            // with 65000 body bytes in the first read takes one more read. The
                            // loop stops as soon as bytes.Length reaches 100000 or a read returns
                            // 0.
                            while (bytes.Length < contentLength && (length = pipe.ReadAsync(bufferBytes, 0, bufferBytes.Length).Result) > 0)
                            {
                                bytes = bytes.Concat(bufferBytes.Take(length)).ToArray();
                            }

                            //判断结果中是否包含PeerAPIURL字符,得到设备信息
                            string reply = Encoding.UTF8.GetString(bytes, 0, Math.Min(contentLength, bytes.Length));
                            // Everything below runs in one delegate on the UI thread, and Invoke
                            // blocks this reader until it returns. A throw in any branch skips the
                            // branches after it; Invoke rethrows it here, and the catch around
                            // this read drops it. Branches are chosen by substring, so one reply
                            // can match several of them.
                            t.from1.Invoke(new MethodInvoker(delegate () {

                            // Device-list reply: each element is a peer whose Node.ComputedName,
                            // Node.Online and PeerAPIURL are read. Online peers become TreeNodes
                            // that carry the URL as Tag.
                            if (reply.Contains("PeerAPIURL"))
                            {
                                JArray jsonResult = JsonConvert.DeserializeObject<JArray>(reply);
                                if (jsonResult != null)
                                {
                                    foreach (var item in jsonResult)
                                    {
                                        string computeName = item.SelectToken("['Node'].['ComputedName']").ToString();
                                        bool online = (bool)item.SelectToken("['Node'].['Online']");
                                        string peerAPIURL = item.SelectToken("['PeerAPIURL']").ToString();

                                        TreeNode tree = new TreeNode();

                                        if (online)
                                        {
                                            tree.Text = computeName;
                                            tree.Tag = peerAPIURL;
                                            // This code is already on the UI thread, so this
                                            // Invoke runs the add at once.
                                            t.from1.Invoke(new Action<TreeNode>(node => t.from1.myDevice.Nodes.Add(node)), tree);
                                        }
                                    }
                                }
                            }

                            if (reply.Contains("EmailAddress"))
                            {
                                try
                                {
                                    // Its own try lets a reply that does not fit
                                    // Verify_Deeplink_Return fail quietly without stopping the
                                    // later branches.
                                    var result = JsonConvert.DeserializeObject<Verify_Deeplink_Return>(reply);
                                    if (!string.IsNullOrEmpty(result.Error))
                                    {
                                        MessageBox.Show("签名失败！", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    }
                                    else
                                    {
                                        TrustFrom f = null;
                                        t.from1.Invoke(new MethodInvoker(delegate ()
                                        {
                                            // ShowDialog keeps this delegate busy, and with it the
                                            // reader waiting on Invoke, until the trust window
                                            // closes.
                                            f = new TrustFrom(result);
                                            f.Size = new System.Drawing.Size(400, 300);
                                            f.StartPosition = FormStartPosition.CenterScreen;
                                            f.TopMost = true;
                                            f.ShowDialog();
                                        }));
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                            }

                            //还有其它异常信息,抛出异常信息
                            if (reply.Contains("signing failed"))
                            {
                                // Separate from the EmailAddress branch, so a reply that matches
                                // both can show the warning twice.
                                MessageBox.Show("签名失败！", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }

                            if (reply.Contains("Error"))
                            {
                                // The reply is parsed as a JSON object here; text that is not an
                                // object throws and ends the delegate.
                                dynamic json = JObject.Parse(reply);
                                if (json != null && json.Error != null)
                                {
                                    // MessageBox.Show only returns once its box is closed, so this
                                    // loop is posted before it and runs while the box is open.
                                    t.from1.BeginInvoke(new MethodInvoker(delegate () {
                                    foreach (Form item in Application.OpenForms)
                                    {
                                        if (item.Text == "错误!")
                                        {
                                            item.TopMost = true;
                                            break;
                                        }
                                    }
                                    }));
                                    MessageBox.Show((string)json.Error, "错误!");
                                }
                            }

                            // Settings reply: the menu checks come straight from the Prefs_Config
                            // fields, with ShieldsUp inverted for the incoming-connection item.
                            if (reply.Contains("WantRunning"))
                            {
                                var result = JsonConvert.DeserializeObject<Prefs_Config>(reply);
                                t.from1.AdvertiseRoutes = result.AdvertiseRoutes;
                                t.from1.允许传入连接MenuItem.Checked = !result.ShieldsUp;
                                t.from1.使用UniDNS设置MenuItem.Checked = result.CorpDNS;
                                t.from1.使用子网路由MenuItem.Checked = result.RouteAll;
                                t.from1.允许通过出口网关访问本地网络MenuItem.Checked = result.ExitNodeAllowLANAccess;
                                t.from1.无人值守MenuItem.Checked = result.ForceDaemon;

                                //本机作为出口网关
                                if (result.AdvertiseRoutes != null  && result.AdvertiseRoutes.Contains("0.0.0.0/0"))
                                {
                                    t.from1.将本机作为出口网关MenuItem.Checked = true;
                                }
                                else
                                {
                                    t.from1.将本机作为出口网关MenuItem.Checked = false;
                                }

                                if (!string.IsNullOrEmpty(result.ExitNodeID))
                                {
                                    // Icon and menus change only when the tray Tag already says
                                    // Online; otherwise only usingExitNode is updated.
                                    usingExitNode = result.ExitNodeID;
                                    var obj = t.from1.notifyIcon1.Tag;
                                    if (obj is AppStatus)
                                    {
                                        AppStatus status = (AppStatus)obj;
                                        if (status == AppStatus.Online)
                                        {
                                            t.from1.notifyIcon1.Icon = Properties.Resources.出口网关;
                                            t.from1.notifyIcon1.Text = "飞网已连接出口网关，右击打开选项";
                                            t.from1.授权设备MenuItem.Enabled = true;
                                            t.from1.出口网关MenuItem.Enabled = true;

                                            foreach (MenuItem item in t.from1.出口网关MenuItem.MenuItems)
                                            {
                                                // Exit-node Tags are "StableID,address", so Contains
                                                // matches on the StableID part. This path only
                                                // checks items and never unchecks them.
                                                if (item.Tag != null && item.Tag.ToString().Contains(usingExitNode))
                                                {
                                                    item.Checked = true;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // With no exit node, every tagged exit-node item is unchecked
                                    // first.
                                    usingExitNode = "";
                                    foreach (MenuItem item in t.from1.出口网关MenuItem.MenuItems)
                                    {
                                        if (item.Tag != null)
                                        {
                                            item.Checked = false;
                                        }
                                    }

                                    var obj = t.from1.notifyIcon1.Tag;
                                    if (obj is AppStatus)
                                    {
                                        AppStatus status = (AppStatus)obj;
                                        if (status == AppStatus.Online)
                                        {
                                            t.from1.notifyIcon1.Icon = Properties.Resources.在线;
                                            t.from1.notifyIcon1.Text = "飞网已连接，右击打开选项";
                                            t.from1.授权设备MenuItem.Enabled = true;
                                            t.from1.出口网关MenuItem.Enabled = true;
                                            foreach (MenuItem item in t.from1.出口网关MenuItem.MenuItems)
                                            {
                                                if (item.Tag != null && item.Tag.ToString().Contains(usingExitNode))
                                                {
                                                    item.Checked = true;
                                                }
                                            }
                                        }
                                    }

                                }

                                if (result.Config != null)
                                {
                                    // Set before the profile branch below, which compares each
                                    // account's NodeID with ClientID. resolving_Info sets ClientID
                                    // from NetMap.SelfNode.StableID instead.
                                    t.from1.ClientID = result.Config.NodeID;
                                }
                            }


                            // Account-list reply. Only JSON arrays are handled, and a list of
                            // fewer than two accounts leaves the menu as it is.
                            if (reply.Contains("profile-"))
                            {
                                try
                                {
                                    if (reply.Trim().StartsWith("["))
                                    {
                                        var resultList = JsonConvert.DeserializeObject<List<UserInfo>>(reply);
                                        try
                                        {
                                            if (resultList.Count() >= 2)
                                            {
                                                // Runs downward, so removal does not shift the
                                                // entries still to be visited. Only tagged entries
                                                // (accounts) are removed.
                                                for (int i = t.from1.当前用户名MenuItem.MenuItems.Count - 1; i >= 0; i--)
                                                {
                                                    if (t.from1.当前用户名MenuItem.MenuItems[i].Tag != null)
                                                    {
                                                        t.from1.当前用户名MenuItem.MenuItems.Remove(t.from1.当前用户名MenuItem.MenuItems[i]);
                                                    }
                                                }
                                                // OfType is lazy, so each Any below sees the menu as
                                                // it is at that moment, including items added
                                                // earlier in this loop. Two accounts with the same
                                                // Name therefore give one item.
                                                var menu = t.from1.当前用户名MenuItem.MenuItems.OfType<MenuItem>();
                                                foreach (var item in resultList)
                                                {
                                                    // Skips entries with no ID and any entry whose
                                                    // NodeID equals ClientID.
                                                    if (item.ID != null && item.NodeID != t.from1.ClientID && (!menu.Any(m => m.Text == item.Name)))
                                                    {
                                                        MenuItem menuItem = new MenuItem();
                                                        menuItem.Text = item.Name;
                                                        // The account ID in the Tag is also what marks this
                                                        // item for removal on the next refresh.
                                                        menuItem.Tag = item.ID;
                                                        menuItem.Click += new EventHandler(t.from1.ChangeMenuItemEvent);

                                                        // Inserted at index 0, so the last account in the
                                                        // list ends up at the top.
                                                        t.from1.当前用户名MenuItem.MenuItems.Add(0, menuItem);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex) { }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Only a failure of the outer deserialization reaches here;
                                    // errors while rebuilding the menu are dropped by the inner
                                    // catch.
                                    Console.WriteLine("出错啦" + reply);
                                }
                            }
                            }));
                        }
                    }
                    {
                        //最后一次可能不会大于65535,那么ss就会为空,导致ss出现为空的跳出循环,解决办法,添加另外一个判断,只通过Content判断不完整没有用处,这样会导致程序显示错误
                        if (isSplitMessage || ((httpRequest._headers.GetValues("Transfer-Encoding") != null) && (httpRequest._headers.GetValues("Transfer-Encoding")[0] == "chunked")))
                        {
                            //处理结束符号
                            if (received.Length >= 5)
                            {

                                // Decides on each read whether more reads follow by testing the
                                // last five bytes for the final-chunk marker. With fewer than five
                                // bytes the flag keeps its value, and on the first read that value
                                // is false.
                                if (received.Slice(received.Length - 5).SequenceEqual(new byte[] { 0x30, 0x0D, 0x0A, 0x0D, 0x0A }))
                                {
                                    isSplitMessage = false;
                                }
                                else
                                {
                                    // Set here rather than in the header branch, so the first read
                                    // of a chunked reply is what keeps the loop going.
                                    isSplitMessage = true;
                                }
                            }
                            // Same hand-off as in ReadMessage: the return value becomes
                            // bufferMessage for the next read, and the ref count of bytes still
                            // owed carries over.
                            bufferMessage = SplitBody(received, ref contentLengthSum, ref bufferMessage);
                        }
                    }

                }
                catch (Exception)
                {
                }

            } while (isSplitMessage);
        }

        #region 解析Body结果
        /// <summary>
        /// Decodes a chunked body where each chunk is a hex length line followed by that many
        /// bytes. length carries the bytes still owed to a chunk that ran past the end of this
        /// read, and it is 0 when the next thing in source is a length line. A complete chunk goes
        /// to resolving_Info. A partial chunk, or a length line cut by the end of the read, is
        /// returned as its bytes (one Latin1 char a byte) for the caller to keep as bufferMessage,
        /// and is decoded only once whole, so a character split by a read stays whole. Example:
        /// the line "1a" followed by 10 bytes sets length to 26 - 10 = 16 and returns those 10
        /// bytes.
        /// </summary>
        public string SplitBody(Span<byte> source,ref int length,ref string bufferMessage)
        {
            int res;
            try
            {
                // Each pass consumes one length line, the empty line after a chunk's data, one
                // chunk's data, or the rest of a chunk started in an earlier read.
                while (source.Length > 0)
                {
                    // length 0 means the next bytes are a length line or the empty line that
                    // follows a chunk's data.
                    if (length == 0)
                    {
                        // A length line cut by the end of the last read is read again with this one.
                        if (!string.IsNullOrEmpty(bufferMessage))
                        {
                            source = Latin1.GetBytes(bufferMessage).Concat(source.ToArray()).ToArray();
                            bufferMessage = "";
                        }
                        // With no line feed the line is incomplete. The whole remainder, including
                        // any bytes prepended from the last read, goes back to the caller to be
                        // joined to the next read.
                        if (source.IndexOf((byte)0x0a) < 0)
                        {
                            return Latin1.GetString(source.ToArray());
                        }
                        // res is the number of bytes the line took, including CR LF; for example,
                        // 4 for "1a" followed by CR LF.
                        String strLength = readLine(source, out res);
                        source = source.Slice(res);
                        //解释
                        if (strLength != "")
                        {
                            //分块传输数据结果长度
                            int bodyLength = Convert.ToInt32(strLength,16);
                            //要解析的Body大小大于读取出来的数据大小
                            if (bodyLength > source.Length)
                            {
                                //长度减少
                                length = bodyLength - source.Length;
                                // The Latin1 text keeps every byte as one char, so no UTF-8
                                // sequence is broken by the cut.
                                return Latin1.GetString(source.Slice(0, source.Length).ToArray());
                            }
                            else
                            {
                                // The whole chunk is in this read, so it is decoded as UTF-8 at
                                // once. The zero-length final chunk also lands here and calls
                                // resolving_Info with "", which returns at once.
                                string str = Encoding.UTF8.GetString(source.Slice(0, bodyLength).ToArray());
                                // Invoke runs resolving_Info on the UI thread and waits for it.
                                // Because resolving_Info is async void, that wait ends at its
                                // first await that does not complete at once.
                                t.from1.Invoke(new Action<string>(resolving_Info), str);
                                // Leaves the CR LF after the data in source; the next pass reads
                                // it as an empty line and skips it.
                                source = source.Slice(bodyLength);
                            }
                        }
                    }
                    else
                    {
                        // Bytes still owed to a chunk begun in an earlier read come first in this
                        // read.
                        if (length > source.Length)
                        {
                            //长度减少
                            length = length - source.Length;
                            // A chunk over three or more reads keeps the head stored so far.
                            return bufferMessage + Latin1.GetString(source.Slice(0, source.Length).ToArray());
                        }
                        else
                        {
                            // Joins the stored head with the owed bytes. Both are Latin1 text, so
                            // turning them back into bytes rebuilds the chunk exactly and UTF-8
                            // decoding sees it whole.
                            bufferMessage = bufferMessage + Latin1.GetString(source.Slice(0, length).ToArray());
                            t.from1.Invoke(new Action<string>(resolving_Info), Encoding.UTF8.GetString(Latin1.GetBytes(bufferMessage)));
                            source = source.Slice(length);
                            // Back to expecting a length line. bufferMessage is cleared here,
                            // though the caller overwrites it with the return value anyway.
                            length = 0;
                            bufferMessage = "";
                        }
                    }
                    //如果已经查询完毕,跳出循环
                    if ((source.Length <= 0))
                    {
                        break;
                    }
                }
                // Every byte was consumed with no partial chunk or line left, so the caller's
                // bufferMessage becomes null, which the next call treats as empty.
                return null;
            }
            catch (Exception ex)
            {
                // A bad length line, such as a non-hex size or a line feed without CR before it,
                // lands here. The null result drops any stored partial bytes.
                return null;
            }
        }

        /// <summary>
        /// Reads one CR LF terminated line from the start of source into a fresh 64 KiB buffer. It
        /// returns the line as ASCII without the CR LF and sets res to the bytes taken. The caller
        /// slices by res itself, because slicing this Span copy does not move the caller's view. A
        /// zero byte before the line feed, a line feed without CR, or 65536 bytes without a line
        /// feed all throw.
        /// </summary>
        private string readLine(Span<byte> source, out int res)
        {
            byte[] targetBytes = new byte[0x10000];
            int Index = 0;
            // A zero byte ends the scan and leads to the format exception at the end. SplitBody
            // calls this only after finding a line feed, so the scan does not run off the end of
            // source.
            while (source[0] > 0)
            {
                targetBytes[Index] = source[0];
                if (source[0] == 0x0a)
                {//这是回车
                    // Index is the position of the LF, so Index - 1 must hold the CR.
                    if (Index >= 1 && targetBytes[Index - 1] == 0x0d)//0a 0d
                    {
                        // For "1a" followed by CR LF, the LF is at Index 3 and res is 4.
                        res = Index + 1;
                        source = source.Slice(1);
                        // Index 1 means the line was only CR LF, the separator that follows a
                        // chunk's data.
                        if (Index == 1)
                        {
                            return "";//读取一行数据
                        }
                        return Encoding.ASCII.GetString(targetBytes, 0, Index - 1);//读取一行数据
                    }
                    else
                    {
                        throw new Exception("格式不正确\r\n\r\n");
                    }
                }
                else
                {
                    Index++;
                    source = source.Slice(1);

                    if (Index >= targetBytes.Length)
                    {
                        throw new Exception("行长度超出限制\r\n\r\n");
                    }
                }
            }
            throw new Exception("格式不正确\r\n\r\n");
        }
        #endregion

        #region 解析返回信息
        /// <summary>
        /// Acts on one decoded JSON chunk, on the UI thread through Invoke. A device array is
        /// handed off and nothing else is done. Any other text is read as a Login_Message whose
        /// parts are applied in order: update check, heartbeat, prefs, login URL, State, network
        /// map, then error messages. The prefs part runs before State because it sets
        /// usingExitNode, which the State "6" block uses to pick the icon. Being async void, it
        /// returns to Invoke at its first pending await, and its exceptions are handled by its own
        /// catch.
        /// </summary>
        private async void resolving_Info(string descContext)
        {
            try
            {
                if (descContext.Contains("PeerAPIURL"))
                {
                    JArray jsonResult = JsonConvert.DeserializeObject<JArray>(descContext);
                    if (jsonResult != null)
                    {
                        foreach (var item in jsonResult)
                        {
                            string computeName = item.SelectToken("['Node'].['ComputedName']").ToString();
                            bool online = (bool)item.SelectToken("['Node'].['Online']");
                            string peerAPIURL = item.SelectToken("['PeerAPIURL']").ToString();

                            if (online)
                            {
                                // Each online peer is added from a new thread, so this method
                                // returns without waiting for them.
                                new System.Threading.Thread(() => t.from1.AddDeviceToNodes(computeName, peerAPIURL)).Start();
                            }
                        }
                    }
                    return;
                }
                // The empty text from a zero-length final chunk stops here.
                if (string.IsNullOrEmpty(descContext)) { return; }
                var result1 = JsonConvert.DeserializeObject<Data.Login_Message>(descContext);
                //检查是否需要更新
                if (updateCheck && !string.IsNullOrEmpty(result1.Version) && result1.Prefs != null && !string.IsNullOrEmpty(result1.Prefs.ControlURL))
                {
                    // Only the host of ControlURL is passed on. A ControlURL that is not an
                    // absolute URI throws before updateCheck is cleared, so the check is tried
                    // again with a later message.
                    Uri uri = new System.Uri(result1.Prefs.ControlURL);
                     t.from1.LoadUpdateCheck(result1.Version, uri.Host);
                    updateCheck = false;

                }
                //未完成认证或过期，发送心跳同步
                if (result1.Prefs != null && result1.Prefs.WantRunning && !result1.Prefs.LoggedOut)
                {
                    //心跳同步账户信息,获取账户列表以及是否拥有管理员权限
                    await t.from1.SendPrefs(new Data.Prefs_Config()
                    {
                        WantRunning = true,
                        NetfilterMode = 0,
                        WantRunningSet = true,
                    });
                }

                // Runs after the heartbeat await resumes, so these menu updates can happen after
                // Invoke has already returned to SplitBody.
                if (result1.Prefs != null)
                {
                    t.from1.AdvertiseRoutes = result1.Prefs.AdvertiseRoutes;
                    t.from1.允许传入连接MenuItem.Checked = !result1.Prefs.ShieldsUp;
                    t.from1.使用UniDNS设置MenuItem.Checked = result1.Prefs.CorpDNS;
                    t.from1.使用子网路由MenuItem.Checked = result1.Prefs.RouteAll;
                    t.from1.允许通过出口网关访问本地网络MenuItem.Checked = result1.Prefs.ExitNodeAllowLANAccess;
                    t.from1.无人值守MenuItem.Checked = result1.Prefs.ForceDaemon;

                    //本机作为出口网关
                    if (result1.Prefs.AdvertiseRoutes != null && result1.Prefs.AdvertiseRoutes.Contains("0.0.0.0/0"))
                    {
                        t.from1.将本机作为出口网关MenuItem.Checked = true;
                    }
                    else
                    {
                        t.from1.将本机作为出口网关MenuItem.Checked = false;
                    }

                    //客户端ExitNode为null,异常
                    if (!string.IsNullOrEmpty(result1.Prefs.ExitNodeID))
                    {
                        //设置为选中状态
                        usingExitNode = result1.Prefs.ExitNodeID;
                        // As in ReadSendMessage, the icon changes only when the tray Tag already
                        // says Online.
                        var obj = t.from1.notifyIcon1.Tag;
                        if (obj is AppStatus)
                        {
                            AppStatus status = (AppStatus)obj;
                            if (status == AppStatus.Online)
                            {
                                t.from1.notifyIcon1.Icon = Properties.Resources.出口网关;
                                t.from1.notifyIcon1.Text = "飞网已连接出口网关，右击打开选项";

                                t.from1.授权设备MenuItem.Enabled = true;

                                t.from1.出口网关MenuItem.Enabled = true;

                                foreach (MenuItem item in t.from1.出口网关MenuItem.MenuItems)
                                {
                                    if (item.Tag != null && item.Tag.ToString().Contains(usingExitNode))
                                    {
                                        item.Checked = true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Clearing usingExitNode here makes the State "6" block below choose the
                        // plain online icon.
                        usingExitNode = "";
                        foreach (MenuItem item in t.from1.出口网关MenuItem.MenuItems)
                        {
                            if (item.Tag != null)
                            {
                                item.Checked = false;
                            }
                        }

                        var obj = t.from1.notifyIcon1.Tag;
                        if (obj is AppStatus)
                        {
                            AppStatus status = (AppStatus)obj;
                            if (status == AppStatus.Online)
                            {
                                t.from1.notifyIcon1.Icon = Properties.Resources.在线;
                                t.from1.notifyIcon1.Text = "飞网已连接，右击打开选项";

                                t.from1.授权设备MenuItem.Enabled = true;

                                t.from1.出口网关MenuItem.Enabled = true;
                            }
                        }

                    }
                }

                if (!string.IsNullOrEmpty(result1.BrowseToURL?.ToString()))
                {
                    //防止重复打开飞网授权页面,只在浏览器中打开 http/https 授权地址
                    System.Uri browseUri;
                    if (System.Uri.TryCreate(result1.BrowseToURL.ToString(), UriKind.Absolute, out browseUri)
                        && (browseUri.Scheme == System.Uri.UriSchemeHttps || browseUri.Scheme == System.Uri.UriSchemeHttp)
                        && (t.from1.登录飞网MenuItem.Tag == null || t.from1.登录飞网MenuItem.Tag.ToString() != result1.BrowseToURL.ToString()))
                    {
                        // The login item's Tag remembers the last URL opened. It is written before
                        // the browser starts, so the same URL is not opened again even if starting
                        // the browser fails.
                        t.from1.登录飞网MenuItem.Tag = result1.BrowseToURL.ToString();
                        try
                        {
                            // Passing only the URL leaves it to the shell to open it with its
                            // default handler.
                            System.Diagnostics.Process.Start(result1.BrowseToURL.ToString());
                        }
                        catch (System.ComponentModel.Win32Exception)
                        {
                            // Mono on Linux opens no URL by itself; xdg-open hands it to the browser.
                            System.Diagnostics.Process.Start("xdg-open", result1.BrowseToURL.ToString());
                        }
                        //存储认证URL并设置超时自动清除
                        t.from1.StoreUrlWithTimeout(result1.BrowseToURL.ToString());
                    }
                }
                // Each handled State value sets its own full group of tray and menu fields.
                if (result1.State != null && result1.State.ToString() == "6")
                {
                    // 客户端账户授信通过,清除存储的认证URL
                    t.from1.ClearStoredUrlAndTimer();

                    t.from1.MenuConfig(true);
                    if (!string.IsNullOrEmpty(usingExitNode))
                    {
                        t.from1.notifyIcon1.Icon = Properties.Resources.出口网关;
                        t.from1.notifyIcon1.Text = "飞网已连接，右击打开选项";
                    }
                    else
                    {
                        t.from1.notifyIcon1.Icon = Properties.Resources.在线;
                        t.from1.notifyIcon1.Text = "飞网已连接，右击打开选项";
                    }
                    // Setting Online here lets later messages change the exit-node icon in the
                    // prefs part.
                    t.from1.notifyIcon1.Tag = AppStatus.Online;
                    t.from1.登录飞网MenuItem.Enabled = true;
                    t.from1.功能选项MenuItem.Enabled = true;
                    t.from1.代理模式MenuItem.Enabled = true;
                    t.from1.授权设备MenuItem.Enabled = true;
                    t.from1.出口网关MenuItem.Enabled = true;
                    t.from1.待批准入网MenuItem.Visible = false;
                    t.from1.进入飞网MenuItem.Visible = false;
                    t.from1.离开飞网MenuItem.Visible = true;
                    // firstLog limits the balloon to one showing; the State "2" block sets it back
                    // to true.
                    if (t.from1.firstLog)
                    {
                        t.from1.firstLog = false;
                        t.from1.notifyIcon1.ShowBalloonTip(1000, "准入认证：通过！", "飞网是一款基于零信任的网络安全产品，符合零信任网络安全架构的最佳实践。", ToolTipIcon.None);
                    }
                }
                // Like State "6", but the approval item is shown and the device and exit-node
                // menus are disabled.
                if (result1.State != null && result1.State.ToString() == "3")
                {
                    t.from1.MenuConfig(true);
                    t.from1.notifyIcon1.Icon = Properties.Resources.在线;
                    t.from1.notifyIcon1.Text = "待批准设备";
                    t.from1.notifyIcon1.Tag = AppStatus.Online;
                    t.from1.登录飞网MenuItem.Enabled = true;
                    t.from1.功能选项MenuItem.Enabled = true;
                    t.from1.代理模式MenuItem.Enabled = true;
                    t.from1.进入飞网MenuItem.Visible = false;
                    t.from1.离开飞网MenuItem.Visible = true;
                    t.from1.授权设备MenuItem.Enabled = false;
                    t.from1.出口网关MenuItem.Enabled = false;
                    t.from1.待批准入网MenuItem.Visible = true;
                    if (t.from1.firstLog)
                    {
                        t.from1.firstLog = false;
                        t.from1.notifyIcon1.ShowBalloonTip(1000, "待批准入网", "联系网络管理员，以批准当前设备入网。", ToolTipIcon.None);
                    }
                }

                // The State "2" block applies only while the pipe is still connected.
                if (IsConnect())
                {
                    if (result1.State != null && result1.State.ToString() == "2")
                    {
                        try
                        {
                            // 客户端掉线
                            t.from1.MenuConfig(false);
                            t.from1.登录飞网MenuItem.Enabled = true;
                            t.from1.功能选项MenuItem.Enabled = true;
                            t.from1.代理模式MenuItem.Enabled = true;
                            t.from1.notifyIcon1.Icon = Properties.Resources.离线;
                            t.from1.notifyIcon1.Text = "双击登录飞网";
                            t.from1.notifyIcon1.Tag = AppStatus.Offline;
                            t.from1.待批准入网MenuItem.Visible = false;
                            // Re-arms the one-time balloon for the next State "6" or "3".
                            t.from1.firstLog = true;
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
                // Marks the tray Disconnected, which LoadDeviceList checks to keep the exit-node
                // menu disabled.
                if (result1.State != null && result1.State.ToString() == "4")
                {
                    t.from1.MenuConfig(true);
                    t.from1.登录飞网MenuItem.Enabled = true;
                    t.from1.功能选项MenuItem.Enabled = true;
                    t.from1.代理模式MenuItem.Enabled = true;
                    t.from1.离开飞网MenuItem.Visible = false;
                    t.from1.进入飞网MenuItem.Visible = true;
                    t.from1.授权设备MenuItem.Enabled = false;
                    t.from1.出口网关MenuItem.Enabled = false;

                    t.from1.notifyIcon1.Icon = Properties.Resources.离线;
                    t.from1.notifyIcon1.Text = "点击连接飞网";
                    t.from1.notifyIcon1.Tag = AppStatus.Disconnected;
                }

                if (result1.NetMap != null)
                {
                    // The network name is the second dot-separated label of the node's Name; for
                    // example, "pc1.netA.example." gives "netA". A Name without a dot throws, and
                    // the catch at the end runs.
                    t.from1.当前网络名MenuItem.Text = "当前网络：" + result1.NetMap.SelfNode.Name.Split('.')[1];
                    t.from1.MenuConfig(true);
                    // ClientID becomes the StableID here, replacing any NodeID stored earlier.
                    t.from1.ClientID = result1.NetMap.SelfNode.StableID;
                    string loginName = "";
                    if (result1.NetMap.UserProfiles != null)
                    {
                        // SelfNode.User is the key into UserProfiles. It is stored in the user
                        // item's Tag, which LoadDeviceList compares with each peer's User to find
                        // this user's own devices.
                        loginName = result1.NetMap.SelfNode.User;
                        string userName = result1.NetMap.UserProfiles[loginName]?["DisplayName"]?.Value<string>();

                        if (!string.IsNullOrEmpty(userName))
                        {
                            t.from1.当前用户名MenuItem.Text = "当前用户：" + userName;
                        }
                        t.from1.当前用户名MenuItem.Tag = loginName;
                    }

                    string ComputeName = "";
                    string Hostname = "";
                    string ip = "";
                    // The hostname is added in brackets only when it differs from ComputedName,
                    // ignoring case.
                    if (result1.NetMap.SelfNode.ComputedName.ToLower() == result1.NetMap.SelfNode.Hostinfo.Hostname.ToLower())
                    {
                        ComputeName = result1.NetMap.SelfNode.ComputedName;
                        Hostname = result1.NetMap.SelfNode.Hostinfo.Hostname;
                        ip = result1.NetMap.SelfNode.AllowedIPs[0].Split('/')[0];
                        t.from1.我的设备MenuItem.Text = "设备名称：" + ComputeName;
                    }
                    else
                    {
                        ComputeName = result1.NetMap.SelfNode.ComputedName;
                        Hostname = result1.NetMap.SelfNode.Hostinfo.Hostname;
                        ip = result1.NetMap.SelfNode.AllowedIPs[0].Split('/')[0];
                        t.from1.我的设备MenuItem.Text = "设备名称：" + ComputeName + "(" + Hostname + ")";
                    }

                    t.from1.我的设备MenuItem.Tag = ComputeName;
                    t.from1.设备地址MenuItem.Tag = ip;
                    t.from1.设备地址MenuItem.Text = "设备地址：" + ip;

                    // This only ever checks the item; clearing it is left to the prefs part.
                    if (result1.NetMap.SelfNode.Hostinfo.RoutableIPs != null || (result1.NetMap.SelfNode.AllowedIPs.Contains("0.0.0.0/0")) )
                    {
                        if (result1.NetMap.SelfNode.AllowedIPs.Contains("0.0.0.0/0"))
                        {
                            t.from1.将本机作为出口网关MenuItem.Checked = true;
                        }
                    }


                    if (result1.NetMap.Peers != null)
                    {
                        // Items to remove are collected in a list first because the menu
                        // collection cannot change while foreach walks it.
                        List<MenuItem> menuItems = new List<MenuItem>();
                        foreach (MenuItem item in t.from1.授权设备MenuItem.MenuItems)
                        {
                            if (item.Tag != "1")
                            {
                                menuItems.Add(item);
                            }
                        }
                        foreach (MenuItem item in menuItems)
                        {
                            t.from1.授权设备MenuItem.MenuItems.Remove(item);
                        }

                        // Stale exit nodes and offline devices are pruned before online peers are
                        // added back.
                        LoadRemoveExitNode(result1.NetMap);
                        foreach (var peer in result1.NetMap.Peers)
                        {
                            if (peer.Online)
                            {
                                // LoadDeviceList has no await, so despite returning a Task, each
                                // call finishes before the next peer.
                                LoadDeviceList(peer, result1.NetMap);
                            }
                        }
                    }
                    else
                    {
                        // With no peers, the device groups are cleared and nothing is added back.
                        List<MenuItem> menuItems = new List<MenuItem>();
                        foreach (MenuItem item in t.from1.授权设备MenuItem.MenuItems)
                        {
                            if (item.Tag != "1")
                            {
                                menuItems.Add(item);
                            }
                        }
                        foreach (MenuItem item in menuItems)
                        {
                            t.from1.授权设备MenuItem.MenuItems.Remove(item);
                        }
                    }
                }

                // On this error the pipe is disposed and the rest of the message is skipped;
                // nothing here reconnects.
                if (result1.ErrMessage != null && result1.ErrMessage.ToString().Contains("GotCommand: Version mismatch"))
                {
                    MessageBox.Show($"飞网客户端与服务版本不匹配,请重新下载或更新客户端！\r\n客户端版本:{t.from1.ClientVersion}\r\n服务端版本:{result1.Version}", "错误");
                    Dispose();
                    return;
                }

                if (result1.ErrMessage != null && result1.ErrMessage.ToString().Contains("invalid key: invalid API token"))
                {
                    MessageBox.Show("使用了无效的客户端令牌");
                    // This also disposes the pipe, after which this helper can no longer read or
                    // write.
                    Dispose();
                }
            }
            catch (Exception)
            {
                // Any failure above restarts the form's thread when cancellationTokenSource is
                // null, as ReadMessage's finally does.
                if (t.from1.cancellationTokenSource == null)
                {
                    t.from1.StartThread();
                }
            }
        }

        private void LoadRemoveExitNode(Netmap netmap)
        {
            List<string> removeExitNode = new List<string>();
            for (int i = 0; i < t.from1.出口网关MenuItem.MenuItems.Count; i++)
            {
                if (t.from1.出口网关MenuItem.MenuItems[i].Tag != null)
                {
                    // The part of the Tag before the comma is the StableID. SingleOrDefault throws
                    // if two peers share one, and resolving_Info's catch then runs.
                    var peer = netmap.Peers.Where(x => x.StableID == t.from1.出口网关MenuItem.MenuItems[i].Tag.ToString().Split(',')[0]).SingleOrDefault();
                    if (peer != null && peer.Online && peer.AllowedIPs.Contains("0.0.0.0/0"))
                    {
                        continue;
                    }
                    // Names are gathered first and removed after the loop, so the indexes being
                    // walked stay valid.
                    removeExitNode.Add(t.from1.出口网关MenuItem.MenuItems[i].Name);
                }
            }
            foreach (var item in removeExitNode)
            {
                t.from1.出口网关MenuItem.MenuItems.RemoveByKey(item);
            }

            // Both loops run downward so that RemoveAt does not shift entries still to be visited.
            for (int i = t.from1.授权设备MenuItem.MenuItems.Count - 1; i >= 0; i--)
            {
                for (int j = t.from1.授权设备MenuItem.MenuItems[i].MenuItems.Count - 1; j >= 0; j--)
                {
                    // The device's Tag is the bare address that LoadDeviceList stored, compared
                    // with each peer's first Address with its prefix cut off.
                    if (netmap.Peers.Where(x => x.Addresses[0].Split('/')[0] == t.from1.授权设备MenuItem.MenuItems[i].MenuItems[j].Tag.ToString() && x.Online).Count() <= 0)
                    {
                        //删除出口网关设备下的子项目
                        if (t.from1.授权设备MenuItem.MenuItems[i].MenuItems.ContainsKey(t.from1.授权设备MenuItem.MenuItems[i].MenuItems[j].Name))
                        {
                            // An exit-node item with the same Name is removed along with the
                            // device.
                            t.from1.出口网关MenuItem.MenuItems.RemoveByKey(t.from1.授权设备MenuItem.MenuItems[i].MenuItems[j].Name);
                        }
                        t.from1.授权设备MenuItem.MenuItems[i].MenuItems.RemoveAt(j);
                    }
                }
                // A group left without devices is removed, subject to its Tag test against "1".
                if (t.from1.授权设备MenuItem.MenuItems[i].MenuItems.Count <= 0 && t.from1.授权设备MenuItem.MenuItems[i].Tag != "1")
                {
                    t.from1.授权设备MenuItem.MenuItems.RemoveAt(i);
                }
            }
        }

        #region 设备列表
        public async Task LoadDeviceList(Peer item, Netmap netmap)
        {
            try
            {
                if (item == null)
                {
                    throw new ArgumentNullException(nameof(item));
                }

                if (netmap == null)
                {
                    throw new ArgumentNullException(nameof(netmap));
                }

                //出口网关子菜单
                if (item.AllowedIPs.Count() > 2)
                {
                    if (item.AllowedIPs.Contains("0.0.0.0/0"))
                    {
                        var gatewayItems = t.from1.出口网关MenuItem.MenuItems;
                        bool isAdd = true;

                        // Existing exit-node items are matched by the StableID before the comma in
                        // their Tag. A match is renamed to the peer's current ComputedName instead
                        // of being added again.
                        for (int ii = 0; ii < gatewayItems.Count; ii++)
                        {
                            string pKey = "";
                            if (gatewayItems[ii].Tag != null)
                            {
                                pKey = gatewayItems[ii].Tag.ToString().Split(',')[0];
                            }
                            if (pKey == item.StableID)
                            {
                                gatewayItems[ii].Name = item.ComputedName;
                                gatewayItems[ii].Text = item.ComputedName;
                                isAdd = false;
                                break;
                            }
                        }
                        if (isAdd)
                        {
                            //不存在添加新菜单项
                            MenuItem gatewayItem = new MenuItem();
                            gatewayItem.Name = item.ComputedName;
                            gatewayItem.Text = item.ComputedName;
                            // Tag form "StableID,first AllowedIPs entry", which LoadRemoveExitNode
                            // splits and the exit-node check loops search.
                            gatewayItem.Tag = item.StableID + "," + item.AllowedIPs[0];
                            gatewayItem.Click += new EventHandler(t.from1.ExitNode_ClickAsync);
                            // Checked at creation when this peer is the exit node in use.
                            if (item.StableID == usingExitNode)
                            {
                                gatewayItem.Checked = true;
                            }
                            t.from1.出口网关MenuItem.MenuItems.Add(gatewayItem);
                        }

                    }
                }

                // The exit-node menu is enabled only when it has items and the tray Tag is an
                // AppStatus other than Disconnected.
                if (t.from1.出口网关MenuItem.MenuItems.Count > 0)
                {
                    var obj = t.from1.notifyIcon1.Tag;
                    if (obj is AppStatus)
                    {
                        AppStatus status = (AppStatus)obj;
                        if (status != AppStatus.Disconnected)
                        {
                            t.from1.出口网关MenuItem.Enabled = true;
                        }
                        else
                        {
                            t.from1.出口网关MenuItem.Enabled = false;
                        }
                    }
                    else
                    {
                        t.from1.出口网关MenuItem.Enabled = false;
                    }
                }
                else
                {
                    t.from1.出口网关MenuItem.Enabled = false;
                }
                //授权设备统计
                t.from1.无在线授权设备MenuItem.Text = "点击复制设备IP";

                //授权设备子菜单
                string user = item.User;
                string UserDisplayName = "";
                // Needs the user item's Tag set by resolving_Info; if it is null, ToString throws
                // and this peer is skipped. Own peers without Tags go to one group, every peer
                // with Tags to another, and all others into a group named after the owner's
                // display name.
                if (user == t.from1.当前用户名MenuItem.Tag.ToString() && item.Tags == null)
                {
                    UserDisplayName = "我的设备";
                }
                else
                {
                    if (item.Tags != null)
                    {
                        UserDisplayName = "标签设备";
                    }
                    else
                    {
                        // Looked up by user key in UserProfiles. A missing profile makes ToString
                        // throw, and the peer is skipped.
                        UserDisplayName = netmap.UserProfiles.SelectToken("['" + user + "'].['DisplayName']").ToString();
                    }
                }
                MenuItem title = new MenuItem();

                // Groups are found by Name, which equals the display name, so each name has one
                // group.
                if (!t.from1.授权设备MenuItem.MenuItems.ContainsKey(UserDisplayName))
                {
                    title.Name = UserDisplayName;
                    title.Text = UserDisplayName;

                    MenuItem deviceItem = new MenuItem();
                    deviceItem.Name = item.ComputedName;
                    deviceItem.Text = item.ComputedName;
                    // The bare address becomes the Tag, which LoadRemoveExitNode matches against
                    // peers.
                    deviceItem.Tag = item.Addresses[0].Split('/')[0];
                    deviceItem.Click += new EventHandler(t.from1.Device_Click);

                    title.MenuItems.Add(deviceItem);
                    if (UserDisplayName == "我的设备")
                    {
                        // The own-device group is inserted at index 1; other groups are appended.
                        t.from1.授权设备MenuItem.MenuItems.Add(1, title);
                    }
                    else
                    {
                        t.from1.授权设备MenuItem.MenuItems.Add(title);
                    }
                }
                else
                {
                    // A device joins an existing group only when no item there already has its
                    // ComputedName as Name.
                    if (!t.from1.授权设备MenuItem.MenuItems[UserDisplayName].MenuItems.ContainsKey(item.ComputedName))
                    {
                        MenuItem deviceItem = new MenuItem();
                        deviceItem.Name = item.ComputedName;
                        deviceItem.Text = item.ComputedName;
                        deviceItem.Tag = item.Addresses[0].Split('/')[0];
                        deviceItem.Click += new EventHandler(t.from1.Device_Click);
                        t.from1.授权设备MenuItem.MenuItems[UserDisplayName].MenuItems.Add(deviceItem);
                    }
                }
                // When the device menu holds one top-level item or none, the summary item gets the
                // no-device text; otherwise it keeps the text set above.
                if (t.from1.授权设备MenuItem.MenuItems.Count <= 1)
                {
                    t.from1.无在线授权设备MenuItem.Text = "无在线授权设备";
                }
            }
            catch (Exception ex)
            {
            }
        }
#endregion
#endregion
        #region 检查时间戳
        /// <summary>
        /// Milliseconds since the Unix epoch for the current time, truncated toward zero by the
        /// cast.
        /// </summary>
        public long ToUnixTimeMilliseconds()
        {
            return (long)(DateTimeOffset.Now.ToUniversalTime() - new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero)).TotalMilliseconds;
        }
        /// <summary>
        /// True when two millisecond timestamps are at most 6 seconds apart, in either order. For
        /// example, 1000 and 7000 give 6000 ms and true, while 1000 and 7001 give false.
        /// </summary>
        public bool IsWithin(long timestamp1, long timestamp2)
        {
            // 计算时间戳之间的差异
            long difference = Math.Abs(timestamp1 - timestamp2);
            // 将差异转换为时间跨度
            TimeSpan timeSpan = TimeSpan.FromMilliseconds(difference);
            // 判断时间跨度是否在6秒内
            return timeSpan.TotalSeconds <= 6.0;
        }
        #endregion  
        /// <summary>
        /// Reports only the stream's own state; nothing here reconnects a closed pipe.
        /// </summary>
        public bool IsConnect()
        {
            return pipe.IsConnected;
        }
        /// <summary>
        /// Dispose and Close both end the stream, and the second call adds nothing. Afterwards
        /// every write fails, so SendMonitorMessage returns false, and Connect cannot be used again
        /// on this instance.
        /// </summary>
        public void Dispose()
        {
            pipe.Dispose();
            pipe.Close();
        }
    }
}
