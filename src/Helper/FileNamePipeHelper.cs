/*
 * Runs a one-slot named-pipe server that takes one text message per connection and routes it by
 * its first five characters, plus the client code that sends such a message. StartListening
 * creates the server stream in the shared serverStream field, waits for a client and reads until
 * the client closes its end. It then passes "pipe1" payloads to ListFileAsync, and "pipe2"
 * payloads to SendJson when the tray icon's Tag is Online. Its finally block tears the stream down
 * and calls StartListening again, so a fresh server serves each connection. SendMessageToFirstApp
 * connects a client and writes through WriteToFirstApp.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Timer = System.Threading.Timer;
using System.Security.Cryptography;
using QuataLix.Client.Data;
using QuataLix.Client1;

namespace QuataLix.Client.Helper
{
    public class FileNamePipeHelper
    {
        //服务器端的管道
        public NamedPipeServerStream serverStream;
        /// <summary>
        /// Server and clients must use this same name; with a server instance limit of 1, opening a
        /// second server under this name on the machine fails.
        /// </summary>
        private string PipeName = "GmztaFileSharing";

        //开始监听信号
        public async void StartListening()
        {
            using (this.serverStream = new NamedPipeServerStream(this.PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte))
            {
                try
                {
                    await Task.Run(WaitForConnect);
                    using (var reader = new StreamReader(this.serverStream))
                    {
                        // ReadToEndAsync completes only when the client closes or disconnects, so
                        // each connection carries exactly one message.
                        var message = await reader.ReadToEndAsync();
                        if(!string.IsNullOrEmpty(message))
                        {
                            // The first five characters choose the handler and the rest is the
                            // payload; for example "pipe1C:\a.txt" passes "C:\a.txt". A message
                            // shorter than five characters throws here and reaches the catch, and
                            // other prefixes are ignored.
                            switch (message.Substring(0, 5))
                            {
                                case "pipe1":
                                    飞网文件传输.from1.ListFileAsync(message.Substring(5));
                                    break;
                                case "pipe2":
                                    if((AppStatus)飞网文件传输.from1.notifyIcon1.Tag==AppStatus.Online)
                                    {
                                        await 飞网文件传输.from1.SendJson("Verify_Deeplink", new TrustUrlClass(message.Substring(5)));
                                    }
                                    else
                                    {
                                        System.Windows.Forms.MessageBox.Show("飞网未处于登录状态无法进行签名操作", "飞网零信任");
                                    }
                                    break;
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("接收消息时出现异常: " + ex.Message);
                }
                finally
                {
                    if (this.serverStream.IsConnected)
                    {
                        this.serverStream.Disconnect();
                    }
                    this.serverStream.Dispose();
                    // StartListening is async void and returns at its first await, so this restart
                    // does not deepen the stack; it opens a new server for the next client.
                    this.StartListening();
                }
            }

        }
        private Task WaitForConnect()
        {
            return this.serverStream.WaitForConnectionAsync();
        }

        /// <summary>
        /// Writes the message on a connected GmztaFileSharing pipe, then closes it.
        /// </summary>
        public static void WriteToFirstApp(NamedPipeClientStream pipeClient, string message)
        {
            // Disposing the writer also closes pipeClient, which is what lets the server's
            // ReadToEndAsync finish.
            using (StreamWriter writer = new StreamWriter(pipeClient))
            {
                try
                {
                    writer.Write(message);
                    writer.Flush();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("发送消息时出现异常: " + ex.Message);
                }
            }
        }

        //发送信息
        public void SendMessageToFirstApp(string message)
        {
            try
            {
                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", this.PipeName))
                {
                    // Connect with no timeout blocks until a server with this name accepts the
                    // connection.
                    pipeClient.Connect();

                    if (pipeClient.IsConnected)
                    {
                        WriteToFirstApp(pipeClient, message);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("管道连接失败请重启应用在此尝试");
                    }
                }
            }
            catch (Exception)
            {
                飞网文件传输.from1.notifyIcon1.ShowBalloonTip(1000, "文件发送异常", "\r请检查gmztad服务是否正常启用", System.Windows.Forms.ToolTipIcon.None);

                System.Windows.Forms.MessageBox.Show("报错了");
            }
        }
    }

}
