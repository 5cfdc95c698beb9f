// A plain stand-in for gmztad, the service that runs the device's private network and talks to
// its control server; neither can be had here. It answers the client over the same pipe, by
// shared/protocol.md, from a state file that the user or a test writes, so that the client's own
// code runs. It changes no network: edits live in memory until the state file changes on disk.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Gmztad
{
    public static class Program
    {
        const string PipeName = "ProtectedPrefix\\Administrators\\Pellerel\\gmztad";

        static string statePath;
        static DateTime stateTime;
        static JObject state;
        static string pendingLogin;
        static long rBytes, wBytes;
        static readonly object gate = new object();
        static readonly List<Stream> watchers = new List<Stream>();
        static readonly Dictionary<string, HttpListener> peerListeners = new Dictionary<string, HttpListener>();
        static readonly Random random = new Random();

        public static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono gmztad.exe <state.json>");
                Environment.Exit(2);
            }
            statePath = Path.GetFullPath(args[0]);
            Load();
            new Thread(Tick) { IsBackground = true }.Start();
            Console.WriteLine("gmztad stand-in serving " + PipeName);
            while (true)
            {
                var pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                pipe.WaitForConnection();
                new Thread(() => Serve(pipe)) { IsBackground = true }.Start();
            }
        }

        static void Load()
        {
            var time = File.GetLastWriteTimeUtc(statePath);
            var loaded = JObject.Parse(File.ReadAllText(statePath));
            lock (gate)
            {
                state = loaded;
                stateTime = time;
                pendingLogin = null;
                foreach (var url in ((JObject)state["PeerAPI"] ?? new JObject()).Properties().Select(p => (string)p.Value))
                {
                    if (!peerListeners.ContainsKey(url))
                    {
                        var listener = new HttpListener();
                        listener.Prefixes.Add(url.TrimEnd('/') + "/");
                        listener.Start();
                        peerListeners[url] = listener;
                        new Thread(() => ServePeer(listener, url)) { IsBackground = true }.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Every second: a full notification when the state file changed, else the engine's counters.
        /// </summary>
        static void Tick()
        {
            while (true)
            {
                Thread.Sleep(1000);
                try
                {
                    if (File.GetLastWriteTimeUtc(statePath) != stateTime)
                    {
                        Load();
                        Console.WriteLine("state file read again");
                        Broadcast(Full());
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("state file not read: " + e.Message);
                }
                // The counters grow by a random 500 to 4999 bytes each tick, and LiveDERPs is
                // always 1. This stub moves no traffic, so unlike gmztad, which runs the device's
                // network, these numbers count nothing real.
                rBytes += random.Next(500, 5000);
                wBytes += random.Next(500, 5000);
                Broadcast(new JObject { ["Engine"] = new JObject { ["RBytes"] = rBytes, ["WBytes"] = wBytes, ["NumLive"] = OnlinePeers().Count(), ["LiveDERPs"] = 1 } });
            }
        }

        static JObject Full()
        {
            lock (gate)
            {
                var note = new JObject { ["Version"] = state["Version"], ["State"] = state["State"], ["Prefs"] = state["Prefs"], ["NetMap"] = state["NetMap"] };
                if (!string.IsNullOrEmpty((string)state["ErrMessage"]))
                {
                    note["ErrMessage"] = state["ErrMessage"];
                }
                return note;
            }
        }

        #region pipe
        /// <summary>
        /// One connection: a series of HTTP/1.1 requests, or one bus watch that keeps it.
        /// </summary>
        static void Serve(NamedPipeServerStream pipe)
        {
            try
            {
                while (true)
                {
                    string startLine = ReadLine(pipe);
                    if (string.IsNullOrEmpty(startLine))
                    {
                        break;
                    }
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (string line = ReadLine(pipe); !string.IsNullOrEmpty(line); line = ReadLine(pipe))
                    {
                        int colon = line.IndexOf(':');
                        headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    string body = Encoding.UTF8.GetString(ReadBody(pipe, headers));
                    string[] parts = startLine.Split(' ');
                    if (parts[1] == "/v0/watch")
                    {
                        Watch(pipe);
                        return;
                    }
                    int status;
                    string reply;
                    try
                    {
                        status = Handle(parts[0], parts[1], body, out reply);
                    }
                    catch (Exception e)
                    {
                        status = 400;
                        reply = ErrorJson(e.Message);
                    }
                    Write(pipe, Reply(status, reply), Timeout.Infinite);
                }
            }
            catch (Exception)
            {
            }
            pipe.Dispose();
        }

        static string ReadLine(Stream pipe)
        {
            var line = new List<byte>();
            for (int b = pipe.ReadByte(); b >= 0; b = pipe.ReadByte())
            {
                if (b == '\n' && line.Count > 0 && line[line.Count - 1] == '\r')
                {
                    return Encoding.UTF8.GetString(line.ToArray(), 0, line.Count - 1);
                }
                line.Add((byte)b);
            }
            return null;
        }

        static byte[] ReadBody(Stream pipe, Dictionary<string, string> headers)
        {
            var body = new MemoryStream();
            if (headers.TryGetValue("Content-Length", out string length))
            {
                Copy(pipe, body, int.Parse(length));
            }
            else if (headers.TryGetValue("Transfer-Encoding", out string encoding) && encoding == "chunked")
            {
                for (int size = Convert.ToInt32(ReadLine(pipe), 16); size > 0; size = Convert.ToInt32(ReadLine(pipe), 16))
                {
                    Copy(pipe, body, size);
                    ReadLine(pipe);
                }
                ReadLine(pipe);
            }
            return body.ToArray();
        }

        static void Copy(Stream from, Stream to, int count)
        {
            var buffer = new byte[count];
            for (int done = 0, n; done < count; done += n)
            {
                n = from.Read(buffer, done, count - done);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
            }
            to.Write(buffer, 0, count);
        }

        /// <summary>
        /// A plain reply, in one write: Content-Length counts the body, and a CRLF follows it.
        /// </summary>
        static byte[] Reply(int status, string body)
        {
            string reason = status == 200 ? "OK" : status == 404 ? "Not Found" : status == 500 ? "Internal Server Error" : "Bad Request";
            string type = body.StartsWith("{") || body.StartsWith("[") ? "application/json" : "text/plain; charset=utf-8";
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            return Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {reason}\r\nContent-Type: {type}\r\nContent-Length: {bytes.Length}\r\n\r\n")
                .Concat(bytes).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
        }

        static bool Write(Stream pipe, byte[] bytes, int timeout)
        {
            try
            {
                var write = pipe.WriteAsync(bytes, 0, bytes.Length);
                return write.Wait(timeout);
            }
            catch (Exception)
            {
                return false;
            }
        }

        static void Watch(NamedPipeServerStream pipe)
        {
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nTransfer-Encoding: chunked\r\n\r\n");
            lock (pipe)
            {
                if (!Write(pipe, head.Concat(Chunk(Full())).ToArray(), 1000))
                {
                    pipe.Dispose();
                    return;
                }
            }
            lock (watchers)
            {
                watchers.Add(pipe);
            }
        }

        static byte[] Chunk(JObject note)
        {
            byte[] json = Encoding.UTF8.GetBytes(note.ToString(Formatting.None));
            return Encoding.ASCII.GetBytes(json.Length.ToString("x") + "\r\n").Concat(json).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
        }

        /// <summary>
        /// Sends a notification to every watcher; one that does not take it within a second is dropped.
        /// </summary>
        static void Broadcast(JObject note)
        {
            byte[] chunk = Chunk(note);
            Stream[] all;
            lock (watchers)
            {
                all = watchers.ToArray();
            }
            foreach (var pipe in all)
            {
                bool sent;
                lock (pipe)
                {
                    sent = Write(pipe, chunk, 1000);
                }
                if (!sent)
                {
                    lock (watchers)
                    {
                        watchers.Remove(pipe);
                    }
                    pipe.Dispose();
                }
            }
        }
        #endregion

        #region requests
        static int Handle(string method, string path, string body, out string reply)
        {
            reply = "{}";
            if (method == "PATCH" && path == "/v0/prefs")
            {
                return EditPrefs(JObject.Parse(body), out reply);
            }
            if (method == "GET" && path == "/v0/profiles/")
            {
                lock (gate)
                {
                    var profiles = (JArray)state["Profiles"].DeepClone();
                    foreach (JObject profile in profiles)
                    {
                        profile["Key"] = "profile-" + profile["ID"];
                    }
                    reply = profiles.ToString(Formatting.None);
                }
                return 200;
            }
            if (method == "POST" && path.StartsWith("/v0/profiles/"))
            {
                return Switch(path.Substring("/v0/profiles/".Length), out reply);
            }
            if (method == "POST" && path == "/v0/login-interactive")
            {
                // A login asked for again while one is pending gets the same URL, until the state
                // file is read again.
                string url;
                lock (gate)
                {
                    // The login URL is built here from ControlURL plus two random hex numbers, and
                    // no control server is asked for it, whereas gmztad talks to its control
                    // server.
                    url = pendingLogin = pendingLogin ?? state["Prefs"]["ControlURL"] + "/a/" + random.Next().ToString("x8") + random.Next().ToString("x8");
                }
                Broadcast(new JObject { ["BrowseToURL"] = url });
                return 200;
            }
            if (method == "GET" && path == "/v0/file-targets")
            {
                lock (gate)
                {
                    var peerAPI = (JObject)state["PeerAPI"] ?? new JObject();
                    reply = new JArray(OnlinePeers().Where(p => peerAPI[(string)p["StableID"]] != null).Select(p => new JObject
                    {
                        ["Node"] = new JObject { ["StableID"] = p["StableID"], ["ComputedName"] = p["ComputedName"], ["Online"] = true },
                        ["PeerAPIURL"] = peerAPI[(string)p["StableID"]],
                    })).ToString(Formatting.None);
                }
                return 200;
            }
            if (method == "POST" && path == "/v0/verify-deeplink")
            {
                reply = Verify((string)JObject.Parse(body)["URL"]).ToString(Formatting.None);
                return 200;
            }
            if (method == "POST" && path == "/v0/sign")
            {
                var sign = JObject.Parse(body);
                string nodeKey = (string)sign["NodeKey"] ?? "", rotation = (string)sign["RotationPublic"] ?? "";
                if (!nodeKey.StartsWith("nodekey:") || !rotation.StartsWith("tlpub:"))
                {
                    reply = "signing failed: the node key or rotation key is malformed";
                    return 500;
                }
                Console.WriteLine("signed " + nodeKey + " " + rotation);
                return 200;
            }
            reply = ErrorJson("no such request: " + method + " " + path);
            return 404;
        }

        static string ErrorJson(string message)
        {
            return new JObject { ["Error"] = message }.ToString(Formatting.None);
        }

        static IEnumerable<JObject> OnlinePeers()
        {
            lock (gate)
            {
                return (state["NetMap"]?["Peers"] ?? new JArray()).OfType<JObject>().Where(p => (bool?)p["Online"] == true).ToList();
            }
        }

        /// <summary>
        /// Applies each member whose Set flag is true. WantRunning moves the state: 4 stopped,
        /// 6 running, 2 while logged out.
        /// </summary>
        static int EditPrefs(JObject edit, out string reply)
        {
            bool changed = false;
            lock (gate)
            {
                var prefs = (JObject)state["Prefs"];
                if ((bool?)edit["ExitNodeIDSet"] == true && !string.IsNullOrEmpty((string)edit["ExitNodeID"])
                    && !OnlinePeers().Any(p => (string)p["StableID"] == (string)edit["ExitNodeID"] && IsGateway(p)))
                {
                    reply = ErrorJson("出口网关 " + edit["ExitNodeID"] + " 不在线或不提供出口");
                    return 400;
                }
                foreach (var flag in edit.Properties().Where(p => p.Name.EndsWith("Set") && p.Value.Type == JTokenType.Boolean && (bool)p.Value).ToList())
                {
                    string name = flag.Name.Substring(0, flag.Name.Length - 3);
                    if (!JToken.DeepEquals(prefs[name], edit[name]))
                    {
                        prefs[name] = edit[name];
                        changed = true;
                        if (name == "WantRunning")
                        {
                            state["State"] = !(bool)edit[name] ? 4 : (bool?)prefs["LoggedOut"] == true ? 2 : 6;
                        }
                    }
                }
                reply = prefs.ToString(Formatting.None);
            }
            if (changed)
            {
                Broadcast(new JObject { ["Prefs"] = state["Prefs"], ["State"] = state["State"] });
            }
            return 200;
        }

        static bool IsGateway(JObject peer)
        {
            var allowed = peer["AllowedIPs"]?.Select(a => (string)a).ToList() ?? new List<string>();
            return allowed.Count > 2 && allowed.Contains("0.0.0.0/0");
        }

        static int Switch(string id, out string reply)
        {
            reply = "{}";
            lock (gate)
            {
                var profile = state["Profiles"].FirstOrDefault(p => (string)p["ID"] == id);
                if (profile == null)
                {
                    reply = ErrorJson("no such account: " + id);
                    return 404;
                }
                state["NetMap"]["SelfNode"]["StableID"] = profile["NodeID"];
                state["Prefs"]["Config"]["NodeID"] = profile["NodeID"];
            }
            Broadcast(Full());
            return 200;
        }

        /// <summary>
        /// Reads a link such as scheme://v1/sign?nk=nodekey:..&amp;tp=tlpub:..&amp;dn=..&amp;os=..&amp;em=..
        /// </summary>
        static JObject Verify(string url)
        {
            var query = new Dictionary<string, string>();
            int mark = (url ?? "").IndexOf('?');
            foreach (string pair in mark < 0 ? new string[0] : url.Substring(mark + 1).Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                {
                    query[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
            }
            if (!query.ContainsKey("nk") || !query.ContainsKey("tp"))
            {
                return new JObject { ["IsValid"] = false, ["Error"] = "无效的链接：缺少 nk 或 tp" };
            }
            string path = url.Substring(url.IndexOf("://") + 3);
            int.TryParse(path.Substring(1, Math.Max(0, path.IndexOf('/') - 1)), out int version);
            return new JObject
            {
                ["IsValid"] = true,
                ["Version"] = version,
                ["NodeKey"] = query["nk"],
                ["TLPub"] = query["tp"],
                ["DeviceName"] = query.TryGetValue("dn", out string dn) ? dn : "",
                ["OSName"] = query.TryGetValue("os", out string os) ? os : "",
                ["EmailAddress"] = query.TryGetValue("em", out string em) ? em : "",
            };
        }
        #endregion

        /// <summary>
        /// A peer's PeerAPI: PUT /v0/put/name writes the body to inbox/ComputedName/name beside the
        /// state file.
        /// </summary>
        static void ServePeer(HttpListener listener, string url)
        {
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    string path = context.Request.Url.AbsolutePath;
                    if (context.Request.HttpMethod != "PUT" || !path.StartsWith("/v0/put/"))
                    {
                        context.Response.StatusCode = 404;
                        continue;
                    }
                    string peerName;
                    lock (gate)
                    {
                        string id = ((JObject)state["PeerAPI"]).Properties().First(p => (string)p.Value == url).Name;
                        peerName = (string)OnlinePeers().First(p => (string)p["StableID"] == id)["ComputedName"];
                    }
                    string folder = Path.Combine(Path.GetDirectoryName(statePath), "inbox", peerName);
                    Directory.CreateDirectory(folder);
                    string file = Path.Combine(folder, Path.GetFileName(Uri.UnescapeDataString(path.Substring("/v0/put/".Length))));
                    using (var output = File.Create(file))
                    {
                        context.Request.InputStream.CopyTo(output);
                    }
                    Console.WriteLine("received " + file);
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 500;
                    Console.WriteLine("receive failed: " + e.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }
    }
}
