// Stand-in for Medialon Manager's OpenCap server (not the real product), written for the Alrotec project.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;

namespace MedialonManager
{
    /// <summary>One connected client, over raw TCP (ASCII) or a WebSocket (UTF-8 text frames). Writes are serialized.</summary>
    sealed class ClientConnection
    {
        const string EndTag = "</opencap>";

        readonly TcpClient tcp;
        readonly WebSocket webSocket;
        readonly object sendLock = new object();
        readonly StringBuilder pending = new StringBuilder();
        bool closed;

        public int Id { get; }
        public string Kind => webSocket != null ? "ws" : "tcp";
        /// <summary>Groups this client registered; guarded by the server's state lock.</summary>
        public HashSet<string> Groups { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public ClientConnection(int id, TcpClient tcp, WebSocket webSocket)
        {
            Id = id;
            this.tcp = tcp;
            this.webSocket = webSocket;
        }

        public override string ToString() => $"c{Id} {Kind}";

        public void Send(string xml)
        {
            lock (sendLock)
            {
                if (closed)
                    return;
                try
                {
                    if (webSocket != null)
                        webSocket.SendAsync(Encoding.UTF8.GetBytes(xml), WebSocketMessageType.Text, true, CancellationToken.None)
                            .GetAwaiter().GetResult();
                    else
                        tcp.GetStream().Write(Encoding.ASCII.GetBytes(xml));
                }
                catch (Exception)
                {
                    Close();
                }
            }
        }

        public void Close()
        {
            lock (sendLock)
            {
                if (closed)
                    return;
                closed = true;
                try
                {
                    if (webSocket != null && (webSocket.State == WebSocketState.Open || webSocket.State == WebSocketState.CloseReceived))
                        webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(1000);
                }
                catch (Exception)
                {
                }
                tcp.Close();
            }
        }

        /// <summary>Adds received text and returns each complete message, cut at "&lt;/opencap&gt;".
        /// Whitespace between messages (the client's "\n" keep-alive) is dropped.</summary>
        public List<string> TakeMessages(string received)
        {
            pending.Append(received);
            string text = pending.ToString();
            var messages = new List<string>();
            int start = 0, end;
            while ((end = text.IndexOf(EndTag, start, StringComparison.Ordinal)) >= 0)
            {
                messages.Add(text.Substring(start, end + EndTag.Length - start).Trim());
                start = end + EndTag.Length;
            }
            pending.Remove(0, start);
            if (pending.Length > 0 && string.IsNullOrWhiteSpace(pending.ToString()))
                pending.Clear();
            return messages;
        }
    }
}
