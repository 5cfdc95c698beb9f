using QuataLix.Client.Helper;
using QuataLix.Client1;
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows.Forms;

namespace QuataLix.Client
{
    internal static class Program
    {
        /// <summary>
        /// One instance runs the tray. A second start hands its file ("pipe1") or deep link
        /// ("pipe2") to it over the GmztaFileSharing pipe and exits.
        /// </summary>
        [STAThread]
        internal static void Main(string[] args)
        {
            using (new Mutex(true, "QuataLix.Client.飞网", out bool createdNew))
            {
                if (!createdNew)
                {
                    if (args.Length > 0)
                    {
                        new FileNamePipeHelper().SendMessageToFirstApp(ToPipeMessage(args[0]));
                    }
                    return;
                }
                // Mono keeps a named mutex inside its own process, so a running first start is
                // also found by its pipe, and takes the file or link on that one connection.
                if (HandedToFirstApp(args))
                {
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                var form = new 飞网文件传输();
                new FileNamePipeHelper().StartListening();
                form.StartThread();
                if (args.Length > 0)
                {
                    new FileNamePipeHelper().SendMessageToFirstApp(ToPipeMessage(args[0]));
                }
                // The form stays hidden until a file is to be sent; its tray icon runs the program.
                Application.Run();
            }
        }

        private static string ToPipeMessage(string argument)
        {
            return File.Exists(argument) ? "pipe1" + Path.GetFullPath(argument) : "pipe2" + argument;
        }

        private static bool HandedToFirstApp(string[] args)
        {
            var pipe = new NamedPipeClientStream(".", "GmztaFileSharing");
            try
            {
                pipe.Connect(200);
            }
            catch (Exception)
            {
                pipe.Dispose();
                return false;
            }
            FileNamePipeHelper.WriteToFirstApp(pipe, args.Length > 0 ? ToPipeMessage(args[0]) : "");
            return true;
        }
    }
}
