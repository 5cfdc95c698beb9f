using QuataLix.Client1;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using QuataLix.Client.Helper;
using Xunit;

namespace QuataLix.Client.Tests
{
    /// <summary>
    /// Runs the program as its start does (Program.Main on an STA thread) for the whole test run,
    /// and exits it through the tray's exit item.
    /// </summary>
    public class AppFixture : IDisposable
    {
        private readonly Thread ui;

        public AppFixture()
        {
            ui = new Thread(() => Program.Main(new string[0]));
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Until(() => 飞网文件传输.from1 != null && 飞网文件传输.from1.IsHandleCreated);
        }

        public static 飞网文件传输 App => 飞网文件传输.from1;

        public static string[] Names(Menu.MenuItemCollection items) => items.Cast<MenuItem>().Select(i => i.Text).ToArray();

        public static void OnUi(Action action)
        {
            App.Invoke(action);
        }

        public static void Until(Func<bool> condition, int seconds = 15)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out waiting");
                Thread.Sleep(50);
            }
        }

        public static Form OpenForm(string text)
        {
            Form form = null;
            Until(() =>
            {
                try
                {
                    form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == text && f.Visible);
                }
                catch (InvalidOperationException)
                {
                }
                return form != null;
            });
            return form;
        }

        /// <summary>
        /// The text of a message box; under Mono a message box is a form that keeps it here.
        /// </summary>
        public static string BoxText(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        }

        /// <summary>
        /// Feeds notifications to SplitBody as one read of the bus, each as one chunk.
        /// </summary>
        public static void Feed(NamedPipeClientHelper helper, params string[] notifications)
        {
            var body = new StringBuilder();
            foreach (var json in notifications)
            {
                body.Append(Encoding.UTF8.GetByteCount(json).ToString("x")).Append("\r\n").Append(json).Append("\r\n");
            }
            int length = 0;
            string buffer = "";
            helper.SplitBody(Encoding.UTF8.GetBytes(body.ToString()), ref length, ref buffer);
        }

        public void Dispose()
        {
            OnUi(() => App.退出MenuItem.PerformClick());
            ui.Join(10000);
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
