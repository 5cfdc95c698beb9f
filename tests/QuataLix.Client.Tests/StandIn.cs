using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using static QuataLix.Client.Tests.AppFixture;

namespace QuataLix.Client.Tests
{
    /// <summary>
    /// One run of the gmztad stand-in for a test class, on a copy of its sample state in a folder
    /// of its own; its inbox lies beside that copy.
    /// </summary>
    public class StandIn : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "gmztad-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();
        private int writes;

        public StandIn()
        {
            Directory.CreateDirectory(Folder);
            File.Copy(Sample, StatePath);
            process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gmztad.exe") + "\" \"" + StatePath + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
        }

        public string StatePath => Path.Combine(Folder, "state.json");

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        private static string Sample
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "stubs", "gmztad", "state.json")))
                {
                    dir = dir.Parent;
                }
                return Path.Combine(dir.FullName, "stubs", "gmztad", "state.json");
            }
        }

        /// <summary>
        /// Writes the sample state, changed by edit and under a network name of its own, and waits
        /// until the client shows that network.
        /// </summary>
        public void Reset(Action<JObject> edit = null)
        {
            var state = JObject.Parse(File.ReadAllText(Sample));
            string network = "net" + ++writes;
            state["NetMap"]["SelfNode"]["Name"] = "office-pc." + network + ".fw.";
            edit?.Invoke(state);
            File.WriteAllText(StatePath, state.ToString());
            File.SetLastWriteTimeUtc(StatePath, new DateTime(2001, 1, 1).AddMinutes(writes));
            Until(() => App.当前网络名MenuItem.Text == "当前网络：" + network, 30);
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
