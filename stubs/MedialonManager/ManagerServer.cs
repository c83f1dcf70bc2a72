// Stand-in for Medialon Manager's OpenCap server (not the real product), written for the Alrotec project.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace MedialonManager
{
    /// <summary>
    /// Serves the OpenCap subset the Alrotec client sends (connect, registergroup, getobjectlist, setproperty,
    /// perform, disconnect) on 127.0.0.1 over raw TCP and over WebSocket. Thread-safe.
    /// </summary>
    public sealed class ManagerServer
    {
        // The command is the first element inside <opencap>; its attributes are read with a regex.
        static readonly Regex CommandRx = new Regex(@"<opencap\b[^>]*>\s*<([A-Za-z_][\w.-]*)([^>]*)>", RegexOptions.Compiled);
        static readonly Regex AttributeRx = new Regex(@"([A-Za-z_][\w.-]*)\s*=\s*(?:'([^']*)'|""([^""]*)"")", RegexOptions.Compiled);

        readonly ManagerModel model;
        readonly object stateLock = new object();
        readonly List<ClientConnection> clients = new List<ClientConnection>();
        CancellationTokenSource cts;
        TcpListener tcpListener, wsListener;
        int nextId;

        /// <summary>Where log lines go (one per command); Console.WriteLine by default.</summary>
        public Action<string> Log { get; set; } = Console.WriteLine;
        /// <summary>The bound TCP port after Start (0 if not listening).</summary>
        public int TcpPort { get; private set; }
        /// <summary>The bound WebSocket port after Start (0 if not listening).</summary>
        public int WebSocketPort { get; private set; }

        public ManagerServer(ManagerModel model) { this.model = model; }
        public ManagerServer(string xmlPath) : this(ManagerModel.Load(xmlPath)) { }

        /// <summary>Listens on 127.0.0.1. Port 0 lets the OS choose; a negative port disables that transport.</summary>
        public void Start(int tcpPort = 9255, int wsPort = 8765)
        {
            cts = new CancellationTokenSource();
            tcpListener = Listen(tcpPort, false);
            wsListener = Listen(wsPort, true);
            TcpPort = tcpListener == null ? 0 : ((IPEndPoint)tcpListener.LocalEndpoint).Port;
            WebSocketPort = wsListener == null ? 0 : ((IPEndPoint)wsListener.LocalEndpoint).Port;
        }

        TcpListener Listen(int port, bool webSocket)
        {
            if (port < 0)
                return null;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _ = AcceptLoopAsync(listener, webSocket);
            return listener;
        }

        public void Stop()
        {
            tcpListener?.Stop();
            wsListener?.Stop();
            ClientConnection[] all;
            lock (stateLock)
                all = clients.ToArray();
            foreach (ClientConnection c in all)
                c.Close();
            cts?.Cancel();
        }

        /// <summary>Sets a variable, by its own name, as an operator would and sends the event to every client registered on the group.
        /// Returns false if the variable is unknown.</summary>
        public bool SetVariable(string objectName, string value)
        {
            string ev;
            ClientConnection[] targets;
            lock (stateLock)
            {
                SharedVariable v = model.FindVariable(objectName, out SharedGroup group);
                if (v == null)
                    return false;
                v.Value = ToStoredValue(v, value);
                ev = Event(v);
                targets = clients.Where(c => c.Groups.Contains(group.Name)).ToArray();
                foreach (ClientConnection c in targets)
                    c.Send(ev);
            }
            Log($"[operator] set {objectName} {value} => '{GetValue(objectName)}', event to {targets.Length} client(s)");
            return true;
        }

        /// <summary>The current value of a variable, by its own name, or null.</summary>
        public string GetValue(string objectName)
        {
            lock (stateLock)
                return model.FindVariable(objectName, out _)?.Value;
        }

        /// <summary>The state (stopped/running/paused) of a task, by its own name, or null.</summary>
        public string GetTaskState(string taskName)
        {
            lock (stateLock)
                return model.FindTask(taskName)?.State;
        }

        /// <summary>A listing of all groups, variables, tasks and clients (the console "list").</summary>
        public string Describe()
        {
            var sb = new StringBuilder();
            lock (stateLock)
            {
                foreach (SharedGroup g in model.Groups)
                {
                    sb.AppendLine($"group {g.Name}");
                    foreach (SharedVariable v in g.Variables)
                    {
                        string items = v.Items.Count == 0 ? "" : " [" + string.Join(", ", v.Items.Select(i => i.Name + "=" + i.Value)) + "]";
                        sb.AppendLine($"  {v.Name} ({v.Type}) = '{v.Value}'{items}");
                    }
                    foreach (ManagerTask t in g.Tasks)
                        sb.AppendLine($"  task {t.Name}: {t.State}");
                }
                foreach (ClientConnection c in clients)
                    sb.AppendLine($"client {c}: groups {string.Join(", ", c.Groups)}");
            }
            return sb.ToString();
        }

        async Task AcceptLoopAsync(TcpListener listener, bool webSocket)
        {
            while (!cts.IsCancellationRequested)
            {
                TcpClient tcp;
                try { tcp = await listener.AcceptTcpClientAsync(cts.Token); }
                catch (Exception) { return; }
                _ = Task.Run(() => ServeAsync(tcp, webSocket));
            }
        }

        async Task ServeAsync(TcpClient tcp, bool isWebSocket)
        {
            ClientConnection client = null;
            try
            {
                var stream = tcp.GetStream();
                WebSocket ws = null;
                if (isWebSocket)
                {
                    ws = await AcceptWebSocketAsync(stream);
                    if (ws == null) { tcp.Close(); return; }
                }
                lock (stateLock)
                {
                    client = new ClientConnection(++nextId, tcp, ws);
                    clients.Add(client);
                }
                Log($"[{client}] connected from {tcp.Client.RemoteEndPoint}");
                var buffer = new byte[10000];
                Decoder utf8 = Encoding.UTF8.GetDecoder();
                var chars = new char[buffer.Length];
                while (true)
                {
                    string text;
                    if (ws != null)
                    {
                        WebSocketReceiveResult r = await ws.ReceiveAsync(buffer, cts.Token);
                        if (r.MessageType == WebSocketMessageType.Close)
                            break;
                        text = new string(chars, 0, utf8.GetChars(buffer, 0, r.Count, chars, 0));
                    }
                    else
                    {
                        int n = await stream.ReadAsync(buffer, cts.Token);
                        if (n == 0)
                            break;
                        text = Encoding.ASCII.GetString(buffer, 0, n);
                    }
                    foreach (string message in client.TakeMessages(text))
                        if (!Handle(client, message))
                            return;
                }
            }
            catch (Exception)
            {
                // connection dropped or server stopped
            }
            finally
            {
                if (client != null)
                {
                    lock (stateLock)
                        clients.Remove(client);
                    client.Close();
                    Log($"[{client}] closed");
                }
                tcp.Close();
            }
        }

        static async Task<WebSocket> AcceptWebSocketAsync(NetworkStream stream)
        {
            // Read the HTTP upgrade request byte by byte up to the blank line, so no frame bytes are consumed.
            var request = new StringBuilder();
            var one = new byte[1];
            while (!request.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                if (request.Length > 16384 || await stream.ReadAsync(one) == 0)
                    return null;
                request.Append((char)one[0]);
            }
            Match key = Regex.Match(request.ToString(), @"^Sec-WebSocket-Key:\s*(\S+)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            if (!key.Success)
            {
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                return null;
            }
            string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key.Groups[1].Value + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            await stream.WriteAsync(Encoding.ASCII.GetBytes(
                "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n"));
            return WebSocket.CreateFromStream(stream, isServer: true, subProtocol: null, keepAliveInterval: TimeSpan.FromSeconds(30));
        }

        /// <summary>Answers one message. Returns false when the client is to be closed (disconnect).</summary>
        bool Handle(ClientConnection client, string message)
        {
            Match m = CommandRx.Match(message);
            if (!m.Success)
            {
                Log($"[{client}] ignored, not an OpenCap command: {message.Replace('\n', ' ')}");
                return true;
            }
            string command = m.Groups[1].Value;
            var a = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match attr in AttributeRx.Matches(m.Groups[2].Value))
                a[attr.Groups[1].Value] = WebUtility.HtmlDecode(attr.Groups[2].Success ? attr.Groups[2].Value : attr.Groups[3].Value);
            string Arg(string name) => a.TryGetValue(name, out string v) ? v : "";

            string done;
            bool keepOpen = true;
            switch (command.ToLowerInvariant())
            {
                case "connect":
                    client.Send(Reply("<connect/>"));
                    done = "Success";
                    // a shared group named on connect, with acceptevents, is registered as registergroup does
                    if (Arg("sharedgroup") != "" && Arg("acceptevents") == "1")
                        done += "; " + RegisterGroup(client, Arg("sharedgroup"));
                    break;
                case "registergroup":
                    done = RegisterGroup(client, Arg("sharedgroup"));
                    break;
                case "getobjectlist":
                    done = GetObjectList(client, Arg("parentobject"));
                    break;
                case "setproperty":
                    done = SetProperty(client, Arg("object"), Arg("value"));
                    break;
                case "perform":
                    done = Perform(client, Arg("object"), Arg("action"));
                    break;
                case "disconnect":
                    client.Send(Reply("<disconnect/>"));
                    done = "Success, closing";
                    keepOpen = false;
                    break;
                // Any command other than the six handled above gets a Failed reply in this stub,
                // whereas the real server implements a much wider command set.
                default:
                    client.Send(Failed(command, "Unknown command"));
                    done = "Failed: unknown command";
                    break;
            }
            string args = string.Join(" ", a.Select(p => $"{p.Key}='{p.Value}'"));
            Log($"[{client}] {command} {args} => {done}");
            return keepOpen;
        }

        string RegisterGroup(ClientConnection client, string groupName)
        {
            string ev;
            lock (stateLock)
            {
                SharedGroup group = model.FindGroup(groupName);
                if (group == null)
                {
                    client.Send(Failed("registergroup", "Unknown shared group " + groupName));
                    return "Failed: unknown group";
                }
                client.Groups.Add(group.Name);
                ev = Event(group.Variables.ToArray());
                // Sent under the lock so that no later change event can overtake the initial values.
                client.Send(Reply($"<registergroup sharedgroup='{Esc(group.Name)}'/>"));
                client.Send(ev);
                return $"Success, event with {group.Variables.Count} variable(s)";
            }
        }

        string GetObjectList(ClientConnection client, string groupName)
        {
            string reply;
            int count;
            lock (stateLock)
            {
                SharedGroup group = model.FindGroup(groupName);
                if (group == null)
                {
                    client.Send(Failed("getobjectlist", "Unknown object " + groupName));
                    return "Failed: unknown group";
                }
                // The client reads the tasks as the grand-children of the reply's first child.
                var sb = new StringBuilder($"<objectlist parentobject='{Esc(group.Name)}'><objects>");
                foreach (ManagerTask t in group.Tasks)
                    sb.Append($"<obj Type='Task' Name='{Esc(t.Name)}' Value='{Esc(t.State)}' Description='{Esc(t.Description)}'/>");
                sb.Append("</objects></objectlist>");
                reply = Reply(sb.ToString());
                count = group.Tasks.Count;
            }
            client.Send(reply);
            return $"Success, {count} task(s)";
        }

        string SetProperty(ClientConnection client, string objectName, string value)
        {
            ClientConnection[] others;
            lock (stateLock)
            {
                SharedVariable v = model.FindVariable(objectName, out SharedGroup group);
                if (v == null)
                {
                    client.Send(Failed("setproperty", "Unknown object " + objectName));
                    return "Failed: unknown variable";
                }
                v.Value = ToStoredValue(v, value);
                client.Send(Reply($"<setproperty object='{Esc(objectName)}' value='{Esc(v.Value)}'/>"));
                string ev = Event(v);
                others = clients.Where(c => c != client && c.Groups.Contains(group.Name)).ToArray();
                foreach (ClientConnection c in others)
                    c.Send(ev);
                return $"Success, {v.Name} = '{v.Value}', event to {others.Length} other client(s)";
            }
        }

        string Perform(ClientConnection client, string taskName, string action)
        {
            lock (stateLock)
            {
                ManagerTask task = model.FindTask(taskName);
                string state = action.ToLowerInvariant() switch
                {
                    "starttask" => "running",
                    "pausetask" => "paused",
                    "stoptask" => "stopped",
                    _ => null,
                };
                if (task == null || state == null)
                {
                    string why = task == null ? "Unknown task " + taskName : "Unknown action " + action;
                    client.Send(Failed("perform", why));
                    return "Failed: " + why;
                }
                // Performing an action here only changes the stored state label and runs nothing,
                // unlike the real server, where starting a task executes it.
                task.State = state;
                client.Send(Reply($"<perform object='{Esc(taskName)}' value='{state}'/>"));
                return $"Success, {task.Name} {state}";
            }
        }

        /// <summary>Enum variables store the item Value; an item Name is accepted too and mapped to its Value.</summary>
        static string ToStoredValue(SharedVariable v, string value)
        {
            if (v.Type == "EnumData" && !v.Items.Any(i => i.Value == value))
                return v.Items.FirstOrDefault(i => string.Equals(i.Name, value, StringComparison.OrdinalIgnoreCase))?.Value ?? value;
            return value;
        }

        static string Event(params SharedVariable[] variables)
        {
            var sb = new StringBuilder("<opencap type='event'><propertychanges>");
            foreach (SharedVariable v in variables)
            {
                sb.Append($"<property object='{Esc(v.Name)}' value='{Esc(v.Value)}'>");
                if (v.Type == "EnumData")
                {
                    sb.Append("<subprop type='EnumData'><items>");
                    foreach (EnumItem i in v.Items)
                        sb.Append($"<item Name='{Esc(i.Name)}' Value='{Esc(i.Value)}'/>");
                    sb.Append("</items></subprop>");
                }
                else
                {
                    sb.Append($"<subprop type='{Esc(v.Type)}'/>");
                }
                sb.Append("</property>");
            }
            return sb.Append("</propertychanges></opencap>").ToString();
        }

        static string Reply(string body) => "<opencap type='reply' resultstring='Success'>" + body + "</opencap>";

        static string Failed(string command, string message) =>
            $"<opencap type='reply' resultstring='Failed' message='{Esc(message)}'><{command}/></opencap>";

        static string Esc(string s) => SecurityElement.Escape(s ?? "");
    }
}
